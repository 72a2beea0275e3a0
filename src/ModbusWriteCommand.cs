/*
 * Builds a function-16 request that carries Values as big-endian registers after the address,
 * count and byte count fields. When the reply echoes the same address and count, the same bytes
 * are copied into the register space at Address. The base class frames the PDU and checks unit id
 * and function before processReply runs.
 */
using System;

namespace DradaRel
{
    /// <summary>
    /// Writes registers from Address on (function 16). The reply echoes address and count; on
    /// success the written values go into the register space as well.
    /// </summary>
    public class ModbusWriteCommand : ModbusCommand
    {
        private const byte Function = 16;

        private ushort address = 0;
        private ushort[] values = new ushort[0];

        public ushort Address
        {
            get { return address; }
            set { address = value; }
        }

        public ushort[] Values
        {
            get { return values; }
            set { values = value; }
        }

        protected override byte getFunction()
        {
            return Function;
        }

        protected override byte[] getRequestPdu()
        {
            // The PDU is six header bytes plus two per register. For example, three values give 12
            // bytes: 16, the address high and low bytes, count 0 and 3, byte count 6, then six
            // value bytes.
            byte[] pdu = new byte[6 + values.Length * 2];
            pdu[0] = Function;
            pdu[1] = (byte)(address >> 8);
            pdu[2] = (byte)address;
            pdu[3] = (byte)(values.Length >> 8);
            pdu[4] = (byte)values.Length;
            pdu[5] = (byte)(values.Length * 2);
            getValuesBuffer().CopyTo(pdu, 6);
            return pdu;
        }

        protected override bool processReply(byte[] buff, int offset, int count, Modbus mSpace)
        {
            // count covers the bytes after the function code. The echo is the address and then the
            // quantity, four bytes in all, so a shorter reply is rejected before any indexing.
            if (count < 4) return false;
            if (buff[offset] != (byte)(address >> 8) || buff[offset + 1] != (byte)address)
                return false;
            if (buff[offset + 2] != (byte)(values.Length >> 8) || buff[offset + 3] != (byte)values.Length)
                return false;
            byte[] data = getValuesBuffer();
            // The reply carries no register values, so the register space is filled from this
            // request's own values.
            mSpace.SetBufferToModbus(data, 0, data.Length, address);
            return true;
        }

        private byte[] getValuesBuffer()
        {
            byte[] buff = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                buff[i * 2] = (byte)(values[i] >> 8);
                buff[i * 2 + 1] = (byte)values[i];
            }
            return buff;
        }
    }
}
