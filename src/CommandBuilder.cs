/*
 * Encodes commands for a logger as byte frames. BuildUpCommand wraps a payload in a preamble, the
 * command byte, a one-byte payload length and a postamble; BuildPayload chooses that payload by
 * command code. Payloads come from constants picked by logger type, from a ConfigureModel, from
 * the UTC clock, or from the static Location, which must be set before the location command is
 * built. A script write is sent as a series of packets in FileCommand order, each holding either a
 * file name built by FileName or a single Empty byte.
 */
using System;
using System.Collections.Generic;
using Android.Locations;
using AndroidPrimeDeploy.DataModels;

namespace AndroidPrimeDeploy
{
    public static class CommandBuilder
    {
        // the GPS fix the logger is programmed with
        public static Location Location;

        // the packets of the script write, in the order they are sent
        public enum FileCommand
        {
            /// <summary>
            /// None and every EmptyPacket value fall to the default in BuildScriptPacket, which
            /// sends one Empty byte.
            /// </summary>
            None,
            PreReg,
            Emptypacket0,
            PostReg,
            EmptyPacket1,
            Shutdown,
            EmptyPacket2,
            CarriageReturn,
            EmptyPacket3
        }

        /// <summary>
        /// Builds the frame of a command for the logger: preamble, command, length of the payload, payload, postamble
        /// </summary>
        public static byte[] BuildUpCommand(byte command, ConfigureModel model, FileCommand fileCommand, LoggerType loggerType)
        {
            List<byte> payload = BuildPayload(command, model, fileCommand, loggerType);

            // The length byte is (byte)payload.Count, so a payload is limited to 255 bytes; the
            // longest built here is 13. SET_RUN, for example, gives 7 bytes: preamble_1,
            // preamble_2, command, 1, 0x01, postamble_1, postamble_2.
            List<byte> frame = new List<byte> { Constants.preamble_1, Constants.preamble_2, command, (byte)payload.Count };
            frame.AddRange(payload);
            frame.Add(Constants.postamble_1);
            frame.Add(Constants.postamble_2);
            return frame.ToArray();
        }

        private static List<byte> BuildPayload(byte command, ConfigureModel model, FileCommand fileCommand, LoggerType loggerType)
        {
            bool phocus = loggerType == LoggerType.phocus;
            switch (command)
            {
                case Constants.COM_COMMAND_SET_DATE_TIME:
                    // The year is sent minus 2000, and every field is UTC, not local time.
                    DateTime now = DateTime.UtcNow;
                    return new List<byte> { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
                case Constants.COM_COMMAND_USER_CONFIG_WRITE:
                    // The epoch length goes as two bytes, high byte first: a length of 900 would
                    // be sent as 0x03, 0x84. The start hours and minutes below are cast to bytes,
                    // so only their low 8 bits are sent.
                    int epochLength = phocus ? Constants.EpochLengthPhocus : Constants.EpochLengthEnigma;
                    return new List<byte>
                    {
                        phocus ? Constants.MaxEpochPerDayPhocus : Constants.MaxEpochPerDayEnigma,
                        (byte)(epochLength >> 8), (byte)epochLength,
                        phocus ? Constants.NoiseSecondsPhocus : Constants.NoiseSecondsEnigma,
                        (byte)model.StartHours, (byte)model.StartMinutes
                    };
                case Constants.COM_COMMAND_MODEM_CONFIG_WRITE:
                    return new List<byte> { Constants.RadioSeconds, Constants.NumRetries };
                case Constants.COM_COMMAND_HTTP_CONFIG_WRITE:
                    return new List<byte> { Constants.report_type };
                case Constants.COM_COMMAND_TIME_SYNC_CONFIG_WRITE:
                    // The frequency goes high byte first, and only its low 16 bits are sent: 70000
                    // would arrive as 4464.
                    return new List<byte> { (byte)(model.TimeSyncFrequency >> 8), (byte)model.TimeSyncFrequency };
                case Constants.COM_COMMAND_SCRIPT_WRITE:
                    return BuildScriptPacket(fileCommand);
                case Constants.COM_COMMAND_SET_RUN:
                    return new List<byte> { 0x01 };
                case Constants.COM_COMMAND_SET_LOCATION:
                    List<byte> position = new List<byte>();
                    // If no fix has been set, both latitude and longitude go as 0.
                    position.AddRange(Microdegrees(Location == null ? 0 : Location.Latitude));
                    position.AddRange(Microdegrees(Location == null ? 0 : Location.Longitude));
                    return position;
                case Constants.COM_COMMAND_SET_COMMISSIONING_TIME:
                    // Only the low byte is kept, so a delay of 300 minutes is sent as 44.
                    return new List<byte> { (byte)model.CommissionDelayMinutes };
                default:
                    // An unlisted command gets an empty payload, giving a six-byte frame with a
                    // length of 0.
                    return new List<byte>();
            }
        }

        // a script packet names the file it starts; an empty packet ends the file before it
        private static List<byte> BuildScriptPacket(FileCommand fileCommand)
        {
            switch (fileCommand)
            {
                case FileCommand.PreReg:
                    return FileName(Constants.p, Constants.r, Constants.e, Constants.r, Constants.e, Constants.g);
                case FileCommand.PostReg:
                    return FileName(Constants.p, Constants.o, Constants.s, Constants.t, Constants.r, Constants.e, Constants.g);
                case FileCommand.Shutdown:
                    return FileName(Constants.s, Constants.h, Constants.u, Constants.t, Constants.d, Constants.o, Constants.w, Constants.n);
                case FileCommand.CarriageReturn:
                    return FileName(Constants.c, Constants.r);
                default:
                    return new List<byte> { Constants.Empty };
            }
        }

        // "/name.txt"
        private static List<byte> FileName(params byte[] letters)
        {
            // The name is built from the slash, the given letter bytes, then the dot and the t, x,
            // t constants.
            List<byte> name = new List<byte> { Constants.slash };
            name.AddRange(letters);
            name.AddRange(new[] { Constants.dot, Constants.t, Constants.x, Constants.t });
            return name;
        }

        // a coordinate in millionths of a degree, most significant byte first
        private static byte[] Microdegrees(double degrees)
        {
            // The value is rounded to the nearest millionth (Math.Round sends halves to even) and
            // sent as a signed 32-bit number. For example, -1.5 becomes -1500000 = 0xFFE91CA0,
            // sent as FF E9 1C A0.
            int value = (int)Math.Round(degrees * 1000000);
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
