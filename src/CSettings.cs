/*
 * Holds the application's connection, language and column-visibility settings and stores them in
 * settings.xml beside the executable. GetSettings makes one shared instance on its first call,
 * creating an empty settings file if none exists, then loads it. LoadSettings reads the channel,
 * localization and options elements, and Save writes the same attributes back into the existing
 * file. Property setters raise PropertyChanged so bound controls refresh, while Assign and
 * IsSameSettings copy from and compare against a second instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace DradaRel
{
    public class CSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance returned by GetSettings; it stays null until that method's first call.
        /// </summary>
        private static CSettings settings = null;
        
        private byte id = 1;

        private bool isSerial = false;

        private string comPort = "COM1";

        private int baudRate = 9600;

        private int timeout = 1000;

        private int interval = 4;

        private bool rtuOverIP = false;

        private bool disableFTP = false;

        private string ip = "192.168.3.100";

        private int port = 502;

        /// <summary>
        /// Must equal CGlobal.RU exactly for the Russian resources to load; any other text selects
        /// the default dictionary.
        /// </summary>
        private string language = "en-US";

        /// <summary>
        /// All five column flags start visible and keep their current value when the options
        /// element lacks the matching attribute.
        /// </summary>
        private bool nameColumn = true;
        private bool valueColumn = true;
        private bool addressColumn = true;
        private bool typeColumn = true;
        private bool tagColumn = true;

        public CSettings()
        {
        }

        public void LoadSettings(string path)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With XmlResolver set to null, no external resources are fetched while a DTD is
            // parsed.
            readerSettings.DtdProcessing = DtdProcessing.Parse;
            readerSettings.XmlResolver = null;
            XPathDocument settingsFile;
            // The reader is disposed right after the XPathDocument is built, because the document
            // already holds the whole file in memory.
            using (XmlReader reader = XmlReader.Create(path, readerSettings))
                settingsFile = new XPathDocument(reader);
            XPathNavigator settingsNavigator = settingsFile.CreateNavigator();
            // The first channel element anywhere in the document is used, and a missing attribute
            // falls back to the literal default passed here.
            XPathNavigator channelNode = settingsNavigator.SelectSingleNode("//channel");
            if (channelNode != null)
            {
                // Convert throws FormatException or OverflowException for text that is not a
                // number in range; an id of 300, for example, overflows a byte. The load stops
                // there and keeps whatever fields were read before it.
                id = Convert.ToByte(CXML.getAttributeValue(channelNode, "id", "1"));
                // Convert.ToBoolean accepts True or False in any letter case, which matches the
                // bool.ToString text that Save writes.
                isSerial = Convert.ToBoolean(CXML.getAttributeValue(channelNode, "serial", "False"));
                comPort = CXML.getAttributeValue(channelNode, "comport", "COM1");
                baudRate = Convert.ToInt32(CXML.getAttributeValue(channelNode, "baud", "9600"));
                timeout = Convert.ToInt32(CXML.getAttributeValue(channelNode, "timeout", "100"));
                rtuOverIP = Convert.ToBoolean(CXML.getAttributeValue(channelNode, "rtuip", "False"));
                disableFTP = Convert.ToBoolean(CXML.getAttributeValue(channelNode, "ftp", "False"));
                ip = CXML.getAttributeValue(channelNode, "ip", "192.168.3.100");
                port = Convert.ToInt32(CXML.getAttributeValue(channelNode, "port", "502"));
                interval = Convert.ToInt32(CXML.getAttributeValue(channelNode, "interval", "4"));
            }
            // Without a localization element, the language stays at its current value.
            XPathNavigator languageNode = settingsNavigator.SelectSingleNode("//localization");
            if (languageNode != null)
            {
                language = CXML.getAttributeValue(languageNode, "language", "en-US");
            }
            XPathNavigator optionsNode = settingsNavigator.SelectSingleNode("//options");
            if (optionsNode != null)
            {
                // The current flag is passed as the default, so an absent attribute leaves that
                // column's visibility unchanged.
                nameColumn = Convert.ToBoolean(CXML.getAttributeValue(optionsNode, "namecol", nameColumn.ToString()));
                valueColumn = Convert.ToBoolean(CXML.getAttributeValue(optionsNode, "valuecol", valueColumn.ToString()));
                addressColumn = Convert.ToBoolean(CXML.getAttributeValue(optionsNode, "addresscol", addressColumn.ToString()));
                typeColumn = Convert.ToBoolean(CXML.getAttributeValue(optionsNode, "typecol", typeColumn.ToString()));
                tagColumn = Convert.ToBoolean(CXML.getAttributeValue(optionsNode, "tagcol", tagColumn.ToString()));
            }
        }

        public void Save(string path)
        {
            XmlDocument settingsFile = new XmlDocument();
            settingsFile.XmlResolver = null;
            // The existing file is loaded first so that elements not handled here survive the
            // rewrite, and the file must already exist, which GetSettings ensures for its path.
            settingsFile.Load(path);
            XmlNode channelNode = settingsFile.SelectSingleNode("//channel");
            if (channelNode == null)
            {
                // New elements are appended under the root element, which must be named settings,
                // as GetSettings creates it.
                XmlNode set = settingsFile.SelectSingleNode("settings");
                channelNode = settingsFile.CreateElement("channel");
                set.AppendChild(channelNode);
            }
            // Each value is written as its ToString text, the same form LoadSettings parses back
            // with Convert.
            CXML.appendAttributeToNode(channelNode, "id", id.ToString());
            CXML.appendAttributeToNode(channelNode, "serial", isSerial.ToString());
            CXML.appendAttributeToNode(channelNode, "comport", comPort);
            CXML.appendAttributeToNode(channelNode, "baud", baudRate.ToString());
            CXML.appendAttributeToNode(channelNode, "timeout", timeout.ToString());
            CXML.appendAttributeToNode(channelNode, "rtuip", rtuOverIP.ToString());
            CXML.appendAttributeToNode(channelNode, "ftp", disableFTP.ToString());
            CXML.appendAttributeToNode(channelNode, "ip", ip);
            CXML.appendAttributeToNode(channelNode, "port", port.ToString());
            CXML.appendAttributeToNode(channelNode, "interval", interval.ToString());

            XmlNode languageNode = settingsFile.SelectSingleNode("//localization");
            if (languageNode == null)
            {
                XmlNode set = settingsFile.SelectSingleNode("settings");
                languageNode = settingsFile.CreateElement("localization");
                set.AppendChild(languageNode);
            }
            CXML.appendAttributeToNode(languageNode, "language", language);

            XmlNode optionsNode = settingsFile.SelectSingleNode("//options");
            if (optionsNode == null)
            {
                XmlNode set = settingsFile.SelectSingleNode("settings");
                optionsNode = settingsFile.CreateElement("options");
                set.AppendChild(optionsNode);
            }
            CXML.appendAttributeToNode(optionsNode, "namecol", nameColumn.ToString());
            CXML.appendAttributeToNode(optionsNode, "valuecol", valueColumn.ToString());
            CXML.appendAttributeToNode(optionsNode, "addresscol", addressColumn.ToString());
            CXML.appendAttributeToNode(optionsNode, "typecol", typeColumn.ToString());
            CXML.appendAttributeToNode(optionsNode, "tagcol", tagColumn.ToString());

            // Nothing reaches the disk until this final save, so an exception above leaves the
            // file as it was.
            settingsFile.Save(path);
        }

        public static CSettings GetSettings()
        {
            // After the first call the cached instance is returned, so later changes to the file
            // are not read again.
            if (settings != null)
                return settings;
            // BaseDirectory ends with a separator, so appending the file name gives a path beside
            // the executable.
            string settingsPath = AppDomain.CurrentDomain.BaseDirectory + "settings.xml";
            if (!File.Exists(settingsPath))
            {
                // A missing file is replaced by one holding only an empty settings root, so
                // LoadSettings finds no elements and every field keeps its initial value.
                XElement nodeSaveSettings = new XElement("settings");
                nodeSaveSettings.Save(settingsPath);
            }
            settings = new CSettings();
            // The instance is cached before loading, so if LoadSettings throws, later calls return
            // it holding whatever values were read.
            settings.LoadSettings(settingsPath);
            return settings;
        }

        /// <summary>
        /// Copies through the setters, so each property raises PropertyChanged even when unchanged;
        /// Language is not copied.
        /// </summary>
        public void Assign(CSettings Settings)
        {
            IsSerial = Settings.IsSerial;
            ComPort = Settings.ComPort;
            BaudRate = Settings.BaudRate;
            Timeout = Settings.Timeout;
            IP = Settings.IP;
            Port = Settings.Port;
            RtuOverIP = Settings.RtuOverIP;
            DisableFTP = Settings.DisableFTP;
            ID = Settings.ID;
            Interval = Settings.Interval;
            NameColumnVisible = Settings.NameColumnVisible;
            ValueColumnVisible = Settings.ValueColumnVisible;
            AddressColumnVisible = Settings.AddressColumnVisible;
            TypeColumnVisible = Settings.TypeColumnVisible;
            TagColumnVisible = Settings.TagColumnVisible;
        }

        /// <summary>
        /// Compares only the connection fields and Interval; Language and the column flags do not
        /// affect the result.
        /// </summary>
        public bool IsSameSettings(CSettings settings)
        {
            if (IsSerial != settings.IsSerial)
                return false;
            if (ComPort != settings.ComPort)
                return false;
            if (BaudRate != settings.BaudRate)
                return false;
            if (Timeout != settings.Timeout)
                return false;
            if (IP != settings.IP)
                return false;
            if (Port != settings.Port)
                return false;
            if (RtuOverIP != settings.RtuOverIP)
                return false;
            if (DisableFTP != settings.DisableFTP)
                return false;
            if (ID != settings.ID)
                return false;
            if (Interval != settings.Interval)
                return false;
            return true;
        }

        /// <summary>
        /// Setters in this class raise PropertyChanged on every assignment, even when the value has
        /// not changed.
        /// </summary>
        public bool IsSerial
        {
            get
            {
                return isSerial;
            }
            set
            {
                isSerial = value;
                OnPropertyChanged("IsSerial");
            }
        }

        /// <summary>
        /// Inverse view of the same isSerial field: setting IsEthernet to true makes IsSerial
        /// false, and setting it to false makes IsSerial true.
        /// </summary>
        public bool IsEthernet
        {
            get
            {
                return !isSerial;
            }
            set
            {
                isSerial = !value;
                OnPropertyChanged("IsEthernet");
            }
        }

        public string ComPort
        {
            get
            {
                return comPort;
            }
            set
            {
                comPort = value;
                OnPropertyChanged("ComPort");
            }
        }

        public int BaudRate
        {
            get
            {
                return baudRate;
            }
            set
            {
                baudRate = value;
                OnPropertyChanged("BaudRate");
            }
        }

        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
                OnPropertyChanged("Timeout");
            }
        }

        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
                OnPropertyChanged("Interval");
            }
        }

        public byte ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged("ID");
            }
        }

        public bool RtuOverIP
        {
            get
            {
                return rtuOverIP;
            }
            set
            {
                rtuOverIP = value;
                OnPropertyChanged("RtuOverIP");
            }
        }

        public bool DisableFTP
        {
            get
            {
                return disableFTP;
            }
            set
            {
                disableFTP = value;
                OnPropertyChanged("DisableFTP");
            }
        }

        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
                OnPropertyChanged("IP");
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
                OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// Unlike the other properties, Language raises no change notification, and the resources
        /// pick it up only when CGlobal.Resources is next rebuilt.
        /// </summary>
        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        public bool NameColumnVisible
        {
            get { return nameColumn; }
            set { 
                nameColumn = value;
                OnPropertyChanged("NameColumnVisible");
            }
        }

        public bool ValueColumnVisible
        {
            get { return valueColumn; }
            set
            {
                valueColumn = value;
                OnPropertyChanged("ValueColumnVisible");
            }
        }

        public bool AddressColumnVisible
        {
            get { return addressColumn; }
            set
            {
                addressColumn = value;
                OnPropertyChanged("AddressColumnVisible");
            }
        }

        public bool TypeColumnVisible
        {
            get { return typeColumn; }
            set
            {
                typeColumn = value;
                OnPropertyChanged("TypeColumnVisible");
            }
        }

        public bool TagColumnVisible
        {
            get { return tagColumn; }
            set
            {
                tagColumn = value;
                OnPropertyChanged("TagColumnVisible");
            }
        }

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
