using System;
using System.Threading;

namespace DradaRel
{
    /// <summary>
    /// One request to the controller and the check of its reply. Ethernet without RtuOverIP is
    /// framed as Modbus TCP; serial, or RtuOverIP, as RTU. The framing and unit id are taken from
    /// the settings when the frame is built, and the reply is checked against that frame.
    /// </summary>
    public abstract class ModbusCommand
    {
        private static int transactionCounter = 0;

        private bool rtu = false;
        private byte unitId = 1;
        private ushort transactionId = 0;

        public byte[] GetSendBuffer()
        {
            CSettings settings = CSettings.GetSettings();
            byte[] pdu = getRequestPdu();
            byte[] buff;
            rtu = settings.IsSerial || settings.RtuOverIP;
            unitId = settings.ID;
            if (rtu)
            {
                buff = new byte[pdu.Length + 3];
                buff[0] = unitId;
                pdu.CopyTo(buff, 1);
                ushort crc = calculateCrc(buff, 0, pdu.Length + 1);
                buff[pdu.Length + 1] = (byte)crc;
                buff[pdu.Length + 2] = (byte)(crc >> 8);
            }
            else
            {
                // Every frame gets the next transaction id, a resend of the same command as well.
                transactionId = (ushort)Interlocked.Increment(ref transactionCounter);
                buff = new byte[pdu.Length + 7];
                buff[0] = (byte)(transactionId >> 8);
                buff[1] = (byte)transactionId;
                buff[2] = 0;
                buff[3] = 0;
                buff[4] = (byte)((pdu.Length + 1) >> 8);
                buff[5] = (byte)(pdu.Length + 1);
                buff[6] = unitId;
                pdu.CopyTo(buff, 7);
            }
            return buff;
        }

        /// <summary>
        /// False for a frame too short, a wrong CRC or transaction id, another unit id or function
        /// (an exception reply included); otherwise stores what the reply carries in mSpace.
        /// </summary>
        public bool ProcessIncomingData(byte[] buff, Modbus mSpace)
        {
            int offset;
            int length;
            if (rtu)
            {
                if (buff.Length < 4) return false;
                ushort crc = calculateCrc(buff, 0, buff.Length - 2);
                if (buff[buff.Length - 2] != (byte)crc || buff[buff.Length - 1] != (byte)(crc >> 8))
                    return false;
                offset = 1;
                length = buff.Length - 3;
            }
            else
            {
                if (buff.Length < 8) return false;
                if (buff[0] != (byte)(transactionId >> 8) || buff[1] != (byte)transactionId)
                    return false;
                offset = 7;
                length = buff.Length - 7;
            }
            if (buff[offset - 1] != unitId) return false;
            if (buff[offset] != getFunction()) return false;
            return processReply(buff, offset + 1, length - 1, mSpace);
        }

        /// <summary>
        /// CRC-16/MODBUS (initial 0xFFFF, reflected polynomial 0xA001); sent low byte first.
        /// </summary>
        private static ushort calculateCrc(byte[] buff, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buff[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }

        protected abstract byte getFunction();

        /// <summary>
        /// The PDU: function code and data.
        /// </summary>
        protected abstract byte[] getRequestPdu();

        /// <summary>
        /// Checks and stores the reply's data, the count bytes after its function code.
        /// </summary>
        protected abstract bool processReply(byte[] buff, int offset, int count, Modbus mSpace);
    }
}
