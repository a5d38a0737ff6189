/*
 * Checks the byte frames that CommandBuilder builds for the IR module, and the InputFilterMinMax
 * used on number boxes. Payload builds one frame from a fixed configuration, checks the frame's
 * header and trailer, and returns only the bytes between them, which is what each test compares.
 */
using System.Linq;
using System.Text;
using Android.Text;
using AndroidPrimeDeploy.DataModels;
using Xunit;

namespace AndroidPrimeDeploy.Tests
{
    public class CommandBuilderTests
    {
        private static readonly ConfigureModel Model = new ConfigureModel { StartHours = 4, StartMinutes = 30, CommissionDelayMinutes = 12, TimeSyncFrequency = 25 };

        /// <summary>
        /// A frame is AA 55, the command byte, a payload length byte, the payload, then 33 CC. The
        /// length byte is the frame length less those six bytes, so an empty payload gives a 6-byte
        /// frame whose fourth byte is 0.
        /// </summary>
        private static byte[] Payload(byte command, LoggerType type = LoggerType.enigma, CommandBuilder.FileCommand file = CommandBuilder.FileCommand.None)
        {
            byte[] frame = CommandBuilder.BuildUpCommand(command, Model, file, type);
            Assert.Equal(new byte[] { 0xAA, 0x55, command, (byte)(frame.Length - 6) }, frame.Take(4));
            Assert.Equal(new byte[] { 0x33, 0xCC }, frame.Skip(frame.Length - 2));
            return frame.Skip(4).Take(frame.Length - 6).ToArray();
        }

        [Fact]
        public void AFrameIsPreambleCommandLengthPayloadAndPostamble()
        {
            Assert.Empty(Payload(Constants.COM_COMMAND_KEEP_ALIVE));
            Assert.Empty(Payload(Constants.COM_COMMAND_LOGGER_INFO));
            // The commissioning payload is Model's 12-minute delay as one byte. The time sync
            // payload carries Model's frequency 25 in two bytes.
            Assert.Equal(new byte[] { 12 }, Payload(Constants.COM_COMMAND_SET_COMMISSIONING_TIME));
            Assert.Equal(new byte[] { 0, 25 }, Payload(Constants.COM_COMMAND_TIME_SYNC_CONFIG_WRITE));
        }

        [Fact]
        public void TheUserConfigurationFollowsTheLoggerType()
        {
            // The first four bytes change with the logger type, and the last two are Model's start
            // time, 4 and 30.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x84, 0x0A, 4, 30 }, Payload(Constants.COM_COMMAND_USER_CONFIG_WRITE, LoggerType.phocus));
            Assert.Equal(new byte[] { 0x03, 0x0A, 0x8C, 0x0F, 4, 30 }, Payload(Constants.COM_COMMAND_USER_CONFIG_WRITE, LoggerType.enigmaHyq));
        }

        [Fact]
        public void TheLocationIsSentInMillionthsOfADegree()
        {
            // 51.5 times a million is 51500000, which is 0x0311D3E0 sent high byte first.
            // -0.000001 gives -1, which as a signed 32-bit value is FF FF FF FF.
            CommandBuilder.Location = new Android.Locations.Location("gps") { Latitude = 51.5, Longitude = -0.000001 };
            Assert.Equal(new byte[] { 0x03, 0x11, 0xD3, 0xE0, 0xFF, 0xFF, 0xFF, 0xFF }, Payload(Constants.COM_COMMAND_SET_LOCATION));
        }

        [Fact]
        public void ScriptPacketsNameTheirFilesAndEmptyPacketsEndThem()
        {
            // A file packet carries the file name as ASCII with a leading slash and no terminator
            // byte, while an empty packet carries a single zero.
            Assert.Equal("/prereg.txt", Encoding.ASCII.GetString(Payload(Constants.COM_COMMAND_SCRIPT_WRITE, file: CommandBuilder.FileCommand.PreReg)));
            Assert.Equal("/shutdown.txt", Encoding.ASCII.GetString(Payload(Constants.COM_COMMAND_SCRIPT_WRITE, file: CommandBuilder.FileCommand.Shutdown)));
            Assert.Equal(new byte[] { 0 }, Payload(Constants.COM_COMMAND_SCRIPT_WRITE, file: CommandBuilder.FileCommand.EmptyPacket2));
        }
    }

    public class InputFilterMinMaxTests
    {
        /// <summary>
        /// Runs the filter as if typed were appended to the end of current. A null result means the
        /// edit is accepted.
        /// </summary>
        private static bool Accepts(string current, string typed)
        {
            var filter = new InputFilterMinMax(0, 30);
            return filter.FilterFormatted(new Java.Lang.String(typed), 0, typed.Length, new SpannedString(current), current.Length, current.Length) == null;
        }

        [Fact]
        public void OnlyNumbersFromMinToMaxAreAccepted()
        {
            // 2 then 5 makes 25, which is within 0 to 30. 3 then 5 makes 35, which is over 30. A
            // lone letter or minus sign is not a number, so it is refused.
            Assert.True(Accepts("2", "5"));
            Assert.True(Accepts("", "0"));
            Assert.False(Accepts("3", "5"));
            Assert.False(Accepts("", "x"));
            Assert.False(Accepts("", "-"));
        }

        [Fact]
        public void TheBoxMayBeEmptiedToTypeANewNumber()
        {
            var filter = new InputFilterMinMax(0, 30);
            // Replacing all of 25 with nothing is accepted, so the box can be cleared before a new
            // number is typed.
            Assert.Null(filter.FilterFormatted(new Java.Lang.String(""), 0, 0, new SpannedString("25"), 0, 2));
        }
    }
}
