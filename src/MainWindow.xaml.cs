using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Markup;
using System.Xml.XPath;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private BackgroundWorker backWorker;
        private BackgroundWorker loadXParamsWorker;
        private BackgroundWorker readConfigWorker;
        private BackgroundWorker writeConfigWorker;
        private BackgroundWorker checkPasswordWorker;
        private BackgroundWorker findEldazaWorker;
        private BackgroundWorker resetIPFilterWorker;
        private BackgroundWorker currentWorker;
        private Channel channel;

        private DispatcherTimer timer = new DispatcherTimer();
        private byte writeConfigState = 0;
        private int xVersion = 0;
        
        private bool changedControllerType = false;
        private string writeConfigPath = AppDomain.CurrentDomain.BaseDirectory + "temp.acf";
        private WriteConfigWindow writeWindow = null;

        private List<GridViewColumn> columns = new List<GridViewColumn>();
 
        public MainWindow()
        {
            InitializeComponent();
            backWorker = (BackgroundWorker)this.FindResource("backgroundWorker");
            loadXParamsWorker = (BackgroundWorker)this.FindResource("loadXparamsWorker");
            readConfigWorker = (BackgroundWorker)this.FindResource("readConfigWorker");
            writeConfigWorker = (BackgroundWorker)this.FindResource("writeConfigWorker");
            checkPasswordWorker = (BackgroundWorker)this.FindResource("checkPasswordWorker");
            findEldazaWorker = (BackgroundWorker)this.FindResource("findAbaksWorker");
            resetIPFilterWorker = (BackgroundWorker)this.FindResource("resetIPFilterWorker");
            CGlobal.CurrState = (CCurrentState)this.FindResource("currentState");

            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);
            GridView g = tagsListView.View as GridView;
            foreach (GridViewColumn c in g.Columns)
            {
                columns.Add(c);
            }

            showTagsListColumns();
        }

        private bool loadXParams(int version)
        {
            CXparams.LoadLangPack((ushort)version);
            string path = AppDomain.CurrentDomain.BaseDirectory + "xparams\\" + "xparams_" + version.ToString() + ".xml";
            try
            {
                CXparams.XParams.LoadXparams(path);
                groupsTreeView.UpdateLayout();
                this.Title = string.Format("{0}, {1} №{2}", CGlobal.GetResourceValue("l_mainWindowCaption"), CGlobal.GetResourceValue("l_baseVersion") , CXparams.XParams.XVersion);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool loadXParams()
        {
            int version = 0;
            string path = AppDomain.CurrentDomain.BaseDirectory;
#if true
            Directory.CreateDirectory(path + "xparams");
            string filePath = path + "xparams/english_49.xml";            
            if (!File.Exists(filePath))
            {
                string file = Properties.Resources.english_49;
                File.WriteAllText(filePath, file, System.Text.Encoding.Default);
            }
            filePath = path + "xparams/xparams_49.xml";
            if (!File.Exists(filePath))
            {
                string file = Properties.Resources.xparams_49;
                File.WriteAllText(filePath, file, System.Text.Encoding.Default);
            }
#endif
            CGlobal.CurrState.ConfigPath = "";
            switch(CommandLineClass.Type)
            {
                case "ivk":
                    CGlobal.IsIVKEldaza = true;
                    break;
                case "plc":
                    CGlobal.IsIVKEldaza = false;
                    break;
                default:
                    SelectControler sc = new SelectControler();
                    sc.Owner = this;
                    sc.ShowDialog();
                    if (sc.IvkRadioButton.IsChecked == true) CGlobal.IsIVKEldaza = true;
                    else CGlobal.IsIVKEldaza = false;
                    break;
            }

            path = AppDomain.CurrentDomain.BaseDirectory + "xparams";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string[] files = Directory.GetFiles(path, "*.xml");
            foreach (string s in files)
            {
                try
                {
                    int v = CAuxil.GetDigitFromEndOfString(System.IO.Path.GetFileNameWithoutExtension(s));
                    if (v > version)
                    {
                        version = v;
                    }
                }
                catch
                {
                    
                }
            }
            return loadXParams(version);
        }

        private void updateParamsValues(List<CXParam> paramsList)
        {
            if (CGlobal.CurrState.IsGroupWrite) return;
            foreach (CXParam p in paramsList)
            {
                switch (p.Type)
                {
                    case "int":
                        {
                            ushort v = CGlobal.ModbusSpace.GetUInt16(p.Address - 1);
                            CXParam.COption o = p.Options.Find(x => x.Value == v.ToString());
                            if (o == null)
                            {
                                p.Value = v.ToString();
                            }
                            else
                            {
                                p.Value = o.Caption;
                            }
                        }
                        break;
                    case "float":
                        {
                            float v = CGlobal.ModbusSpace.GetSingle(p.Address - 1);
                            p.Value = v.ToString("F"+p.Point.ToString());
                        }
                        break;
                    case "ulong":
                        {
                            uint v = CGlobal.ModbusSpace.GetUInt32(p.Address-1);
                            p.Value = v.ToString();
                        }
                        break;
                    case "string":
                        {
                            string s = CGlobal.ModbusSpace.GetString(p.Address - 1, p.Point);
                            p.Value = s;
                        }
                        break;
                    case "bmask":
                        {
                            ushort v = CGlobal.ModbusSpace.GetUInt16(p.Address - 1);
                            ushort mask;
                            if (p.Editable)
                            {
                                mask = (ushort)(1 << p.Point);
                            }
                            else mask = p.Point;
                            if ((v & mask) == 0) v = 0; else v = 1;
                            CXParam.COption o = p.Options.Find(x => x.Value == v.ToString());
                            if (o == null) p.Value = v.ToString(); else p.Value = o.Caption;
                        }
                        break;
                    case "double":
                        {
                            double v = CGlobal.ModbusSpace.GetDouble(p.Address - 1);
                            p.Value = v.ToString("F" + p.Point.ToString());
                        }
                        break;
                }
                switch (p.Tag)
                {
                    case "SERNUM":
                        CGlobal.CurrState.Serial = p.Value;
                        break;
                    case "INFO_STRING":
                        CGlobal.CurrState.Caption = p.Value;
                        break;
                }
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            List<CXParam> p = new List<CXParam>();
            p.AddRange(CXparams.ParamsList);
            updateParamsValues(p);
            p = new List<CXParam>();
            p.AddRange(CXparams.PermanentParamsList);
            updateParamsValues(p);
        }

        private void checkNeedResources()
        {
            
        }

        private ScrollViewer getScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer)
                return d as ScrollViewer;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var sv = getScrollViewer(System.Windows.Media.VisualTreeHelper.GetChild(d, i));
                if (sv != null) return sv;
            }

            return null;
        }

        private void scrollTagsListView(CXParam param)
        {
            ScrollViewer sv = getScrollViewer(tagsListView);
            if (sv == null) return;
            ItemsPresenter ip = sv.Content as ItemsPresenter;
            FrameworkElement fe = tagsListView.ItemContainerGenerator.ContainerFromItem(param) as FrameworkElement;
            if (fe == null)
            {
                tagsListView.ScrollIntoView(param);
                return;
            }
            var point = fe.TranslatePoint(new Point(), ip);
            sv.ScrollToVerticalOffset(point.Y - fe.ActualHeight);
        }
        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
 	    
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ChannelsWindow cw = new ChannelsWindow();
            cw.Settings.Assign(CGlobal.Settings);
            cw.Owner = this;
            if (cw.ShowDialog() == true)
            {
                CGlobal.Settings.Assign(cw.Settings);
                CGlobal.Settings.Save(AppDomain.CurrentDomain.BaseDirectory + "settings.xml");
            }
        }

        private void startPoll()
        {
            foreach (CXParam p in CXparams.AllParams)
                p.ManualChanged = false;
            changedControllerType = false;
            timer.Start();
            CGlobal.CurrState.CurrentOperation = CCurrentState.Operation.Poll;
            startWorker(loadXParamsWorker);
        }

        private void StartMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            startPoll();
        }

        private void startWorker(BackgroundWorker worker)
        {
            currentWorker = worker;
            currentWorker.RunWorkerAsync();
        }

        private void stopConnection()
        {
            timer.Stop();
            currentWorker.CancelAsync();
        }

        private void StopMenuItem_Click(object sender, RoutedEventArgs e)
        {
            stopConnection();
            channel.Disconnect();
            CGlobal.CurrState.StatusString = "";
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool sendReceive(Channel channel, ModbusCommand cmd, Modbus mSpace)
        {
            byte[] recBuff = new byte[300];
            int recBuffSize = 0;
            long start;
            int errorsCounter = 0;
            while(!currentWorker.CancellationPending)
            {
                byte[] buff = cmd.GetSendBuffer();
                if (CGlobal.CurrState.GreenColor == Brushes.LimeGreen) CGlobal.CurrState.GreenColor = Brushes.Gray;
                else CGlobal.CurrState.GreenColor = Brushes.LimeGreen;
                if (!channel.Send(buff))
                {
                    channel.Disconnect();
                    CGlobal.CurrState.GreenColor = Brushes.Gray;
                    return false;
                }
                recBuffSize = 0;
                start = CAuxil.GetTickCount();
                while (!currentWorker.CancellationPending)
                {
                    buff = channel.Receive();
                    if (buff != null)
                    {
                        CGlobal.CurrState.RedColor = Brushes.Red;
                        if (recBuffSize + buff.Length <= recBuff.Length)
                        {
                            buff.CopyTo(recBuff, recBuffSize);
                            recBuffSize += buff.Length;
                            start = CAuxil.GetTickCount();
                        }
                    }
                    else
                    {
                        if (recBuffSize == 0)
                        {
                            if (CAuxil.GetTickCount() - start > CGlobal.Settings.Timeout)
                            {
                                if (errorsCounter < 2)
                                {
                                    errorsCounter++;
                                    break;
                                }
                                CGlobal.CurrState.IsConnected = false;
                                CGlobal.CurrState.RedColor = Brushes.Gray;
                                return false;
                            }
                        }
                        else
                        {
                            if (CAuxil.GetTickCount() - start < CGlobal.Settings.Interval)
                            {
                                continue;
                            }
                            
                            CGlobal.CurrState.RedColor = Brushes.Gray;
                            CGlobal.CurrState.GreenColor = Brushes.Gray;
                            byte[] reply = CAuxil.CreateNewBufferAndCopyData(recBuff, recBuffSize);
                            if (!cmd.ProcessIncomingData(reply, mSpace))
                            {
                                if (errorsCounter < 2)
                                {
                                    errorsCounter++;
                                    break;
                                }
                                else
                                {
                                    CGlobal.CurrState.IsConnected = false;
                                    return false;
                                }
                            }
                            CGlobal.CurrState.IsConnected = true;
                            return true;
                        }
                    }
                    Thread.Sleep(5);
                }
            }
            return false;
        }

        private void saveStringAsXParams(string xparams)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xparams);
            XPathNavigator xpNav = doc.CreateNavigator();
            XPathNavigator xpRoot = CXML.getRootNode(xpNav);
            xVersion = Convert.ToUInt16(CXML.getAttributeValue(xpRoot, "version", "0"));
            string path = AppDomain.CurrentDomain.BaseDirectory + "xparams\\" + "xparams_" + xVersion.ToString() + ".xml";
            doc.Save(path);
            doc = null;
        }

        private string loadFileFromController(Channel channel, int fileNumber, int pages)
        {
            string eldazaXparams = "";
            if (!CGlobal.Settings.IsSerial && !CGlobal.Settings.RtuOverIP && !CGlobal.Settings.DisableFTP)
            {
                switch (fileNumber)
                {
                    case 1:
                        eldazaXparams = "xparams.xml";
                        break;
                    case 101:
                        eldazaXparams = "lang/101.xml";
                        break;
                    default:
                        return "";
                }
                eldazaXparams = CAuxil.FtpReadFile("ftp://" + CGlobal.Settings.IP.ToString() + ":5001/A:/assembly/" + eldazaXparams);
                if (eldazaXparams != "") return eldazaXparams;
            }
            ModbusReadCommand cmd = new ModbusReadCommand();
            Modbus mSpace = new Modbus();
            if (pages == 0)
            {
                cmd.Cmd = 0x14;
                cmd.Address = (ushort)fileNumber;
                cmd.Count = 0;
                cmd.StrictCheck = false;
                if (!sendReceive(channel, cmd, mSpace))
                {
                    return "";
                }
                pages = mSpace.GetUInt16((ushort)fileNumber);
            }
            int p = 1;
            eldazaXparams = "";
            while (!loadXParamsWorker.CancellationPending)
            {
                double n = CAuxil.Scale(0.0, 100.0, 0.0, Convert.ToDouble(pages), Convert.ToDouble(p));
                loadXParamsWorker.ReportProgress(Convert.ToInt32(n));
                if (p > pages)
                {
                    break;
                }
                cmd.Cmd = 0x14;
                cmd.Address = (ushort)fileNumber;
                cmd.Count = (ushort)p;
                cmd.StrictCheck = false;
                mSpace.Clear();
                if (!sendReceive(channel, cmd, mSpace))
                    return "";
                byte[] b = mSpace.GetBufferFromModbus((ushort)fileNumber, 200);
                Modbus.TurnBuffer(b, 0, b.Length);
                mSpace.SetBufferToModbus(b, 0, b.Length, (ushort)fileNumber);
                string pageText = mSpace.GetString((ushort)fileNumber, 100);
                eldazaXparams += pageText;
                p++;
            }
            return eldazaXparams;
        }

        private void loadLangPackFromController(Channel channel, string path)
        {
            CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_loadingLang");
            string s = loadFileFromController(channel, 101, 0);
            if (s == "") return;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(s);
            doc.Save(path);
            doc = null;
        }

        private bool loadXparamsFromController(Channel channel, int pagesCount)
        {
            CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_loadingBase");
            string s = loadFileFromController(channel, 1, pagesCount);
            if (s == "") return false;
            else
            {
                saveStringAsXParams(s);
                return true;
            }
        }

        private bool checkXParams(Channel channel)
        {
            ModbusReadCommand cmd = new ModbusReadCommand();
            Modbus mSpace = new Modbus();

            cmd.Cmd = 0x14;
            cmd.Address = 5;
            cmd.Count = 0;
            cmd.StrictCheck = false;
            CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_determingController");
            if (!sendReceive(channel, cmd, mSpace))
            {
                CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_determingFailed");
                return false;
            }
            bool isIvk;
            if (mSpace.GetUInt16(5) == 0) isIvk = true; else isIvk = false;
            if (isIvk != CGlobal.IsIVKEldaza)
            {
                string message;
                if (isIvk) message = CGlobal.GetResourceValue("l_usePLC") + "\n\r"; else message = CGlobal.GetResourceValue("l_useELDAZA") + "\n\r";
                message += CGlobal.GetResourceValue("l_continueWork");
                if (MessageBox.Show(message, CGlobal.GetResourceValue("l_connecting"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    CGlobal.CurrState.StatusString = "";
                    return false;
                }
                changedControllerType = true;
            }
            CGlobal.IsIVKEldaza = isIvk;

            cmd.Cmd = 0x14;
            cmd.Address = 1;
            cmd.Count = 0;
            cmd.StrictCheck = false;
            CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_checkParamsBase");
            if (!sendReceive(channel, cmd, mSpace))
            {
                CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_faileReadParamsBaseNum");
                return false;
            }
            ushort xVersion = mSpace.GetUInt16(2);
            if (xVersion == 0)
            {
                CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_faileReadParamsBaseNum");
                return false;
            }
            else if (xVersion != CXparams.XParams.XVersion)
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "xparams\\";
                path += "english_" + xVersion.ToString() + ".xml";
                if (!File.Exists(path))
                {
                    loadLangPackFromController(channel, path);
                }
                path = AppDomain.CurrentDomain.BaseDirectory + "xparams\\" + "xparams_" + xVersion.ToString() + ".xml";
                if (File.Exists(path))
                {
                    this.xVersion = xVersion;
                    return true;
                }
                else
                {
                    ushort pagesCount;
                    pagesCount = mSpace.GetUInt16(1);
                    return loadXparamsFromController(channel, pagesCount);
                }
            }
            else 
            {
                this.xVersion = CXparams.XParams.XVersion;
                return true;
            }
        }

        private void doWorkHandler(object sender, DoWorkEventArgs e)
        {
            int commandIndex = 0;
            CGlobal.CurrState.StatusString = "";
            List<ModbusCommand> writeCommands = null;
            while (!backWorker.CancellationPending)
            {
                channel.Connect();
                if (!channel.Connected)
                {
                    Thread.Sleep(10);
                    continue;
                }
                if (writeCommands == null) writeCommands = CGlobal.PollQueue.WriteList;
                if (writeCommands != null)
                {
                    ModbusCommand cmd = writeCommands[0];
                    writeCommands.RemoveAt(0);
                    if (writeCommands.Count == 0)
                        writeCommands = null;
                    sendReceive(channel, cmd, CGlobal.ModbusSpace);
                    Thread.Sleep(1);
                    continue;
                }
                List<ModbusCommand> readCommands = CGlobal.PollQueue.ReadList;
                if (readCommands.Count == 0)
                {
                    Thread.Sleep(5);
                    continue;
                }
                if (commandIndex >= readCommands.Count)
                {
                    commandIndex = 0;
                }
                ModbusCommand readCommand = readCommands[commandIndex];
                sendReceive(channel, readCommand, CGlobal.ModbusSpace);
                Thread.Sleep(1);
                commandIndex++;
            }
            channel.Disconnect();
            CGlobal.CurrState.IsRunning = false;
        }

        private void workerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            tagsListView.BeginInit();
            CXparams.UpdateParamsList();
            tagsListView.EndInit();
        }

        private void loadXParamsWorkerHandler(object sender, DoWorkEventArgs e)
        {
            if (CGlobal.Settings.IsSerial)
                channel = SerialChannel.CreateChannel(CGlobal.Settings.ComPort, CGlobal.Settings.BaudRate, StopBits.One, Parity.None, CGlobal.Settings.Timeout);
            else
                channel = EthernetChannel.CreateChannel(CGlobal.Settings.IP, CGlobal.Settings.Port);
            CGlobal.CurrState.IsRunning = true;

            while (!loadXParamsWorker.CancellationPending)
            {
                channel.Connect();
                if (!channel.Connected)
                {
                    CGlobal.CurrState.IsRunning = false;
                    return;
                }
                if (!checkXParams(channel))
                {
                    channel.Disconnect();
                    CGlobal.CurrState.IsRunning = false;
                }
                return;
            }
        }

        private void startCurrentOperation()
        {
            CGlobal.CurrState.StatusString = "";
            if (CXparams.XParams.XVersion != xVersion || changedControllerType)
            {
                loadXParams(xVersion);
                OpenConfig(CGlobal.CurrState.ConfigPath, true);
                changedControllerType = false;
            }
            foreach (CXParam p in CXparams.AllParams)
            {
                p.ReadOnly = p.ReadOnly;
            }
            switch(CGlobal.CurrState.CurrentOperation)
            {
                case CCurrentState.Operation.Poll:
                    startWorker(backWorker);
                    break;
                case CCurrentState.Operation.ReadConfig:
                    startWorker(readConfigWorker);
                    break;
                case CCurrentState.Operation.WriteConfig:
                    CXparams.LoadConfig(writeConfigPath);
                    startWorker(writeConfigWorker);                    
                    break;
                case CCurrentState.Operation.ResetIPFilter:
                    startWorker(resetIPFilterWorker);
                    break;
            }
        }

        private void loadXParamsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!CGlobal.CurrState.IsRunning) return;
            if (CGlobal.CurrState.CurrentOperation == CCurrentState.Operation.ChangePassword)
                startChangePasswordOperation();
            else
                startReadWriteOperation();
        }

        private void loadXParamsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CGlobal.CurrState.StatusString = string.Format("{0}: {1}%", CGlobal.GetResourceValue("l_loadingBase"), e.ProgressPercentage.ToString());
        }

        private void saveConfig(string path)
        {
            if (path == "") return;
            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "windows-1251", "");
            XmlElement root = doc.DocumentElement;
            doc.InsertBefore(xmldecl, root);

            XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "root", "");
            XmlAttribute atr;
            atr = doc.CreateAttribute("hardware");
            if (CGlobal.IsIVKEldaza) atr.Value = "ivk";
            else atr.Value = "plc";
            rootNode.Attributes.Append(atr);
            doc.AppendChild(rootNode);

            XmlNode xparamsElem = doc.CreateElement("element", "xparams", "");
            rootNode.AppendChild(xparamsElem);

            string xpPath = AppDomain.CurrentDomain.BaseDirectory + "xparams\\" + "xparams_" + CXparams.XParams.XVersion.ToString() + ".xml";
            XmlDocument xparamsDoc = new XmlDocument();
            xparamsDoc.Load(xpPath);
            XmlNode xparamsRoot = xparamsDoc.SelectSingleNode("root");
            xparamsElem.AppendChild(doc.ImportNode(xparamsRoot, true));

            XmlNode userElem = doc.CreateElement("element", "user", "");
            rootNode.AppendChild(userElem);
            foreach(CSubGroup g in CXparams.UserGroup.SubGroups)
            {
                XmlNode groupElem = doc.CreateElement("element", "msubgroup", "");
                userElem.AppendChild(groupElem);
                atr = doc.CreateAttribute("caption");
                atr.Value = g.Caption;
                groupElem.Attributes.Append(atr);
                atr = doc.CreateAttribute("regsubbase");
                atr.Value = "0";
                groupElem.Attributes.Append(atr);
                atr = doc.CreateAttribute("editable");
                atr.Value = g.Editable.ToString();
                groupElem.Attributes.Append(atr);

                foreach(CXParam p in g.ParamsList)
                {
                    XmlNode paramElem = doc.CreateElement("element", "param", "");
                    groupElem.AppendChild(paramElem);

                    atr = doc.CreateAttribute("tag");
                    atr.Value = p.Tag;
                    paramElem.Attributes.Append(atr);

                    atr = doc.CreateAttribute("editable");
                    atr.Value = p.Editable.ToString();
                    paramElem.Attributes.Append(atr);

                    XmlNode paramValueNode;
                    paramValueNode = doc.CreateElement("element", "pName", "");
                    paramValueNode.InnerText = p.Name;
                    paramElem.AppendChild(paramValueNode);
                    paramValueNode = doc.CreateElement("element", "address", "");
                    paramValueNode.InnerText = p.Address.ToString();
                    paramElem.AppendChild(paramValueNode);
                    paramValueNode = doc.CreateElement("element", "type", "");
                    paramValueNode.InnerText = p.Type;
                    paramElem.AppendChild(paramValueNode);
                    paramValueNode = doc.CreateElement("element", "point", "");
                    paramValueNode.InnerText = p.Point.ToString();
                    paramElem.AppendChild(paramValueNode);
                }
            }

            XmlDocument configDoc = CXparams.GenerateConfigXML();
            XmlNode configElem = doc.CreateElement("element", "config", "");
            rootNode.AppendChild(configElem);

            XmlNode configRoot = configDoc.SelectSingleNode("root");
            configElem.AppendChild(doc.ImportNode(configRoot, true));

            doc.Save(path);
            CGlobal.CurrState.ConfigPath = path;
        }

        private void SaveConfigHandler(object sender, RoutedEventArgs e)
        {
            string path = "";
            if (CGlobal.CurrState.ConfigPath == "")
                path = CAuxil.SelectFileToSaveOrOpen(true, true);
            else path = CGlobal.CurrState.ConfigPath;
            saveConfig(path);
        }

        private void SaveConfigAsHandler(object sender, RoutedEventArgs e)
        {
            string path = CAuxil.SelectFileToSaveOrOpen(true, true);
            saveConfig(path);
        }

        private void OpenConfig(string config, bool userParamsOnly)
        {
            if (config == "") return;
            XPathDocument doc = new XPathDocument(config);
            XPathNavigator xpNav = doc.CreateNavigator();

            string hardware = CXML.getAttributeValue(xpNav.SelectSingleNode("root"), "hardware", "ivk");
            if (hardware == "ivk") CGlobal.IsIVKEldaza = true;
            else CGlobal.IsIVKEldaza = false;

            XPathNavigator xpResNav;

            if (!userParamsOnly)
            {
                xpResNav = xpNav.SelectSingleNode("//xparams");
                ushort version = Convert.ToUInt16(CXML.getAttributeValue(xpResNav.SelectSingleNode("root"), "version", "0"));
                string path = AppDomain.CurrentDomain.BaseDirectory + "xparams\\" + "xparams_" + version.ToString() + ".xml";
                CXparams.LoadLangPack(version);
                CXparams.XParams.LoadXparams(xpResNav);
                groupsTreeView.UpdateLayout();
                this.Title = string.Format("{0}, {1} №{2}", CGlobal.GetResourceValue("l_mainWindowCaption"), CGlobal.GetResourceValue("l_baseVersion"), CXparams.XParams.XVersion);
                if (!File.Exists(path))
                {
                    XmlDocument configDoc = new XmlDocument();
                    configDoc.Load(config);
                    XmlNode node1 = configDoc.SelectSingleNode("//xparams//root");
                    XmlDocument newdoc = new XmlDocument();

                    XmlDeclaration xmldecl;
                    xmldecl = newdoc.CreateXmlDeclaration("1.0", "windows-1251", "");
                    XmlElement root = newdoc.DocumentElement;
                    newdoc.InsertBefore(xmldecl, root);

                    newdoc.AppendChild(newdoc.ImportNode(node1, true));
                    
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "xparams");
                    newdoc.Save(path);
                }
            }

            xpResNav = xpNav.SelectSingleNode("//user");
            CXparams.XParams.LoadUserParams(xpResNav);
            xpResNav = xpNav.SelectSingleNode("//config//root");
            CXparams.LoadConfig(xpResNav);
        }

        private void OpenConfigHandler(object sender, RoutedEventArgs e)
        {
            string config = CAuxil.SelectFileToSaveOrOpen(false, true);
            if (config == "") return;
            OpenConfig(config, false);
            CGlobal.CurrState.ConfigPath = config;
        }

        private void ReadConfigFromController_Handler(object sender, RoutedEventArgs e)
        {
            CGlobal.CurrState.CurrentOperation = CCurrentState.Operation.ReadConfig;
            startWorker(loadXParamsWorker);
        }

        private void readConfigWorker_Handler(object sender, DoWorkEventArgs e)
        {
            int commandIndex = 0;
            CGlobal.CurrState.StatusString = "";
            CGlobal.PollQueue.GenerateReadCmdList(CXparams.AllParams);
            List<ModbusCommand> readCommands = CGlobal.PollQueue.ReadList;
            while (!readConfigWorker.CancellationPending)
            {
                channel.Connect();
                if (!channel.Connected)
                {
                    Thread.Sleep(10);
                    continue;
                }
                double n = CAuxil.Scale(0.0, 100.0, 0.0, Convert.ToDouble(readCommands.Count), Convert.ToDouble(commandIndex));
                readConfigWorker.ReportProgress(Convert.ToInt32(n));

                ModbusCommand cmd = readCommands[commandIndex];
                sendReceive(channel, cmd, CGlobal.ModbusSpace);
                Thread.Sleep(1);
                commandIndex++;
                if(commandIndex >= readCommands.Count)
                {
                    break;
                }
            }
            channel.Disconnect();
            CGlobal.CurrState.IsRunning = false;
        }

        private void readConfigCompleted_Handler(object sender, RunWorkerCompletedEventArgs e)
        {
            updateParamsValues(CXparams.AllParams);
            CGlobal.CurrState.StatusString = "";
        }

        private void readConfigProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CGlobal.CurrState.StatusString = string.Format("{0}: {1}%", CGlobal.GetResourceValue("l_readingControllerConfig"), e.ProgressPercentage.ToString());
        }

        private void ListViewDoubleClick_Handler(object sender, MouseButtonEventArgs e)
        {

        }

        private void WriteConfigToController_Handler(object sender, RoutedEventArgs e)
        {
            writeConfigToController();
        }

        private void writeConfigToController()
        {
            CXparams.SaveConfig(writeConfigPath);
            CGlobal.CurrState.CurrentOperation = CCurrentState.Operation.WriteConfig;
            startWorker(loadXParamsWorker);
        }

        private void writeConfigWorker_Handler(object sender, DoWorkEventArgs e)
        {
            int commandIndex = 0;
            bool success = false;
            CGlobal.CurrState.IsWritingConfig = true;
            try
            {
                CGlobal.CurrState.StatusString = "";
                List<CXParam> paramsList = new List<CXParam>();
                List<CXParam> allParams = CXparams.AllParams;
                foreach (CXParam p in allParams)
                {
                    if (p.ReadOnly || p.NoConfig || p.Value == null) continue;
                    p.WriteValue = p.Value;
                    paramsList.Add(p);
                }
                CGlobal.PollQueue.GenerateWriteCmdList(paramsList);
                List<ModbusCommand> writeCommands = CGlobal.PollQueue.WriteList;
                if (writeCommands == null) return;
                commandIndex = 0;
                writeConfigState = 1;
                while (!writeConfigWorker.CancellationPending)
                {
                    channel.Connect();
                    if (!channel.Connected)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    double n = CAuxil.Scale(0.0, 100.0, 0.0, Convert.ToDouble(writeCommands.Count), Convert.ToDouble(commandIndex));
                    writeConfigWorker.ReportProgress(Convert.ToInt32(n));

                    ModbusCommand cmd = writeCommands[commandIndex];
                    success = sendReceive(channel, cmd, CGlobal.ModbusSpace);
                    if (!success)
                    {
                        break;
                    }
                    Thread.Sleep(1);
                    commandIndex++;
                    if (commandIndex >= writeCommands.Count)
                    {
                        break;
                    }
                }
            }
            finally
            {
                if (success) CGlobal.CurrState.StatusString = ""; else CGlobal.CurrState.StatusString = "Ошибка записи конфигурации в контроллер!";
                CGlobal.CurrState.IsWritingConfig = false;
                channel.Disconnect();
                CGlobal.CurrState.IsRunning = false;
            }
        }

        private void writeConfigCompleted_Handler(object sender, RunWorkerCompletedEventArgs e)
        {
            if (CommandLineClass.WriteConfig)
            {
                if (CGlobal.CurrState.StatusString == "")
                    writeWindow.Close();
            }
        }

        private void writeConfigProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (writeConfigState)
            {
                case 0:
                    CGlobal.CurrState.StatusString = string.Format("{0}: {1}%", CGlobal.GetResourceValue("l_prepareControllerConfig"), e.ProgressPercentage.ToString());
                    break;
                default:
                    CGlobal.CurrState.StatusString = string.Format("{0}: {1}%", CGlobal.GetResourceValue("l_writigControllerConfig"), e.ProgressPercentage.ToString());
                    break;
            }
        }

        private void NewConfigClick_Handler(object sender, RoutedEventArgs e)
        {
            loadXParams();
        }

        private void TagsGroupWrite_Handler(object sender, RoutedEventArgs e)
        {
            CXparams.SelectedParams.Clear();
            foreach (object o in tagsListView.SelectedItems)
            {
                CXParam p = (CXParam)o;
                if (p.ReadOnly)
                    continue;
                CXparams.SelectedParams.Add(p);
            }
            if (CXparams.SelectedParams.Count == 0) return;

            CGlobal.CurrState.IsGroupWrite = true;
            try
            {
                GroupWriteWindow w = new GroupWriteWindow();
                w.Owner = this;
                w.ShowDialog();
            }
            finally
            {
                CGlobal.CurrState.IsGroupWrite = false;
            }
        }

        private bool checkPassword(CPassword.OperatorRole role, uint hash)
        {
            List<CXParam> pl = CXparams.AllParams;
            string tagname = "OPER_HASH_DIAG";
            switch (role)
            {
                case CPassword.OperatorRole.oper:
                    {
                        tagname = "OPER_HASH_DIAG";
                    }
                    break;
                case CPassword.OperatorRole.nal:
                    {
                        tagname = "NALAD_HASH_DIAG";
                    }
                    break;
                case CPassword.OperatorRole.pov:
                    {
                        tagname = "METROLOG_HASH_DIAG";
                    }
                    break;
            }
            CXParam oh = pl.Find(x => x.Tag == tagname);

            ModbusReadCommand cmd = new ModbusReadCommand();
            cmd.Address = (ushort)(oh.Address - 1);
            cmd.Cmd = 3;
            cmd.Count = oh.Size;
            if (!sendReceive(channel, cmd, CGlobal.ModbusSpace))
            {
                throw new Exception(CGlobal.GetResourceValue("l_failedComparePassword"));
            }

            List<CXParam> cpl = new List<CXParam>();
            cpl.Add(oh);
            updateParamsValues(cpl);
            uint storedHash = Convert.ToUInt32(oh.Value);
            uint passwordHash = CPassword.CalculatePasswordHash(hash);

            if (storedHash != passwordHash)
            {
                return false;
            }
            CXParam pc;
            pc = pl.Find(x => x.Tag == "NEW_LEVEL_DIAG");
            if (pc == null)
            {
                return false;
            }
            cpl.Clear();

            uint level = 0;
            switch (role)
            {
                case CPassword.OperatorRole.oper:
                    pc.WriteValue = "1";
                    level = 1;
                    break;
                case CPassword.OperatorRole.pov:
                    pc.WriteValue = "2";
                    level = 2;
                    break;
                case CPassword.OperatorRole.nal:
                    pc.WriteValue = "3";
                    level = 3;
                    break;
            }
            cpl.Add(pc);

            List<ModbusCommand> writeCommands;
            pc = pl.Find(x => x.Tag == "NEW_HASH_DIAG");
            if (pc == null)
            {
                writeCommands = CGlobal.PollQueue.WriteList;
                return false;
            }
            pc.WriteValue = Convert.ToString(passwordHash);
            cpl.Add(pc);

            pc = pl.Find(x => x.Tag == "NEW_CHECK_DIAG");
            if (pc == null)
            {
                writeCommands = CGlobal.PollQueue.WriteList;
                return false;
            }

            uint checkCode = CPassword.CalculateCheckCode(passwordHash & (level << 3));

            pc.WriteValue = Convert.ToString(checkCode);
            cpl.Add(pc);

            writeCommands = CGlobal.PollQueue.WriteList;
            foreach (CXParam p in cpl)
            {
                p.ManualChanged = true;
            }
            CGlobal.PollQueue.GenerateWriteCmdList(cpl);

            writeCommands = CGlobal.PollQueue.WriteList;
            ModbusCommand c = writeCommands[0];
            if (!sendReceive(channel, c, CGlobal.ModbusSpace))
            {
                throw new Exception(CGlobal.GetResourceValue("l_failedComparePassword"));
            }
            return true;
        }

        private void checkPasswordWorker_Handler(object sender, DoWorkEventArgs e)
        {
            bool success = false;
            try
            {
                switch (CGlobal.CurrState.CurrentOperation)
                {
                    case CCurrentState.Operation.WriteConfig:
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                CPassword.OperatorRole role = CPassword.OperatorRole.oper;
                                uint hash = 0;
                                switch (i)
                                {
                                    case 0:
                                        role = CPassword.OperatorRole.oper;
                                        hash = CGlobal.Password.OperHash;
                                        break;
                                    case 1:
                                        role = CPassword.OperatorRole.nal;
                                        hash = CGlobal.Password.NalHash;
                                        break;
                                    case 2:
                                        role = CPassword.OperatorRole.pov;
                                        hash = CGlobal.Password.PovHash;
                                        break;
                                }
                                success = checkPassword(role, hash);
                                if (!success)
                                {
                                    MessageBox.Show(CGlobal.GetResourceValue("l_enteredInvalidPassword"), CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                                    CGlobal.CurrState.IsRunning = false;
                                    return;
                                }
                            }
                        }
                        break;
                    case CCurrentState.Operation.ChangePassword:
                        {
                            success = checkPassword(CGlobal.Password.CurrentRole, CGlobal.Password.CurrentHash);
                            if (!success)
                            {
                                MessageBox.Show(CGlobal.GetResourceValue("l_enteredInvalidPassword"), CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                                CGlobal.CurrState.IsRunning = false;
                                return;
                            }
                            List<CXParam> pl = CXparams.AllParams;
                            List<CXParam> cpl = new List<CXParam>();
                            uint level = 0;
                            switch (CGlobal.Password.CurrentRole)
                            {
                                case CPassword.OperatorRole.oper:
                                    level = 1;
                                    break;
                                case CPassword.OperatorRole.pov:
                                    level = 2;
                                    break;
                                case CPassword.OperatorRole.nal:
                                    level = 3;
                                    break;
                            }
                            uint passwordHash = CPassword.CalculatePasswordHash(CGlobal.Password.CurrentHash);
                            uint checkCode = CPassword.CalculateCheckCode(passwordHash & (level << 3));

                            CXParam pHash = pl.Find(x => x.Tag == "NEW_HASH_DIAG");
                            CXParam pLevel = pl.Find(x => x.Tag == "NEW_LEVEL_DIAG");
                            CXParam pCheck = pl.Find(x => x.Tag == "NEW_CHECK_DIAG");
                            if (pHash == null || pLevel == null || pCheck == null)
                            {
                                CGlobal.CurrState.IsRunning = false;
                                return;
                            }
                            cpl.Add(pHash);
                            cpl.Add(pLevel);
                            cpl.Add(pCheck);


                            uint newPasswordHash = CPassword.CalculatePasswordHash(CGlobal.Password.NewHash);

                            pHash.WriteValue = newPasswordHash.ToString();
                            pLevel.WriteValue = level.ToString();
                            pCheck.WriteValue = checkCode.ToString();
                            List<ModbusCommand> writeCommands;

                            writeCommands = CGlobal.PollQueue.WriteList;
                            foreach (CXParam p in cpl)
                            {
                                p.ManualChanged = true;
                            }
                            CGlobal.PollQueue.GenerateWriteCmdList(cpl);

                            writeCommands = CGlobal.PollQueue.WriteList;
                            ModbusCommand cmd = writeCommands[0];
                            if (!sendReceive(channel, cmd, CGlobal.ModbusSpace))
                                MessageBox.Show(CGlobal.GetResourceValue("l_failedChangePassword"), CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            else
                                MessageBox.Show(CGlobal.GetResourceValue("l_successChangePassword"), CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            CGlobal.CurrState.IsRunning = false;
                        }
                        break;
                    default:
                        {
                            if ((CGlobal.Password.CurrentRole & CPassword.OperatorRole.oper) != 0)
                            {
                                if (!checkPassword(CPassword.OperatorRole.oper, CGlobal.Password.OperHash))
                                {
                                    CGlobal.Password.CurrentRole &= ~CPassword.OperatorRole.oper;
                                }
                            }
                            if ((CGlobal.Password.CurrentRole & CPassword.OperatorRole.nal) != 0)
                            {
                                if (!checkPassword(CPassword.OperatorRole.nal, CGlobal.Password.NalHash))
                                {
                                    CGlobal.Password.CurrentRole &= ~CPassword.OperatorRole.nal;
                                }
                            }
                            if ((CGlobal.Password.CurrentRole & CPassword.OperatorRole.pov) != 0)
                            {
                                if (!checkPassword(CPassword.OperatorRole.pov, CGlobal.Password.PovHash))
                                {
                                    CGlobal.Password.CurrentRole &= ~CPassword.OperatorRole.pov;
                                }
                            }
                            if (CGlobal.Password.CurrentRole == CPassword.OperatorRole.none)
                            {
                                CGlobal.Session.ResetSession();
                                return;
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                CGlobal.CurrState.IsRunning = false;
                    MessageBox.Show(ex.Message, CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void checkPasswordCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (CGlobal.CurrState.IsRunning)
            {
                if (CGlobal.CurrState.CurrentOperation == CCurrentState.Operation.Poll)
                {
                    tagsListView.BeginInit();
                    CXparams.UpdateParamsList();
                    tagsListView.EndInit();
                }
                startCurrentOperation();
            }
            else
            {
                CGlobal.CurrState.StatusString = "";
                channel.Disconnect();
                stopConnection();
            }
        }

        private void KeyChange_Handler(object sender, RoutedEventArgs e)
        {
            CGlobal.CurrState.CurrentOperation = CCurrentState.Operation.ChangePassword;
            startWorker(loadXParamsWorker);
        }

        private void startChangePasswordOperation()
        {
            string user = "";
            string oldPassword = "";
            string newPassword = "";
            string newPassword1 = "";
            PasswordWindow pw = new PasswordWindow();
            pw.Owner = this;
            if (pw.ShowDialog() != true)
            {
                CGlobal.CurrState.StatusString = "";
                stopConnection();
                channel.Disconnect();
                CGlobal.CurrState.IsRunning = false;
                return;
            }
            user = pw.userBox.Text;
            oldPassword = pw.passwordBox.Password.ToLower();
            newPassword = pw.NewPasswordBox.Password.ToLower();
            newPassword1 = pw.RepeatNewPasswordBox.Password.ToLower();
            uint currentHash;
            uint newHash;
            if (oldPassword == "" || newPassword == "" || newPassword1 == "" || !UInt32.TryParse(oldPassword, out currentHash) || !UInt32.TryParse(newPassword, out newHash))
            {
                CGlobal.CurrState.StatusString = "";
                stopConnection();
                channel.Disconnect();
                CGlobal.CurrState.IsRunning = false;
                MessageBox.Show(CGlobal.GetResourceValue("l_invalidPassword"), CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            CGlobal.Password.CurrentHash = currentHash;
            if (newPassword != newPassword1)
            {
                CGlobal.CurrState.IsRunning = false;
                channel.Disconnect();
                stopConnection();
                MessageBox.Show(CGlobal.GetResourceValue("l_checkPassword"), CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            CGlobal.Password.NewHash = newHash;
            CGlobal.Session.ResetSession();
            if (user == CPassword.OPERATOR) CGlobal.Password.CurrentRole = CPassword.OperatorRole.oper; else
            if (user == CPassword.POVERITEL) CGlobal.Password.CurrentRole = CPassword.OperatorRole.pov; else
            if (user == CPassword.NALADCHIK) CGlobal.Password.CurrentRole = CPassword.OperatorRole.nal;
            else
            {
                CGlobal.Password.CurrentRole = CPassword.OperatorRole.none;
                CGlobal.CurrState.StatusString = "";
                stopConnection();
                channel.Disconnect();
                CGlobal.CurrState.IsRunning = false;
                MessageBox.Show(CGlobal.GetResourceValue("l_noLevelSelected"), CGlobal.GetResourceValue("l_mainWindowCaption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            startWorker(checkPasswordWorker);
        }

        private void startReadWriteOperation()
        {
            string operPassword = "";
            string nalPassword = "";
            string povPassword = "";
            bool stopReadWrite = false;
            try
            {
                if(CommandLineClass.User1 != "" || CommandLineClass.User2 != "" || CommandLineClass.User3 != "")
                {
                    switch (CommandLineClass.User1)
                    {
                        case "oper":
                            operPassword = CommandLineClass.Password1;
                            break;
                        case "nal":
                            nalPassword = CommandLineClass.Password1;
                            break;
                        case "pov":
                            povPassword = CommandLineClass.Password1;
                            break;
                    }
                    switch (CommandLineClass.User2)
                    {
                        case "oper":
                            operPassword = CommandLineClass.Password2;
                            break;
                        case "nal":
                            nalPassword = CommandLineClass.Password2;
                            break;
                        case "pov":
                            povPassword = CommandLineClass.Password2;
                            break;
                    }
                    switch (CommandLineClass.User3)
                    {
                        case "oper":
                            operPassword = CommandLineClass.Password3;
                            break;
                        case "nal":
                            nalPassword = CommandLineClass.Password3;
                            break;
                        case "pov":
                            povPassword = CommandLineClass.Password3;
                            break;
                    }
                }
                else
                {
                    WriteConfigPasswordWindow pw = new WriteConfigPasswordWindow();
                    pw.Owner = this;
                    if(CGlobal.CurrState.CurrentOperation == CCurrentState.Operation.WriteConfig)
                    {
                        pw.OperatorCheckBox.IsChecked = true;
                        pw.OperatorCheckBox.IsEnabled = false;
                        pw.EngineerCheckBox.IsChecked = true;
                        pw.EngineerCheckBox.IsEnabled = false;
                        pw.MetrologistCheckBox.IsChecked = true;
                        pw.MetrologistCheckBox.IsEnabled = false;
                        if (pw.ShowDialog() != true)
                        {
                            stopReadWrite = true;
                            return;
                        }
                        operPassword = pw.operBox.Password.ToLower();
                        nalPassword = pw.nalBox.Password.ToLower();
                        povPassword = pw.povBox.Password.ToLower();
                    }
                    else
                    {
                        pw.OperatorCheckBox.IsChecked = false;
                        pw.OperatorCheckBox.IsEnabled = true;
                        pw.EngineerCheckBox.IsChecked = false;
                        pw.EngineerCheckBox.IsEnabled = true;
                        pw.MetrologistCheckBox.IsChecked = false;
                        pw.MetrologistCheckBox.IsEnabled = true;
                        if (CGlobal.Session.IsSameSession(CGlobal.Settings))
                        {
                            operPassword = CGlobal.Session.Password1;
                            nalPassword = CGlobal.Session.Password2;
                            povPassword = CGlobal.Session.Password3;
                        }
                        else
                        {
                            if (pw.ShowDialog() != true)
                            {
                                stopReadWrite = true;
                                return;
                            }
                            operPassword = pw.operBox.Password.ToLower();
                            nalPassword = pw.nalBox.Password.ToLower();
                            povPassword = pw.povBox.Password.ToLower();
                        }
                    }
                }

                CGlobal.Password.CurrentRole = CPassword.OperatorRole.none;
                if (operPassword != "")
                {
                    try
                    {
                        CGlobal.Password.OperHash = Convert.ToUInt32(operPassword);
                        CGlobal.Password.CurrentRole |= CPassword.OperatorRole.oper;
                    }
                    catch
                    {
                        CGlobal.Password.OperHash = 0;
                    }
                }
                if (nalPassword != "")
                {
                    try
                    {
                        CGlobal.Password.NalHash = Convert.ToUInt32(nalPassword);
                        CGlobal.Password.CurrentRole |= CPassword.OperatorRole.nal;
                    }
                    catch
                    {
                        CGlobal.Password.NalHash = 0;
                    }
                }
                if (povPassword != "")
                {
                    try
                    {
                        CGlobal.Password.PovHash = Convert.ToUInt32(povPassword);
                        CGlobal.Password.CurrentRole |= CPassword.OperatorRole.pov;
                    }
                    catch
                    {
                        CGlobal.Password.PovHash = 0;
                    }
                }
                if (CGlobal.CurrState.CurrentOperation == CCurrentState.Operation.Poll && CGlobal.Password.CurrentRole == CPassword.OperatorRole.none)
                {
                    tagsListView.BeginInit();
                    CXparams.UpdateParamsList();
                    tagsListView.EndInit();
                    startCurrentOperation();
                    return;
                }
                CGlobal.Session.RememberSession(CGlobal.Settings, operPassword, nalPassword, povPassword, CGlobal.Password.CurrentRole);
                startWorker(checkPasswordWorker);
            }
            finally
            {
                if (stopReadWrite)
                {
                    CGlobal.CurrState.StatusString = "";
                    stopConnection();
                    channel.Disconnect();
                    CGlobal.CurrState.IsRunning = false;
                }
            }
        }
        
        private void MainFormLoaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = CommandLineClass.Top;
            bool configOpen = false;
            if (CommandLineClass.Configuration != "")
            {
                OpenConfig(CommandLineClass.Configuration, false);
                CGlobal.CurrState.ConfigPath = CommandLineClass.Configuration;
                configOpen = true;
            }
            if (!configOpen)
                loadXParams();
            if(CommandLineClass.WriteConfig)
            {
                this.Resources["currentState"] = null;
                this.Hide();
                writeWindow = new WriteConfigWindow();
                writeConfigToController();
                writeWindow.ShowDialog();
                this.Close();
            }
            else
            if (CommandLineClass.Run)
            {
                startPoll();
            }
            else
            {
                findEldazaWorker.RunWorkerAsync();
                this.Hide();
                this.Show();
            }
        }

        private void AddSubgroupClick(object sender, RoutedEventArgs e)
        {
            if (groupsTreeView.SelectedItem == null)
                return;
            AddSubGroupWindow sgw = new AddSubGroupWindow();
            sgw.Owner = this;
            if (sgw.ShowDialog() != true)
                return;
            CGroup g = CXparams.UserGroup;
            foreach (CSubGroup sg in g.SubGroups)
            {
                if (sg.Caption == sgw.SubGroupNameBox.Text)
                {
                    string msg = string.Format("{0} '{1}' {2}!", CGlobal.GetResourceValue("l_versionLabel"), sgw.SubGroupNameBox.Text, CGlobal.GetResourceValue("l_existsAllready"));
                    MessageBox.Show(msg, CGlobal.GetResourceValue("l_addingSubgroup"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }

            CSubGroup sgroup = new CSubGroup();
            sgroup.Caption = sgw.SubGroupNameBox.Text;
            sgroup.Editable = true;
            sgroup.Parent = g;
            g.SubGroups.Add(sgroup);
        }

        private void DeleteSubGroupsClick(object sender, RoutedEventArgs e)
        {
            if (!(groupsTreeView.SelectedItem is CGroup))
                return;
            if (MessageBox.Show(CGlobal.GetResourceValue("l_wantRemoveSubgroups"), CGlobal.GetResourceValue("l_removeSubgroups"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;
            CGroup g = (CGroup)groupsTreeView.SelectedItem;
            g.SubGroups.Clear();
        }

        private CGroup getGroupFromTreeView()
        {
            if (groupsTreeView.SelectedItem == null) return null;
            if (groupsTreeView.SelectedItem is CGroup) return (CGroup)groupsTreeView.SelectedItem;

            CSubGroup sg = (CSubGroup)groupsTreeView.SelectedItem;
            foreach (CGroup g in CXparams.Groups)
            {
                if (sg.Parent == g) return g;
            }
            return null;
        }

        private void DeleteSubGroup_Handler(object sender, RoutedEventArgs e)
        {
            CGroup g = getGroupFromTreeView();
            if (g == null || !g.Editable || !(groupsTreeView.SelectedItem is CSubGroup)) return;
            CSubGroup s = (CSubGroup)groupsTreeView.SelectedItem;
            string msg = string.Format("{0} '{1}'?", CGlobal.GetResourceValue("l_wantRemoveSubgroup"), s.Caption);
            if (MessageBox.Show(msg, CGlobal.GetResourceValue("l_removingSubgroup"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;
            g.SubGroups.Remove(s);
        }

        private void AddParamHandler(object sender, RoutedEventArgs e)
        {
            if (!(groupsTreeView.SelectedItem is CSubGroup))
                return;
            CSubGroup s = (CSubGroup)groupsTreeView.SelectedItem;

            CXParam param = new CXParam();
            param.Name = CGlobal.GetResourceValue("l_userParameterName");
            param.Address = 1;
            param.Type = "int";
            param.Editable = true;

            EditXParamWindow pw = new EditXParamWindow(param);
            pw.Owner = this;
            if(pw.ShowDialog() != true) 
                return;
            CGroup g = getGroupFromTreeView();
            param.GroupName = g.Caption + " - " + s.Caption;
            param.Parent = s;
            
            s.ParamsList.Add(param);
            CXparams.UpdateParamsList();
        }

        private void ListViewMouseDown_Handler(object sender, MouseButtonEventArgs e)
        {
            ChangeParamMenuItem.IsEnabled = false;
            DeleteParamMenuItem.IsEnabled = false;
        }

        private void ListViewItemMouseUp_Handler(object sender, MouseButtonEventArgs e)
        {
            ChangeParamMenuItem.IsEnabled = false;
            DeleteParamMenuItem.IsEnabled = false;
            if (!(tagsListView.SelectedItem is CXParam)) return;
            if (tagsListView.SelectedItem == null) return;
            CXParam p = (CXParam)tagsListView.SelectedItem;
            if (p.Editable)
            {
                ChangeParamMenuItem.IsEnabled = true;
                DeleteParamMenuItem.IsEnabled = true;
            }
        }

        private void EditXParamClick_Handler(object sender, RoutedEventArgs e)
        {
            if (tagsListView.SelectedItem == null) return;
            CXParam param = (CXParam)tagsListView.SelectedItem;
            EditXParamWindow ew = new EditXParamWindow(param);
            ew.Owner = this;
            ew.ShowDialog();
        }

        private void DeleteXParamClick_Handler(object sender, RoutedEventArgs e)
        {
            if (tagsListView.SelectedItem == null) return;
            CXParam p = (CXParam)tagsListView.SelectedItem;
            string msg = string.Format("{0} '{1}'?", CGlobal.GetResourceValue("l_wantRemoveParam"), p.Name);
            if (MessageBox.Show(msg, CGlobal.GetResourceValue("l_removeParam"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
            CSubGroup sg = p.Parent;
            sg.ParamsList.Remove(p);
            CXparams.UpdateParamsList();
        }

        private void DeleteAllParamsClick_Handler(object sender, RoutedEventArgs e)
        {
            if (!(groupsTreeView.SelectedItem is CSubGroup)) return;
            CSubGroup sg = (CSubGroup)groupsTreeView.SelectedItem;
            string msg = string.Format("{0} '{1}'?", CGlobal.GetResourceValue("l_wantRemoveParams"), sg.Caption);
            if (MessageBox.Show(msg, CGlobal.GetResourceValue("l_removeParams"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
            sg.ParamsList.Clear();
            CXparams.UpdateParamsList();
        }

        private void findEldazaWorker_Handler(object sender, DoWorkEventArgs e)
        {
            while(!findEldazaWorker.CancellationPending)
            {
                if(!CGlobal.BeckFinder.Started) CGlobal.BeckFinder.Start();
                CGlobal.BeckFinder.FindControllers();
                findEldazaWorker.ReportProgress(1);
                Thread.Sleep(100);
            }
            CGlobal.BeckFinder.Stop();
        }

        private void MainFormClosed(object sender, EventArgs e)
        {
            findEldazaWorker.CancelAsync();
        }

        private void findEldazaProgressChanged_Handler(object sender, ProgressChangedEventArgs e)
        {
            if(CGlobal.ControllersList.Count != CGlobal.BeckFinder.ControllersList.Count)
            {
                CGlobal.ControllersList.Clear();
                foreach(CBeckInfo bi in CGlobal.BeckFinder.ControllersList)
                {
                    CGlobal.ControllersList.Add(bi);
                }
            }
        }

        private void ImportConfigClick_Handler(object sender, RoutedEventArgs e)
        {
            string path = CAuxil.SelectFileToSaveOrOpen(false, false);
            if (path == "") return;
            CXparams.LoadConfig(path);
        }

        private void ExportConfigClick_Handler(object sender, RoutedEventArgs e)
        {
            string path = CAuxil.SelectFileToSaveOrOpen(true, false);
            if (path == "") return;
            CXparams.SaveConfig(path);
        }

        private void ShowModbusRegions_Handler(object sender, RoutedEventArgs e)
        {
            ModbusRegionsWindow mrw = new ModbusRegionsWindow();
            mrw.Owner = this;
            mrw.Show();
        }

        private void ShowModbusMap_Handler(object sender, RoutedEventArgs e)
        {
            ModbusMapWindow.ShowModbusMap();
        }

        private void ShowControllerConfig_Handler(object sender, RoutedEventArgs e)
        {
            ModbusMapWindow.ShowConfigMap();
        }
        
        private void ShowAboutWindow_Handler(object sender, RoutedEventArgs e)
        {
            AboutWindow.ShowAboutWindow(this);
        }

        private void listViewItemKeyUp_Handler(object sender, KeyEventArgs e)
        {
            if (!(tagsListView.SelectedItem is CXParam)) return;
            if (tagsListView.SelectedItem == null) return;
            if (e.Key == Key.Return)
            {
                ListViewItem lvi = (ListViewItem)sender;
                EditParamControl epc = (EditParamControl)(lvi.Tag);
                epc.showEdit(true);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            tagsListView.BeginInit();
            CXparams.UpdateParamsList();
            tagsListView.EndInit();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CXparams.UpdateParamsList();
        }

        private void WritePCTimeToController_Handler(object sender, RoutedEventArgs e)
        {
            CorrectTimeWindow ctw = new CorrectTimeWindow();
            ctw.Owner = this;
            ctw.IsRunning = CGlobal.CurrState.IsRunning;
            ctw.ShowDialog();
        }

        private void CopyXparamTagName_Handler(object sender, RoutedEventArgs e)
        {
            if (tagsListView.SelectedItem == null) return;
            CXParam p = (CXParam)tagsListView.SelectedItem;
            System.Windows.Clipboard.SetData(DataFormats.Text, p.Tag);
        }

        private void RussianLanguageSelected(object sender, RoutedEventArgs e)
        {
            App.Language = App.RussianLang;
            loadXParams(CXparams.XParams.XVersion);
        }

        private void EnglishLanguageSelected(object sender, RoutedEventArgs e)
        {            
            App.Language = App.EnglishLang;
            loadXParams(CXparams.XParams.XVersion);
        }

        private void ShowAppSettings_Handler(object sender, RoutedEventArgs e)
        {
            AppSettingsWindow asw = new AppSettingsWindow();
            asw.Owner = this;
            asw.Settings.Assign(CGlobal.Settings);
            if (asw.ShowDialog() == true)
            {
                CGlobal.Settings.Assign(asw.Settings);
                CGlobal.Settings.Save(AppDomain.CurrentDomain.BaseDirectory + "settings.xml");
                showTagsListColumns();
            }
        }

        private void showTagsListColumns()
        {
            GridView g = tagsListView.View as GridView;
            g.Columns.Clear();
            g.Columns.Add(columns[0]);
            if (CGlobal.Settings.NameColumnVisible) g.Columns.Add(columns[1]);
            if (CGlobal.Settings.ValueColumnVisible) g.Columns.Add(columns[2]);
            if (CGlobal.Settings.AddressColumnVisible) g.Columns.Add(columns[3]);
            if (CGlobal.Settings.TypeColumnVisible) g.Columns.Add(columns[4]);
            if (CGlobal.Settings.TagColumnVisible) g.Columns.Add(columns[5]);
            g.Columns.Add(columns[6]);
        }

        private void groupsTreeViewMouseUp_Handler(object sender, MouseButtonEventArgs e)
        {
            if (groupsTreeView.SelectedItem == null)
            {
                return;
            }
            switch (groupsTreeView.SelectedItem.ToString())
            {
                case "DradaRel.CGroup":
                    {
                        CGroup grp = (CGroup)groupsTreeView.SelectedItem;
                        foreach (CXParam p in grp.ParamsList)
                        {
                            scrollTagsListView(p); break;
                        }
                    }
                    break;
                case "DradaRel.CSubGroup":
                    {
                        CSubGroup sgrp = (CSubGroup)groupsTreeView.SelectedItem;
                        if (sgrp.IsChecked != true) return;
                        foreach (CXParam p in sgrp.ParamsList)
                        {
                            scrollTagsListView(p); break;
                        }
                    }
                    break;
            }
        }

        private void ResetIPFiltration_Handler(object sender, RoutedEventArgs e)
        {
            CGlobal.CurrState.CurrentOperation = CCurrentState.Operation.ResetIPFilter;
            startWorker(loadXParamsWorker);
        }

        private void resetIPFilterWorker_Handler(object sender, DoWorkEventArgs e)
        {
            CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_resetingIPFilter");
            List<CXParam> allParams = CXparams.AllParams;
            CXParam enablePar = allParams.Find(x => x.Tag == "IPFILT_ENABLE_DIAG");

            if (enablePar == null)
            {
                CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_resetIPFilterFailed");
            }
            else
            {
                enablePar.WriteValue = "0";
                enablePar.ManualChanged = true;

                List<CXParam> paramsList = new List<CXParam>();
                paramsList.Add(enablePar);
                List<ModbusCommand> writeCommands = CGlobal.PollQueue.WriteList;
                CGlobal.PollQueue.GenerateWriteCmdList(paramsList);
                writeCommands = CGlobal.PollQueue.WriteList;
                ModbusCommand cmd = writeCommands[0];
                if (!sendReceive(channel, cmd, CGlobal.ModbusSpace))
                {
                    CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_resetIPFilterFailed");
                }
                else CGlobal.CurrState.StatusString = CGlobal.GetResourceValue("l_resetIPFilterSuccess");
            }
        }

        private void resetIPFilterCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            channel.Disconnect();
            stopConnection();
            CGlobal.CurrState.IsRunning = false;
        }

        private void ResetSession_Handler(object sender, RoutedEventArgs e)
        {
            CGlobal.Session.ResetSession();
        }
    }
}
