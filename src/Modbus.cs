using System;
using System.Text;

namespace DradaRel
{
    /// <summary>
    /// The 65536 registers of one controller, each kept as its two bytes in the order they travel
    /// (high byte first).
    /// </summary>
    public class Modbus
    {
        private const int RegistersCount = 65536;

        private byte[] space = new byte[RegistersCount * 2];

        public ushort GetUInt16(int address)
        {
            return (ushort)((space[address * 2] << 8) | space[address * 2 + 1]);
        }

        /// <summary>
        /// The first register holds the high word.
        /// </summary>
        public uint GetUInt32(int address)
        {
            return ((uint)GetUInt16(address) << 16) | GetUInt16(address + 1);
        }

        public float GetSingle(int address)
        {
            return BitConverter.Int32BitsToSingle((int)GetUInt32(address));
        }

        /// <summary>
        /// Four registers, the first the highest.
        /// </summary>
        public double GetDouble(int address)
        {
            ulong v = ((ulong)GetUInt32(address) << 32) | GetUInt32(address + 2);
            return BitConverter.Int64BitsToDouble((long)v);
        }

        /// <summary>
        /// The 2·count bytes from the register on, windows-1251, up to the first NUL.
        /// </summary>
        public string GetString(int address, int count)
        {
            int start = address * 2;
            int length = 0;
            while (length < count * 2 && space[start + length] != 0)
                length++;
            return Encoding.GetEncoding(1251).GetString(space, start, length);
        }

        /// <summary>
        /// Gives count bytes from the register on.
        /// </summary>
        public byte[] GetBufferFromModbus(ushort address, int count)
        {
            byte[] buff = new byte[count];
            Array.Copy(space, address * 2, buff, 0, count);
            return buff;
        }

        public void SetBufferToModbus(byte[] buff, int offset, int count, ushort address)
        {
            Array.Copy(buff, offset, space, address * 2, count);
        }

        /// <summary>
        /// Swaps the two bytes of each register in the range.
        /// </summary>
        public static void TurnBuffer(byte[] buff, int offset, int count)
        {
            for (int i = offset; i + 1 < offset + count; i += 2)
            {
                byte b = buff[i];
                buff[i] = buff[i + 1];
                buff[i + 1] = b;
            }
        }

        public void Clear()
        {
            Array.Clear(space, 0, space.Length);
        }
    }
}
