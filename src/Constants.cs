/*
 * Holds the fixed values the app uses to talk to a logger device: service and characteristic
 * UUIDs, one-byte command codes with a lookup for readable names, marker bytes, ASCII letter codes
 * and per-model timing values. Command codes are const rather than static fields so that
 * GetCommandText can use them as switch case labels. Only the client characteristic configuration
 * UUID is computed: the rest are fixed values.
 */
using Android.Content;
using Java.Util;
using Android.OS;

namespace AndroidPrimeDeploy
{



    public static class Constants
    {
        /// <summary>
        /// Built by convertFromInteger during static initialisation, which works because that
        /// method reads no other static field.
        /// </summary>
        public static UUID CLIENT_CHARACTERISTIC_CONFIG_UUID = convertFromInteger(0x2902);


        /// <summary>
        /// Only SERVICE_UUID uses the Bluetooth base suffix; the four characteristic UUIDs below
        /// share a different suffix and differ only in their first group.
        /// </summary>
        public static UUID SERVICE_UUID = UUID.FromString("0000FEFB-0000-1000-8000-00805F9B34FB");
        public static UUID UART_TX_UUID = UUID.FromString("00000002-0000-1000-8000-008025000000");
        public static UUID DATA_CREDIT_CHARACTERISTIC = UUID.FromString("00000003-0000-1000-8000-008025000000");
        public static UUID UART_TX_CREDITS_UUID = UUID.FromString("00000004-0000-1000-8000-008025000000");
        public static UUID DATA_CHARACTERISTIC = UUID.FromString("00000001-0000-1000-8000-008025000000");





        /// <summary>
        /// Command codes are single bytes; add a case to GetCommandText when adding one here, or
        /// its text comes back empty.
        /// </summary>
        public const byte COM_COMMAND_KEEP_ALIVE = 0x9;
        public const byte COM_COMMAND_SET_DATE_TIME = 0x7;
        public const byte COM_COMMAND_LOGGER_INFO = 0x1;
        public const byte COM_COMMAND_USER_CONFIG_WRITE = 0x4B;
        public const byte COM_COMMAND_MODEM_CONFIG_WRITE = 0x4E;
        public const byte COM_COMMAND_HTTP_CONFIG_WRITE = 0x47;
        public const byte COM_COMMAND_TIME_SYNC_CONFIG_WRITE = 0x49;
        public const byte COM_COMMAND_SCRIPT_WRITE = 0x2A;
        public const byte COM_COMMAND_STRAT_CONFIG_WRITE = 0x65;
        public const byte COM_COMMAND_DIAGNOSTICS = 0x2;
        public const byte COM_COMMAND_SET_RUN = 0x19;
        public const byte COM_COMMAND_SET_LOCATION = 0x13;
        public const byte COM_COMMAND_SET_COMMISSIONING_TIME = 0x3A;

        public const byte RECEIVEDBYTE = 0x80;

        public const byte preamble_1 = 0xAA;
        public const byte preamble_2 = 0x55;

        public const byte postamble_1 = 0x33;
        public const byte postamble_2 = 0xCC;

        public const byte Empty = 0x00;

        /// <summary>
        /// ASCII codes of the named lowercase letters. Several overlap other constants, such as e
        /// with COM_COMMAND_STRAT_CONFIG_WRITE (both 0x65), so a byte alone cannot say which was
        /// meant.
        /// </summary>
        public const byte a = 0x61;
        public const byte b = 0x62;
        public const byte c = 0x63;
        public const byte d = 0x64;
        public const byte e = 0x65;
        public const byte f = 0x66;
        public const byte g = 0x67;
        public const byte h = 0x68;
        public const byte i = 0x69;
        public const byte j = 0x6a;
        public const byte k = 0x6b;
        public const byte l = 0x6c;
        public const byte m = 0x6d;
        public const byte n = 0x6e;
        public const byte o = 0x6f;
        public const byte p = 0x70;
        public const byte q = 0x71;
        public const byte r = 0x72;
        public const byte s = 0x73;
        public const byte t = 0x74;
        public const byte u = 0x75;
        public const byte v = 0x76;
        public const byte w = 0x77;
        public const byte x = 0x78;
        public const byte y = 0x79;
        public const byte z = 0x7A;

        public const byte dot = 0x2E;
        public const byte slash = 0x2F;

        public const byte report_type = 0x50;

        public const byte MaxEpochPerDayPhocus = 0x01;
        public const byte MaxEpochPerDayEnigma = 0x03;

        /// <summary>
        /// 0x384 is 900 and 0xA8C is 2700 in decimal.
        /// </summary>
        public const int EpochLengthPhocus = 0x384;
        public const int EpochLengthEnigma = 0xA8C;

        public const byte NoiseSecondsPhocus = 0x0A;
        public const byte NoiseSecondsEnigma = 0x0F;
        public const byte RadioSeconds = 0x0A;
        public const byte NumRetries = 0x01;

        /// <summary>
        /// Builds a UUID on the Bluetooth base by putting i into the top 32 bits of the most
        /// significant half. For 0x2902 the result is 00002902-0000-1000-8000-00805f9b34fb. The
        /// parameter i hides the letter constant i inside this method.
        /// </summary>
        public static UUID convertFromInteger(int i)
        {
            long MSB = 0x0000000000001000L;
            ulong LSB = 0x800000805f9b34fbL;
            // The mask keeps a negative int from sign-extending into the upper bits once shifted.
            long value = i & 0xFFFFFFFFL;
            // The cast keeps LSB's bit pattern but turns it into a negative long, which is the
            // form the Java UUID constructor takes.
            return new UUID(MSB | (value << 32), (long)LSB);
        }

        /// <summary>
        /// The parameter b hides the letter constant b, so every case label here compares against
        /// the passed byte.
        /// </summary>
        public static string GetCommandText(byte b)
        {

            string retVal = "";
            switch (b)
            {

                case COM_COMMAND_KEEP_ALIVE:
                    retVal = "Keep Alive";
                    break;
                case COM_COMMAND_SET_DATE_TIME:
                    retVal = "Set date time";
                    break;
                case COM_COMMAND_LOGGER_INFO:
                    retVal = "Logger Info";
                    break;
                case COM_COMMAND_USER_CONFIG_WRITE:
                    retVal = "User config write";
                    break;
                case COM_COMMAND_MODEM_CONFIG_WRITE:
                    retVal = "Modem config write";
                    break;
                case COM_COMMAND_HTTP_CONFIG_WRITE:
                    retVal = "HTTP config write";
                    break;
                case COM_COMMAND_TIME_SYNC_CONFIG_WRITE:
                    retVal = "Time sync config write";
                    break;
                case COM_COMMAND_SCRIPT_WRITE:
                    retVal = "Script write...this takes a while";
                    break;
                case COM_COMMAND_STRAT_CONFIG_WRITE:
                    retVal = "Strat config";
                    break;
                case COM_COMMAND_DIAGNOSTICS:
                    retVal = "Diagnostics";
                    break;
                case COM_COMMAND_SET_RUN:
                    retVal = "Set run";
                    break;
                case COM_COMMAND_SET_LOCATION:
                    retVal = "Set location";
                    break;
                case COM_COMMAND_SET_COMMISSIONING_TIME:
                    retVal = "Set commissioning time";
                    break;
                // Unknown codes fall through to an empty string, never null.
                default:
                    break;

            }
            return retVal;
        }
    }
}
