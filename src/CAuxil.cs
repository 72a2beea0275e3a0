using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;

namespace DradaRel
{
    /// <summary>
    /// Assorted helpers: string checks, timing, buffers, FTP reading and file dialogs.
    /// </summary>
    public static class CAuxil
    {
        /// <summary>
        /// True for a dotted IPv4 address such as "192.168.3.100": four numbers 0..255.
        /// </summary>
        public static bool CheckIPString(string ip)
        {
            string[] parts = ip.Split('.');
            if (parts.Length != 4)
                return false;
            foreach (string part in parts)
            {
                if (!CheckStringForInt(part, true))
                    return false;
                byte b;
                if (!byte.TryParse(part, out b))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Number at the end of a name, e.g. "xparams_49" gives 49. Throws FormatException when the
        /// name does not end with a digit.
        /// </summary>
        public static int GetDigitFromEndOfString(string s)
        {
            int i = s.Length;
            while (i > 0 && s[i - 1] >= '0' && s[i - 1] <= '9')
                i--;
            return Convert.ToInt32(s.Substring(i));
        }

        /// <summary>
        /// Milliseconds from a monotonic clock.
        /// </summary>
        public static long GetTickCount()
        {
            return Environment.TickCount64;
        }

        public static byte[] CreateNewBufferAndCopyData(byte[] buff, int size)
        {
            byte[] newBuff = new byte[size];
            Array.Copy(buff, newBuff, size);
            return newBuff;
        }

        /// <summary>
        /// Reads a file by anonymous FTP and decodes it as windows-1251. Any failure gives "".
        /// </summary>
        public static string FtpReadFile(string url)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(1251)))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Maps value linearly from [inMin, inMax] to [outMin, outMax]. An empty input range gives
        /// outMin.
        /// </summary>
        public static double Scale(double outMin, double outMax, double inMin, double inMax, double value)
        {
            if (inMax == inMin)
                return outMin;
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        /// <summary>
        /// Shows the save or open dialog and gives the chosen path, or "" when cancelled. config
        /// selects configuration files with their base (*.xml), otherwise exported values (*.acf
        /// plain, *.acr encrypted).
        /// </summary>
        public static string SelectFileToSaveOrOpen(bool save, bool config)
        {
            FileDialog dialog;
            if (save)
                dialog = new SaveFileDialog();
            else
                dialog = new OpenFileDialog();
            if (config)
            {
                dialog.Filter = "Configuration (*.xml)|*.xml";
                dialog.DefaultExt = ".xml";
            }
            else
            {
                dialog.Filter = "Values (*.acf)|*.acf|Encrypted values (*.acr)|*.acr";
                dialog.DefaultExt = ".acf";
            }
            if (dialog.ShowDialog() == true)
                return dialog.FileName;
            return "";
        }

        /// <summary>
        /// True when s is a whole number written in digits; a leading minus is allowed only when
        /// unsigned is false.
        /// </summary>
        public static bool CheckStringForInt(string s, bool unsigned)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            int start = 0;
            if (!unsigned && s[0] == '-')
                start = 1;
            if (start == s.Length)
                return false;
            for (int i = start; i < s.Length; i++)
            {
                if (s[i] < '0' || s[i] > '9')
                    return false;
            }
            return true;
        }
    }
}
