/*
 * Abstracts a byte link to a device behind Connect, Send, Receive and Disconnect, with serial-port
 * and TCP implementations created through static CreateChannel factories. Both report through
 * CGlobal's current-state object: Connect posts a connecting status text and Disconnect clears the
 * connected flag. Send returns false instead of throwing. Receive returns null when no data is
 * waiting.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace DradaRel
{
    public abstract class Channel : IDisposable
    {
        /// <summary>
        /// Only sets the status text; subclasses call it and then open their own link.
        /// </summary>
        public virtual void Connect()
        {
            if (!Connected) CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_connecting");
        }

        public abstract void Disconnect();

        /// <summary>
        /// Routed through getConnected so that each transport reports its own state.
        /// </summary>
        public bool Connected
        {
            get { return getConnected(); }
        }

        public abstract bool Send(byte[] buff);

        public abstract byte[] Receive();

        protected abstract bool getConnected();
        public abstract void Dispose();
    }

    public class SerialChannel : Channel
    {
        /// <summary>
        /// Configures the port but does not open it; Connect does that. The 10 ms read timeout is
        /// what ends the read loop in Receive.
        /// </summary>
        public static Channel CreateChannel(string portname, int baudrate, 
                                            StopBits stopbit, Parity parity, int timeout)
        {
            SerialChannel channel = new SerialChannel();

            channel.comPort.BaudRate = baudrate;
            channel.comPort.PortName = portname;
            channel.comPort.StopBits = stopbit;
            channel.comPort.Parity = parity;
            channel.comPort.ReadTimeout = 10;
            channel.comPort.WriteTimeout = 10;

            return channel;
        }

        private SerialChannel()
        {
            comPort = new SerialPort();
        }

        public override string ToString()
        {
            return "serial";
        }

        public override void Connect()
        {
            try
            {
                // Opening a port that is already open throws, so the check comes first; any
                // failure to open is swallowed and Connected stays false.
                if (!comPort.IsOpen)
                {
                    base.Connect();
                    comPort.Open();
                }
            }
            catch
            {
            }
        }

        public override void Disconnect()
        {
            if (comPort.IsOpen) comPort.Close();
            CGlobal.CurrState.IsConnected = false;
        }

        public override bool Send(byte[] buff)
        {
            try
            {
                // Both buffers are discarded so that a later Receive sees only bytes that arrive
                // after this write.
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                comPort.Write(buff, 0, buff.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override void Dispose()
        {
            comPort.Dispose();
        }

        protected override bool getConnected()
        {
            return comPort.IsOpen;
        }

        public override byte[] Receive()
        {
            byte[] buff = new byte[255];
            int i = 0;

			// Reads byte by byte until ReadByte throws, normally a timeout after 10 ms of silence,
			// which ends the frame. For example, with a 6-byte reply buff[0..5] fill, the seventh
			// read times out and i is 6.
			while (true)
			{
                try
                {
                    while (true)
                    {
                        buff[i] = (byte)comPort.ReadByte();
                        i++;
                    }
                }
                catch
                { break; }
			}

			// Copies only the bytes read into an array of exactly that size.
			if( i == 0)	return null;
			byte[] result = new byte[i];
			for( int j = 0; j < result.Length; j++ )	result[j] = buff[j];
			return result;
        }

        public Parity parity;
        public int baudrate;
        public StopBits stopbit;
        public string portname;

        SerialPort comPort;
    }

    public class EthernetChannel : Channel
    {
        /// <summary>
        /// Stores the host and port only; no connection is made until Connect.
        /// </summary>
        public static Channel CreateChannel(string IP, int Port)
        {
            EthernetChannel channel = new EthernetChannel();

            channel.ip = IP;
            channel.port = Port;

            return channel;
        }
        public override string ToString()
        {
            return "ethernet";
        }

        public override void Connect()
        {
            base.Connect();
            // Any previous client is closed and a new one is created, because a closed TcpClient
            // can't be connected again.
            if (!Connected)
            {
                if (tcpClient != null) tcpClient.Close();
                tcpClient = new TcpClient();
                tcpClient.ReceiveTimeout = CGlobal.Settings.Timeout;
                tcpClient.SendTimeout = CGlobal.Settings.Timeout;
                bool hostValid = false;
                try
                {
                    // When CheckIPString returns false, the string is resolved through DNS and the
                    // first address is used. If resolution succeeds but connecting fails,
                    // hostValid makes the method give up. If resolution itself throws, the raw
                    // string is tried below.
                    if (!CAuxil.CheckIPString(ip))
                    {
                        IPAddress address = Dns.GetHostEntry(ip).AddressList[0];
                        hostValid = true;
                        tcpClient.Connect(address, port);
                        tcpStream = tcpClient.GetStream();
                        return;
                    }
                }
                catch
                {
                    if (hostValid) return;
                }
                try
                {
                    // Failure leaves tcpStream unset and Connected false; no exception reaches the
                    // caller.
                    tcpClient.Connect(ip, port);
                    tcpStream = tcpClient.GetStream();
                }
                catch { }
            }
        }

        public override void Disconnect()
        {
            // Nulling both the stream and the client makes Connected report false and lets the
            // next Connect start fresh.
            if (tcpStream != null)
            {
                tcpStream.Close();
                tcpStream = null;
            }
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }
            CGlobal.CurrState.IsConnected = false;
        }

        public override void Dispose()
        {
        }

        protected override bool getConnected()
        {
            if (tcpClient == null) return false;
            return tcpClient.Connected;
        }

        public override bool Send(byte[] buff)
        {
            try
            {
                // If Connect never succeeded, tcpStream is null; the resulting exception is caught
                // and reported as false.
                tcpStream.Write(buff, 0, buff.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override byte[] Receive()
        {
            byte[] buff = new byte[255];
            try
            {
                // Returns null at once if nothing is queued. Otherwise it does a single Read of at
                // most 255 bytes, so a longer reply arrives over several calls.
                if (tcpStream.DataAvailable)
                {
					int n = tcpStream.Read(buff, 0, buff.Length);
					byte[] result = new byte[n];
					for( int i = 0; i < result.Length; i++ )	result[i] = buff[i];
					return result;
                }
                else return null;
            }
            catch
            {
                return null;
            }
        }

        string ip;
        int port;
        private NetworkStream tcpStream = null;
        TcpClient tcpClient;
    }
}
