/*
 * Tracks the operator role currently in effect and raises change notification for it, and keeps
 * the role password hashes. Each hash is the CRC-32 of a 32-bit number's four bytes, computed with
 * a lookup table rebuilt on every call. The role display names come from the localized resources
 * through CGlobal.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows;

namespace DradaRel
{
    public class CPassword : INotifyPropertyChanged
    {
		#region operator roles
		/// <summary>
		/// The values are distinct bits, so roles can be combined; for example, oper | admin gives
		/// 0x09.
		/// </summary>
		[Flags]
		public enum OperatorRole
		{
			none = 0,
			oper = 0x01,
            pov = 0x02,
			nal = 0x04,
            admin = 0x08
		}

		public const string NO_OPER = "";
		public static string OPERATOR
		{
			get		{				return CGlobal.GetResourceValue("l_operator");			}
		}
		public static string POVERITEL
		{
            get { return CGlobal.GetResourceValue("l_metrolog"); }
		}
		public static string NALADCHIK
		{
			get { return CGlobal.GetResourceValue("l_naladchik"); }
		}
		public static string ADMIN
		{
			get { return CGlobal.GetResourceValue("l_admin"); }
		}
		#endregion

        public uint CurrentHash { get; set; }
        public uint OperHash { get; set; }
        public uint PovHash { get; set; }
        public uint NalHash { get; set; }
        public uint NewHash { get; set; }

        private OperatorRole currentRole = OperatorRole.none;
        public OperatorRole CurrentRole 
        {
            get
            {
                return currentRole;
            }
            set
            {
                // Notifies only on an actual change, so assigning the same role again raises no
                // event.
                if (currentRole != value)
                {
                    currentRole = value;
                    OnPropertyChanged("CurrentRole");
                }
            }
        }

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static void MakeCRC32Table(UInt32[] crctable)
        {

            // Fills all 256 entries of the reflected CRC-32 table for polynomial 0xEDB88320,
            // shifting each byte value right through its eight bits.
            for (UInt32 i = 0; i <= 0xFF; i++)
            {
                UInt32 x = i;
                for (uint j = 8; j != 0; --j)
                {
                    if ((x & 1) != 0)
                    {
                        x = (x >> 1) ^ 0xEDB88320;
                    }
                    else
                    {
                        x >>= 1;
                    }
                }
                crctable[i] = x;
            }
        }

        private static UInt32 CalcCRC32(byte[] buff, int size, UInt32[] crctable)
        {
            // Starts from all ones, folds each byte in through the low byte of the running value
            // and inverts at the end; only the first size bytes of buff are read.
            uint ret = 0xFFFFFFFF;
            for (uint i = 0; i < size; i++)
            {
                ret = crctable[(byte)ret ^ buff[i]] ^ (ret >> 8);
            }
            return ~ret;
        }

        public static UInt32 CalculatePasswordHash(UInt32 password)
        {
            uint[] crctable = new uint[256];
            MakeCRC32Table(crctable);

            // BitConverter uses the machine's byte order, typically little-endian, so 1 becomes
            // the bytes 01 00 00 00 before hashing.
            byte[] buff = BitConverter.GetBytes(password);
            uint hash = CalcCRC32(buff, buff.Length, crctable);
            return hash;
        }

        public static UInt32 CalculateCheckCode(UInt32 check_code)
        {
            uint[] crctable = new uint[256];
            MakeCRC32Table(crctable);

            byte[] buff = BitConverter.GetBytes(check_code);
            uint hash = CalcCRC32(buff, buff.Length, crctable);
            return hash;
        }
    }
}
