using System;

namespace DradaRel
{
    /// <summary>
    /// Reads registers (function 3) or a page of a controller file (function 0x14: Address is the
    /// file number, Count the page, 0 asking for the file's information). The reply's data go into
    /// the register space from Address on.
    /// </summary>
    public class ModbusReadCommand : ModbusCommand
    {
        private byte cmd = 3;
        private ushort address = 0;
        private ushort count = 0;
        private bool strictCheck = true;

        public byte Cmd
        {
            get { return cmd; }
            set { cmd = value; }
        }

        public ushort Address
        {
            get { return address; }
            set { address = value; }
        }

        public ushort Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// When set, the reply's byte count must be 2·Count.
        /// </summary>
        public bool StrictCheck
        {
            get { return strictCheck; }
            set { strictCheck = value; }
        }

        protected override byte getFunction()
        {
            return cmd;
        }

        protected override byte[] getRequestPdu()
        {
            byte[] pdu = new byte[5];
            pdu[0] = cmd;
            pdu[1] = (byte)(address >> 8);
            pdu[2] = (byte)address;
            pdu[3] = (byte)(count >> 8);
            pdu[4] = (byte)count;
            return pdu;
        }

        protected override bool processReply(byte[] buff, int offset, int count, Modbus mSpace)
        {
            if (count < 1) return false;
            int bytesCount = buff[offset];
            if (count < bytesCount + 1) return false;
            if (strictCheck && bytesCount != this.count * 2) return false;
            mSpace.SetBufferToModbus(buff, offset + 1, bytesCount, address);
            return true;
        }
    }
}
