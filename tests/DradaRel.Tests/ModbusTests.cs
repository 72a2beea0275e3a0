/*
 * Checks the Modbus layer in two parts. The register space stores values put in as bytes and reads
 * them back as integers, floats and windows-1251 strings. The read and write commands build
 * request frames and check replies. Commands read framing and unit id from the shared CSettings
 * instance, so each command test sets them through withSettings and restores them afterwards. TCP
 * frames carry a transaction id that grows with each request, while RTU frames, used both on a
 * serial line and for RTU over IP, end in a CRC. A reply that passes every check is written into
 * the register space, and one that fails leaves it unchanged.
 */
using System;
using System.Text;
using DradaRel;
using Xunit;

namespace DradaRel.Tests
{
    public class ModbusTests
    {
        static ModbusTests()
        {
            // GetString decodes with code page 1251, which needs this provider on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Runs body with the shared settings set to the given framing and unit id, then restores them.
        /// </summary>
        private static void withSettings(bool serial, bool rtuOverIP, byte id, Action body)
        {
            // This is the one shared instance the commands read, so the changes below reach them.
            CSettings settings = CSettings.GetSettings();
            bool oldSerial = settings.IsSerial;
            bool oldRtuOverIP = settings.RtuOverIP;
            byte oldID = settings.ID;
            // The finally block puts the old values back even when an assertion inside body fails.
            try
            {
                settings.IsSerial = serial;
                settings.RtuOverIP = rtuOverIP;
                settings.ID = id;
                body();
            }
            finally
            {
                settings.IsSerial = oldSerial;
                settings.RtuOverIP = oldRtuOverIP;
                settings.ID = oldID;
            }
        }

        [Fact]
        public void RegisterSpace_DecodesValuesPutInAndTurnsPairs()
        {
            Modbus m = new Modbus();
            // Offset 1 skips the leading 0xFF, so registers 10 and 11 hold 0x1234 and 0x5678:
            // bytes keep their order, high byte first in each register.
            m.SetBufferToModbus(new byte[] { 0xFF, 0x12, 0x34, 0x56, 0x78 }, 1, 4, 10);
            // 1.5f = 0x3FC00000, -2.25 = 0xC002000000000000, highest register first.
            m.SetBufferToModbus(new byte[] { 0x3F, 0xC0, 0x00, 0x00 }, 0, 4, 20);
            m.SetBufferToModbus(new byte[] { 0xC0, 0x02, 0, 0, 0, 0, 0, 0 }, 0, 8, 30);
            byte[] text = Encoding.GetEncoding(1251).GetBytes("Привет\0X");
            // Eight bytes fill registers 40 to 43. Reading all four stops at the NUL, and reading
            // two gives four single-byte characters, Прив.
            m.SetBufferToModbus(text, 0, text.Length, 40);

            Assert.Equal(0x12345678u, m.GetUInt32(10));
            Assert.Equal((ushort)0x5678, m.GetUInt16(11));
            Assert.Equal(1.5f, m.GetSingle(20));
            Assert.Equal(-2.25, m.GetDouble(30));
            Assert.Equal("Привет", m.GetString(40, 4));
            Assert.Equal("Прив", m.GetString(40, 2));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, m.GetBufferFromModbus(10, 4));

            byte[] b = { 1, 2, 3, 4, 5, 6 };
            // Swaps each byte pair from index 2 over 4 bytes: 3,4 and 5,6 are turned, and 1,2 are
            // left.
            Modbus.TurnBuffer(b, 2, 4);
            Assert.Equal(new byte[] { 1, 2, 4, 3, 6, 5 }, b);

            m.Clear();
            // Clear zeroes the registers written above.
            Assert.Equal(0u, m.GetUInt32(10));
        }

        [Fact]
        public void ReadCommand_TcpFrameReplyAndRejects()
        {
            withSettings(false, false, 7, () =>
            {
                ModbusReadCommand cmd = new ModbusReadCommand();
                cmd.Address = 0x0102;
                cmd.Count = 2;
                byte[] first = cmd.GetSendBuffer();
                byte[] frame = cmd.GetSendBuffer();
                Assert.Equal(new byte[] { 0, 0, 0, 6, 7, 3, 0x01, 0x02, 0, 2 }, frame[2..]);
                // Each GetSendBuffer call takes the next transaction id, one above the previous.
                Assert.Equal((first[0] << 8 | first[1]) + 1, frame[0] << 8 | frame[1]);

                Modbus m = new Modbus();
                byte h = frame[0], l = frame[1];
                // Rejected in turn: transaction id one off, unit 8 instead of 7, function 4
                // instead of 3, and a byte count of 2 where two registers need 4.
                Assert.False(cmd.ProcessIncomingData(new byte[] { h, (byte)(l + 1), 0, 0, 0, 7, 7, 3, 4, 1, 2, 3, 4 }, m));
                Assert.False(cmd.ProcessIncomingData(new byte[] { h, l, 0, 0, 0, 7, 8, 3, 4, 1, 2, 3, 4 }, m));
                Assert.False(cmd.ProcessIncomingData(new byte[] { h, l, 0, 0, 0, 7, 7, 4, 4, 1, 2, 3, 4 }, m));
                Assert.False(cmd.ProcessIncomingData(new byte[] { h, l, 0, 0, 0, 5, 7, 3, 2, 0xAA, 0xBB }, m));
                // None of the rejected replies reached the register space.
                Assert.Equal(0u, m.GetUInt32(0x0102));

                Assert.True(cmd.ProcessIncomingData(new byte[] { h, l, 0, 0, 0, 7, 7, 3, 4, 0xAA, 0xBB, 0xCC, 0xDD }, m));
                Assert.Equal(0xAABBCCDDu, m.GetUInt32(0x0102));

                // Without StrictCheck (the file reads) a reply of another length is stored as well.
                cmd.StrictCheck = false;
                Assert.True(cmd.ProcessIncomingData(new byte[] { h, l, 0, 0, 0, 5, 7, 3, 2, 0x11, 0x22 }, m));
                // The two bytes land in register 0x0102 only, so 0x0103 keeps 0xCCDD from the
                // accepted reply.
                Assert.Equal(0x1122CCDDu, m.GetUInt32(0x0102));
            });
        }

        [Fact]
        public void ReadCommand_RtuFrameWithCrcAndRejects()
        {
            ModbusReadCommand cmd = new ModbusReadCommand();
            cmd.Address = 0x10;
            cmd.Count = 2;
            // Unit 1, function 3, address 0x0010, count 2, then the two CRC bytes.
            byte[] expected = { 0x01, 0x03, 0x00, 0x10, 0x00, 0x02, 0xC5, 0xCE };
            withSettings(true, false, 1, () => Assert.Equal(expected, cmd.GetSendBuffer()));
            // RTU over IP sends the same RTU frame as a serial line.
            withSettings(false, true, 1, () =>
            {
                Assert.Equal(expected, cmd.GetSendBuffer());
                Modbus m = new Modbus();
                // Same data as the accepted reply below but the last CRC byte differs, so it is
                // rejected.
                Assert.False(cmd.ProcessIncomingData(new byte[] { 0x01, 0x03, 0x04, 0x12, 0x34, 0x56, 0x78, 0x81, 0x08 }, m));
                // Function 0x83 is the Modbus exception form of function 3 and is rejected.
                Assert.False(cmd.ProcessIncomingData(new byte[] { 0x01, 0x83, 0x02, 0xC0, 0xF1 }, m));
                Assert.Equal(0u, m.GetUInt32(0x10));
                Assert.True(cmd.ProcessIncomingData(new byte[] { 0x01, 0x03, 0x04, 0x12, 0x34, 0x56, 0x78, 0x81, 0x07 }, m));
                Assert.Equal(0x12345678u, m.GetUInt32(0x10));
            });
        }

        [Fact]
        public void WriteCommand_FrameAndEcho()
        {
            ModbusWriteCommand cmd = new ModbusWriteCommand();
            cmd.Address = 5;
            cmd.Values = new ushort[] { 0x0102, 0x0304 };
            withSettings(true, false, 1, () =>
            {
                // Function 0x10 frame: address 5, two registers, byte count 4, the values high
                // byte first, then the CRC.
                Assert.Equal(new byte[] { 0x01, 0x10, 0x00, 0x05, 0x00, 0x02, 0x04, 0x01, 0x02, 0x03, 0x04, 0x92, 0x9F }, cmd.GetSendBuffer());
                Modbus m = new Modbus();
                // The echo holds only address and count, so the values stored come from the
                // command itself.
                Assert.True(cmd.ProcessIncomingData(new byte[] { 0x01, 0x10, 0x00, 0x05, 0x00, 0x02, 0x51, 0xC9 }, m));
                Assert.Equal(0x01020304u, m.GetUInt32(5));
            });
            withSettings(false, false, 1, () =>
            {
                byte[] frame = cmd.GetSendBuffer();
                Modbus m = new Modbus();
                // The echo names address 6, not 5, so it is rejected and nothing is stored.
                Assert.False(cmd.ProcessIncomingData(new byte[] { frame[0], frame[1], 0, 0, 0, 6, 1, 0x10, 0, 6, 0, 2 }, m));
                Assert.Equal(0u, m.GetUInt32(5));
            });
        }
    }
}
