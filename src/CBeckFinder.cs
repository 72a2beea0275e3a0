/*
 * Discovers devices on the local network over UDP. Start creates the socket, and each
 * FindControllers call broadcasts a fixed query to port 8001, waits briefly, drops entries not
 * heard from for over five seconds and parses any queued replies into CBeckInfo records in a
 * shared list. Stop clears that list and closes the socket, and any exception during a poll calls
 * Stop. Until Start is called again after that, later polls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DradaRel
{
    /// <summary>
    /// Record built from one reply. The parser below fills only Serial, DHCP, IP, Netmask, Gateway,
    /// Name, Rtos and LastUpdateTime.
    /// </summary>
    public class CBeckInfo
    {
        public CBeckInfo()
        {
        }

        public string Serial { get; set; }

        public string Name { get; set; }

        public string DHCP { get; set; }

        public string IP { get; set; }

        public string Netmask { get; set; }

        public string Gateway { get; set; }

        public string Target { get; set; }

        public string Id { get; set; }

        public string Ifldx { get; set; }

        public string Rtos { get; set; }

        public string IfType { get; set; }

        /// <summary>
        /// Refreshed whenever a reply with this serial arrives; FindControllers removes the entry
        /// once it is more than five seconds old.
        /// </summary>
        public DateTime LastUpdateTime { get; set; }
    }

    public class CBeckFinder
    {
        public void Start()
        {
            try
            {
                // If the socket can't be created, udpClient stays null, so Started is false and
                // FindControllers returns at once.
                udpClient = new UdpClient();
            }
            catch
            {
                udpClient = null;
            }
        }

        public void Stop()
        {
            try
            {
                controllersList.Clear();
                if (udpClient != null)
                {
                    udpClient.Close();
                    udpClient = null;
                }
            }
            catch
            {
                udpClient = null;
            }
        }

        public void FindControllers()
        {
            if (udpClient == null) return;
            try
            {
                byte[] data = { 0x30, 0x20, 0x31, 0x20, 0x41 };
                IPAddress address = IPAddress.Parse(broadcastAddress);
                IPEndPoint endpoint = new IPEndPoint(address, 8001);
                // The 100 ms pause gives devices time to answer before Available is checked;
                // replies that arrive later stay queued in the socket and are read on the next
                // call.
                udpClient.Send(data, data.Length, endpoint);
                Thread.Sleep(100);
                int i = 0;

                // Stale entries are aged out before new replies are read. i advances only when
                // nothing is removed, because Remove shifts the next item into slot i. An entry
                // last seen 6 s ago is dropped; one seen exactly 5 s ago is kept.
                while (i < controllersList.Count)
                {
                    CBeckInfo ctrl = controllersList[i];
                    if ((DateTime.Now - ctrl.LastUpdateTime).TotalSeconds > 5) controllersList.Remove(ctrl);
                    else i++;
                }

                // Drains every datagram already queued; each Receive overwrites endpoint with the
                // sender's address.
                while (udpClient.Available > 0)
                {
                    data = udpClient.Receive(ref endpoint);

                    Encoding enc = Encoding.GetEncoding(1251, new EncoderReplacementFallback(" "), new DecoderReplacementFallback(" "));

                    string strContent = enc.GetString(data);
                    
                    // The first seven characters are the serial that identifies a device. A known
                    // serial only gets its timestamp refreshed, so the other fields are parsed
                    // once per device and never updated afterwards.
                    string serial = strContent.Substring(0, 7);

                    CBeckInfo cbi = controllersList.Find(x => x.Serial == serial);
                    if (cbi != null)
                    {
                        cbi.LastUpdateTime = DateTime.Now;
                    }
                    else
                    {
                        cbi = new CBeckInfo();
                        controllersList.Add(cbi);
                        cbi.Serial = serial;
                        cbi.LastUpdateTime = DateTime.Now;

                        // DHCP, IP, netmask and gateway follow as space-separated fields, each cut
                        // off after its leading spaces are trimmed. If no space remains, IndexOf
                        // returns -1, Substring throws, and the catch stops the finder.
                        strContent = strContent.Replace(serial, "");

                        strContent = strContent.TrimStart(' ');
                        string field = strContent.Substring(0, strContent.IndexOf(' '));
                        cbi.DHCP = field;
                        strContent = strContent.Remove(0, field.Length);

                        strContent = strContent.TrimStart(' ');
                        field = strContent.Substring(0, strContent.IndexOf(' '));
                        cbi.IP = field;
                        strContent = strContent.Remove(0, field.Length);

                        strContent = strContent.TrimStart(' ');
                        field = strContent.Substring(0, strContent.IndexOf(' '));
                        cbi.Netmask = field;
                        strContent = strContent.Remove(0, field.Length);

                        strContent = strContent.TrimStart(' ');
                        field = strContent.Substring(0, strContent.IndexOf(' '));
                        cbi.Gateway = field;
                        strContent = strContent.Remove(0, field.Length);

                        strContent = strContent.TrimStart(' ');
                        // The name runs up to the first NUL character. Once it is removed, all
                        // NULs are stripped and the six characters from offset 4 become Rtos.
                        i = strContent.IndexOf('\0');
                        field = strContent.Substring(0, i);
                        cbi.Name = field;
                        strContent = strContent.Remove(0, field.Length);
                        strContent = strContent.Replace("\0", "");
                        field = strContent.Substring(4, 6);
                        cbi.Rtos = field;
                    }
                }
            }
            catch
            {
                // Closing the socket and emptying the list here makes Started false.
                Stop();
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so its contents change on every FindControllers call.
        /// </summary>
        public List<CBeckInfo> ControllersList
        {
            get { return controllersList; }
        }

        public bool Started
        {
            get { return udpClient != null; }
        }

        /// <summary>
        /// The address FindControllers sends the query to.
        /// </summary>
        public string BroadcastAddress
        {
            get { return broadcastAddress; }
            set { broadcastAddress = value; }
        }

        #region private variables
        private UdpClient udpClient = null;

        private List<CBeckInfo> controllersList = new List<CBeckInfo>();

        /// <summary>
        /// Parsed with IPAddress.Parse on every poll, so an invalid value throws there and stops
        /// the finder.
        /// </summary>
        private string broadcastAddress = "255.255.255.255";
        #endregion
    }
}
