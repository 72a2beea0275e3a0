/*
 * Snapshot of the connection settings, passwords and role taken when RememberSession is called.
 * IsSameSession uses it to tell whether later settings still target the same channel in the same
 * way. RememberSession copies the values from CSettings and IsSameSession compares them back.
 * ResetSession forgets the passwords and role and also clears the role held in CGlobal.Password.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DradaRel
{
    public class CSession
    {
        private string password1 = "";
        public string Password1 { get { return password1; } }
        private string password2 = "";
        public string Password2 { get { return password2; } }
        private string password3 = "";
        public string Password3 { get { return password3; } }

        private byte id = 1;

        private bool isSerial = false;

        private string comPort = "COM1";

        private int baudRate = 9600;

        private int timeout = 1000;

        private bool rtuOverIP = false;

        private bool disableFTP = false;

        private string ip = "192.168.3.100";

        private int port = 502;

        private CPassword.OperatorRole role;

        public void RememberSession(CSettings settings, String password, String password2, String password3, CPassword.OperatorRole role)
        {
            id = settings.ID;
            isSerial = settings.IsSerial;
            comPort = settings.ComPort;
            baudRate = settings.BaudRate;
            timeout = settings.Timeout;
            rtuOverIP = settings.RtuOverIP;
            disableFTP = settings.DisableFTP;
            ip = settings.IP;
            port = settings.Port;
            password1 = password;
            this.password2 = password2;
            this.password3 = password3;
            this.role = role;
        }

        /// <summary>
        /// Compares every remembered connection field but not the polling interval, which is never
        /// stored. Even a full match returns false while the role is none, so after ResetSession,
        /// or before RememberSession with a real role, the session never counts as the same.
        /// </summary>
        public bool IsSameSession(CSettings settings)
        {
            if (id != settings.ID)
                return false;
            if (isSerial != settings.IsSerial)
                return false;
            if (comPort != settings.ComPort)
                return false;
            if (baudRate != settings.BaudRate)
                return false;
            if (timeout != settings.Timeout)
                return false;
            if (rtuOverIP != settings.RtuOverIP)
                return false;
            if (disableFTP != settings.DisableFTP)
                return false;
            if (ip != settings.IP)
                return false;
            if (port != settings.Port)
                return false;
            if (role == CPassword.OperatorRole.none)
                return false;
            return true;
        }

        public void ResetSession()
        {
            password1 = "";
            password2 = "";
            password3 = "";
            role = CPassword.OperatorRole.none;
            // Keeps the shared password object in step, which raises its CurrentRole change if a
            // role was set.
            CGlobal.Password.CurrentRole = CPassword.OperatorRole.none;
        }
	}
}
