/*
 * Builds and holds the application's parameter model from a device description XML, then saves and
 * loads parameter values as configuration files. LoadXparams walks every mgroup in the source
 * document. Each one goes through generateMGroup, generateSubGroup and generateParam, which fill
 * the static Groups collection and mirror the structure in an XElement tree under the static
 * element root. After parsing, the flat parameter lists and the Modbus read regions are rebuilt
 * from Groups, and the poll queue gets a read command list. Captions come from the language pack
 * when one is loaded, so LoadLangPack must run before LoadXparams for translated text to show. All
 * collections are static and shared by every instance, including the lazily created XParams
 * singleton.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace DradaRel
{
    class CXparams: INotifyPropertyChanged
    {
        /// <summary>
        /// Maps lid keys to translated text. It stays null in Russian mode or when the pack file
        /// cannot be opened, and GetLangPackValue then returns callers' defaults.
        /// </summary>
        private static Dictionary<string, string> langPack = null;
        /// <summary>
        /// Root "device" element of the mirrored configuration tree. It is replaced on every
        /// LoadXparams call.
        /// </summary>
        private static XElement element;

        private static CXparams xparams;
        public CXparams()
        {
        }
        public static CXparams XParams
        {
            // Created on first access, and the same instance is returned from then on.
            get { if (xparams == null) xparams = new CXparams(); return xparams; }
        }

        //словарик с языковыми переменными
        public static void LoadLangPack(ushort vers)
        {
            // ищем подходящий словарь
            langPack = null;
            // In RU mode langPack stays null, so every caption falls back to the text written in
            // the parameter XML itself.
            if (CGlobal.Settings.Language == CGlobal.RU)
            {
            }
            else if (CGlobal.Settings.Language == CGlobal.EU)
                try
                {
                    String path = AppDomain.CurrentDomain.BaseDirectory + @"xparams\" + "english_" + vers.ToString() + ".xml";
                    XPathDocument doc = new XPathDocument(path);
                    // The dictionary is created only after the document has loaded. A missing file
                    // throws before this line and leaves langPack null, not empty.
                    langPack = new Dictionary<string, string>();

                    // Every lid element anywhere in the document is read. Entries with an empty
                    // name are skipped, and for duplicate names the first text wins.
                    XPathNodeIterator navigator = doc.CreateNavigator().Select("//lid");
                    foreach (XPathNavigator item in navigator)
                    {
                        string tagname = CXML.getAttributeValue(item, "name","");
                        if (tagname == "")
                            continue;

                        string Value = CXML.getAttributeValue(item, "text", "");

                        if(!langPack.ContainsKey(tagname))
                            langPack.Add(tagname, Value);
                    }
                }
                catch
                { 
                }
        }

        // прочитать значение в словарике.
        public static string GetLangPackValue(string lid, string defValue)
        {
            // A null pack, an empty lid or a key that is not in the pack all return defValue. The
            // last case works through the caught KeyNotFoundException.
            if (langPack == null || lid == "") return defValue;
            
            try 
            {
                return langPack[lid].ToString();
            }
            catch {return defValue; }

        }
        /// <summary>
        /// Specifies a user group which was defined in the xml file.
        /// If the xml file doesn't have such group then <see cref="UserGroup"/> is null.
        /// </summary>
        public static CGroup UserGroup { get; set; }

        //корень конфиг. дерева
        public static XElement Elements
        {
            // The root has one child element per accepted mgroup. generateMGroup attaches each
            // group only after its subgroups and params are built.
            get { return element; }
        }

        /// <summary>
        /// Returns a fresh one-element list around the root on each call, for consumers that need a
        /// sequence and not a single element.
        /// </summary>
        public static List<XElement> ElementsList
        {
            get
            {
                List<XElement> list = new List<XElement>();
                list.Add(element);
                return list;
            }
        }

        //сравнение параметров по адресу
        private int CompareParamsAddresses(CXParam x, CXParam y)
        {
            // Orders by address, with null before any param. The int difference gives negative,
            // zero or positive: addresses 12 and 10 give 2.
            if (x == null)
            {
                if (y == null)
                    return 0;
                return -1;
            }
            if (y == null)
                return 1;
            return x.Address - y.Address;
        }

        //формирование списка непрерывных регионов для чтения по modbus
        private void generateModbusRegions()
        {
            // Regions are rebuilt from scratch each time from a sorted copy of all params.
            ModbusRegions.Clear();
            // AllParams returns a new list, so sorting it here leaves the order inside the groups
            // unchanged.
            List<CXParam> sortedParams = AllParams;
            sortedParams.Sort(CompareParamsAddresses);
            CModbusRegion region = null;
            int i = 0;
            // Params merge while each starts no more than one register past the current end.
            // Example: (addr 10, size 2), (12, 1), (15, 2) gives region 10..11, which extends to
            // 12. At 15, 15-12=3 > 1 closes the region without advancing i, and the next pass
            // opens 15..16.
            while (i < sortedParams.Count)
            {
                CXParam param = sortedParams[i];
                if (region == null)
                {
                    region = new CModbusRegion();
                    region.StartAddr = param.Address;
                    region.EndAddr = (ushort)(param.Address + param.Size - 1);
                    ModbusRegions.Add(region);
                    i++;
                }
                else if (param.Address - region.EndAddr > 1)
                {
                    region = null;
                }
                else
                {
                    // Max keeps the end when a param lies inside the region already, for
                    // overlapping or same-address params.
                    region.EndAddr = Math.Max(region.EndAddr, (ushort)(param.Address + param.Size - 1));
                    i++;
                }
            }
        }

        /// <summary>
        /// Rebuilds ParamsList from every group's ParamsList and sends the poll queue a read list.
        /// The list starts with eight fixed tags (SERNUM, INFO_STRING, time, then date) and is
        /// followed by group params not already in it.
        /// </summary>
        public static void UpdateParamsList()
        {
            // Добавил список постоянных параметров 
            List<CXParam> PermanentTagsList = new List<CXParam>();               // Список тегов с более высоким приоритетом следования
            // Fixed tags are searched across all params, so they are included even if they sit
            // outside any group's ParamsList.
            List<CXParam> allParams = AllParams;
            ParamsList.Clear();
            PermanentParamsList.Clear();

            CXParam p;
            p = allParams.Find(x => x.Tag == "SERNUM");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);
            p = allParams.Find(x => x.Tag == "INFO_STRING");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);

            p = allParams.Find(x => x.Tag == "HOUR");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);
            p = allParams.Find(x => x.Tag == "MINUTE");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);
            p = allParams.Find(x => x.Tag == "SECOND");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);

            p = allParams.Find(x => x.Tag == "YEAR");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);
            p = allParams.Find(x => x.Tag == "MONTH");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);
            p = allParams.Find(x => x.Tag == "DAY");
            PermanentParamsList.Add(p);
            PermanentTagsList.Add(p);

            

            foreach (CGroup group in Groups)
            {
                foreach (CXParam param in group.ParamsList)
                {
                    ParamsList.Add(param);
                    // IndexOf filters duplicates, so a fixed tag that also appears in a group is
                    // polled once, at its fixed position. ParamsList still gets it in group order.
                    if (PermanentTagsList.IndexOf(param) == -1)
                    {
                        PermanentTagsList.Add(param);
                    }                    
                }
            }
            CGlobal.PollQueue.GenerateReadCmdList(PermanentTagsList);
        }

        /// <summary>
        /// Collects every group's ReportParamsList in group order. Call it after changing report
        /// selection, since SelectAllGroupsForReporting does not refresh this list.
        /// </summary>
        public static void UpdateReportParamsList()
        {
            ReportParamsList.Clear();
            foreach (CGroup group in Groups)
            {
                foreach (CXParam param in group.ReportParamsList)
                {
                    ReportParamsList.Add(param);
                }
            }
        }

        /// <summary>
        /// Only sets each group's IsCheckedInReport flag. ReportParamsList changes only after
        /// UpdateReportParamsList runs.
        /// </summary>
        public static void SelectAllGroupsForReporting(bool selected)
        {
            foreach (CGroup group in Groups)
            {
                group.IsCheckedInReport = selected;
            }
        }

        /// <summary>
        /// Flattens all groups into a new list on every call. Removing items from it or sorting it
        /// does not change Groups.
        /// </summary>
        public static List<CXParam> AllParams
        {
            get
            {
                List<CXParam> paramsList = new List<CXParam>();
                foreach (CGroup group in Groups)
                {
                    foreach (CXParam param in group.AllParams)
                    {
                        paramsList.Add(param);
                    }
                }
                return paramsList;
            }
        }
        /// <summary>
        /// Produces a root element with one saveparam (idx = tag, newval = value) per param that
        /// has a non-null Value.
        /// </summary>
        public static XmlDocument GenerateConfigXML()
        {
            XmlDocument docNew = new XmlDocument();
            XmlDeclaration xmldecl;
            // DocumentElement is still null here, so InsertBefore with a null reference node
            // appends the declaration as the first child.
            xmldecl = docNew.CreateXmlDeclaration("1.0", "windows-1251", "");
            XmlElement fst = docNew.DocumentElement;
            docNew.InsertBefore(xmldecl, fst);
            XmlNode root = docNew.CreateNode("element", "root", "");
            docNew.AppendChild(root);

            foreach (CXParam param in AllParams)
            {
                if (param.Value == null)
                    continue;
                XmlNode node = docNew.CreateNode("element", "saveparam", "");
                XmlNode idx = docNew.CreateNode("element", "idx", "");
                idx.InnerText = param.Tag;
                XmlNode newVal = docNew.CreateNode("element", "newval", "");

                //поиск значения опции по строковому выражению
                CXParam.COption opt = param.Options.Find(x => x.Caption == param.Value);
                string Value;
                if (opt == null)
                    Value = param.Value;
                else
                    Value = opt.Value;
                
                newVal.InnerText = Value;
                
                node.AppendChild(idx);
                node.AppendChild(newVal);
                root.AppendChild(node);
            }
            string xmlText = docNew.InnerXml;
            // Every comma in the serialized text, markup included, becomes a dot, so "3,14" is
            // stored as "3.14". The text is then parsed again into a new document.
            xmlText = xmlText.Replace(",", ".");
            docNew = new XmlDocument();
            docNew.LoadXml(xmlText);
            
            return docNew;
        }

        /// <summary>
        /// A path that contains "acr" in any letter case, such as "set.ACR", is written encrypted
        /// through CrypterClass. Any other path is saved as plain XML.
        /// </summary>
        public static void SaveConfig(string path)
        {
            XmlDocument doc = GenerateConfigXML();
            // The same "acr" substring test is repeated in LoadConfig, so a file saved encrypted
            // is read back through the matching decrypt branch.
            Boolean previsUsed = path.ToLower().Contains("acr");
            if (previsUsed)
            {
                FileStream oFs = new FileStream(path, FileMode.Create);
                CrypterClass crypt = new CrypterClass("CRYPT_KEY_PLACEHOLDER");
                crypt.EncryptXmlToFile(doc, oFs);
                oFs.Close();
            }
            else
                doc.Save(path);
        }

        /// <summary>
        /// Applies saved values to loaded params by tag. Tags in the file with no matching param
        /// are ignored.
        /// </summary>
        public static void LoadConfig(string path)
        {
            // Same "acr" rule as SaveConfig: the file is decrypted into doc before any values are
            // read.
            Boolean previsUsed = path.ToLower().Contains("acr");
            XmlDocument doc = new XmlDocument();
            if (previsUsed)
            {
                FileStream oFs = new FileStream(path, FileMode.Open);
                CrypterClass crypt = new CrypterClass("CRYPT_KEY_PLACEHOLDER");
                crypt.DecryptFileToXml(oFs, doc);
                oFs.Close();
                //проверка файла на соответствие формату
                if (doc.ChildNodes.Count == 0)
                {
                    // If decryption leaves the document empty, a message box is shown and no
                    // parameter is changed.
                    System.Windows.Forms.MessageBox.Show(CGlobal.GetResourceValue("l_incorrectConfigurationFiles"), CGlobal.GetResourceValue("l_mainWindowCaption"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }
            }
           else doc.Load(path);

            
            XmlNode rootNode = CXML.getRootNode(doc);
            List<CXParam> allParams = AllParams;

            // Every child of the root is treated as a saveparam and must contain idx and newval
            // nodes.
            foreach (XmlNode saveParam in rootNode.ChildNodes)
            {
                XmlNode idx = CXML.getNodeByName(saveParam, "idx");
                XmlNode newVal = CXML.getNodeByName(saveParam, "newval");
                string tagname = idx.InnerText;
                string Value = newVal.InnerText;

                CXParam param = allParams.Find(x => x.Tag == tagname);
                if (param == null)
                {
                    continue;
                }
                //поиск строкового представления опции
                CXParam.COption opt = param.Options.Find(x => x.Value == Value);
                //проверяем, является ли значение опцией, если нет - записываем без преобразования
                if (opt == null)
                    param.Value = Value;
                else
                    param.Value = opt.Caption;
                // A param is removed once it has been assigned, so it is set at most once per
                // load. If a tag repeats in the file, the first entry wins, unless another param
                // shares that tag.
                allParams.Remove(param);
            }            
        }

        /// <summary>
        /// Same value mapping as the file overload, but it reads only the saveparam children of the
        /// given navigator and does no decryption.
        /// </summary>
        public static void LoadConfig(XPathNavigator nav)
        {
            List<CXParam> allParams = AllParams;
            foreach (XPathNavigator saveParam in nav.SelectChildren("saveparam", ""))
            {
                XPathNavigator idx = saveParam.SelectSingleNode("idx");
                XPathNavigator newVal = saveParam.SelectSingleNode("newval");
                string tagname = idx.Value;
                string Value = newVal.Value;

                CXParam param = allParams.Find(x => x.Tag == tagname);
                if (param == null)
                {
                    continue;
                }

                CXParam.COption opt = param.Options.Find(x => x.Value == Value);
                //проверяем, является ли значение опцией, если нет - записываем без преобразования
                if (opt == null)
                    param.Value = Value;
                else
                    param.Value = opt.Caption;
                allParams.Remove(param);
            }
        }
        //конвертация символьной записи адреса блока в цифровой вид
        public static ushort GetAddressFromString(string addrString, ushort baseAddr)
        {
            // "+n" is an offset from baseAddr, so "+5" with base 100 gives 105. Plain digits are
            // an absolute address, so "200" gives 200. Unparsable text or numbers above 65535 give
            // 0 through the catch.
            try
            {
                if (addrString.Contains("+"))
                {
                    string delta = addrString.TrimStart('+');
                    // The sum is cast without a check, so base 65530 with "+10" wraps to 4 and
                    // does not throw.
                    return (ushort)(baseAddr + Convert.ToUInt16(delta));
                }
                return Convert.ToUInt16(addrString);
            }
            catch
            {
                return 0;
            }
        }

        //преобразование одного узла с описанием параметра из оригинального xml в объектную модель
        private CXParam generateParam(XPathNavigator path, XElement parentElement)
        {
            // Also builds the param's XElement mirror, attaches it under parentElement (the
            // subgroup element) and wraps it in a CXParam.
            XElement param = new XElement("param");

            string tag = CXML.getAttributeValue(path, "tag", "");
            // Tag is prefix + tag + "_objnum" when objnum is nonzero. With tagprefx "A_", tag
            // "TEMP" and objnum "2" it is "A_TEMP_2". With objnum "0" it is "A_TEMP".
            if (parentElement.Attribute("objnum").Value != "0")
                tag += "_" + parentElement.Attribute("objnum").Value;
            tag = parentElement.Attribute("tagprefx").Value + tag;
            param.SetAttributeValue("tag", tag);

            XPathNavigator pName = path.SelectSingleNode("descendant::pName");
            string lid = CXML.getAttributeValue(pName, "lid", "");
            param.SetAttributeValue("lid", lid);
            param.SetAttributeValue("pName", GetLangPackValue(lid, CXML.getNodeValue(path, "pName")));
            
            string addrString = CXML.getNodeValue(path, "address");
            // The address is taken relative to the subgroup's address. For regbase 1000,
            // regsubbase "+20" and param "+3" the result is 1023.
            ushort address = GetAddressFromString(addrString, Convert.ToUInt16(parentElement.Attribute("address").Value));
            param.SetAttributeValue("address", address.ToString());

            param.SetAttributeValue("type", CXML.getNodeValue(path, "type"));
            param.SetAttributeValue("point", CXML.getNodeValue(path, "point", "0"));

            // These flags depend only on whether the attribute is present, not on its value. They
            // are stored as "True" or "False".
            bool isRO = CXML.attributeExists(path, "readonly");
            param.SetAttributeValue("readonly", isRO.ToString());
            bool isNC = CXML.attributeExists(path, "noconfig");
            param.SetAttributeValue("noconfig", isNC.ToString());
            bool isEdit = CXML.attributeExists(path, "editable");
            param.SetAttributeValue("editable", isEdit.ToString());

            param.SetAttributeValue("plc", CXML.attributeExists(path, "plc").ToString());
            param.SetAttributeValue("access", CXML.getAttributeValue(path, "access", "0"));

            XPathNavigator opt = null;
            // optypebase names a node anywhere in the whole source document whose descendant
            // options list is shared. If that node is missing, the param gets no options.
            if (CXML.attributeExists(path, "optypebase"))
            {
                String optypebase = CXML.getAttributeValue(path, "optypebase", "");
                // docNav must already be set by LoadXparams before any param is generated, or this
                // lookup cannot work.
                opt = docNav.SelectSingleNode("//" + optypebase);
                if (opt != null)
                {
                    opt = opt.SelectSingleNode("descendant::options");
                }
            }
            else
            {
                opt = path.SelectSingleNode("descendant::options");
            }

            if (opt != null)
            {
                XElement options = new XElement("options");
                foreach (XPathNavigator item in opt.SelectChildren("option", ""))
                {
                    XElement option = new XElement("option");
                    option.SetAttributeValue("value", CXML.getAttributeValue(item, "value", ""));
                    lid = CXML.getAttributeValue(item, "lid", "");
                    option.SetAttributeValue("lid", lid);
                    // Option captions go through the language pack by lid as well. They fall back
                    // to the caption attribute from the XML.
                    option.SetAttributeValue("caption", GetLangPackValue(lid, CXML.getAttributeValue(item, "caption", "")));
                    options.Add(option);
                }
                param.Add(options);
            }
            parentElement.Add(param);

            return new CXParam(param);
        }

        //преобразование одного узла с описанием подгруппы из оригинального xml в объектную модель
        private CSubGroup generateSubGroup(XPathNavigator path, XElement parentElement)
        {
            // The subgroup element copies objnum and tagprefx from its group, because
            // generateParam reads them from its direct parent.
            XElement subGroup = new XElement("msubgroup");
            string lid = CXML.getAttributeValue(path, "lid", "");
            subGroup.SetAttributeValue("lid", lid);
            subGroup.SetAttributeValue("caption", GetLangPackValue(lid, CXML.getAttributeValue(path, "caption", "")));
            ushort address = Convert.ToUInt16(parentElement.Attribute("address").Value);
            // A missing regsubbase defaults to "+0", so the subgroup starts at the group's own
            // address.
            string addrstring = CXML.getAttributeValue(path, "regsubbase", "+0");
            address = GetAddressFromString(addrstring, address);
            subGroup.SetAttributeValue("address", address);
            subGroup.SetAttributeValue("objnum", parentElement.Attribute("objnum").Value);
            subGroup.SetAttributeValue("editable", CXML.attributeExists(path, "editable"));
            subGroup.SetAttributeValue("tagprefx", parentElement.Attribute("tagprefx").Value);
            CSubGroup subGrp = new CSubGroup(subGroup);
            // The subgroup element is attached before its params are generated, and each param is
            // then attached under it.
            parentElement.Add(subGroup);
            //обработка всех входящих параметров
            foreach (XPathNavigator item in path.SelectChildren("param", ""))
            {
                CXParam par = generateParam(item, subGroup);
                par.Parent = subGrp;
                subGrp.ParamsList.Add(par);
            }
            return subGrp;
        }

        //преобразование одного узла с описанием группы из оригинального xml в объектную модель
        private void generateMGroup(XPathNavigator path, XElement parentElement)
        {
            // A group is built only when the global flag IsIVKEldaza is set or the group carries a
            // plc attribute. Otherwise it is skipped entirely.
            bool isOnlyForPLC = CXML.attributeExists(path, "plc");
            // Проверка - не сервисный ли это параметр
            if (!(CGlobal.IsIVKEldaza | isOnlyForPLC))
                return;

            XElement group = new XElement("mgroup");
            string lid = CXML.getAttributeValue(path, "lid", "");
            group.SetAttributeValue("lid", lid);
            group.SetAttributeValue("caption", GetLangPackValue(lid, CXML.getAttributeValue(path, "caption", "")));
            group.SetAttributeValue("address", CXML.getAttributeValue(path, "regbase", "0"));
            group.SetAttributeValue("objnum", CXML.getAttributeValue(path, "objnum", "0"));
            group.SetAttributeValue("editable", CXML.attributeExists(path, "editable"));

            group.SetAttributeValue("plc", CXML.attributeExists(path, "plc"));

            group.SetAttributeValue("tagprefx", CXML.getAttributeValue(path, "tagprefx", ""));
            CGroup grp = new CGroup(group);
            // The group joins Groups before its subgroups are read. If the typebase node is
            // missing, the early return leaves it in Groups with no subgroups and not attached to
            // parentElement.
            Groups.Add(grp);
            //обработка всех входящих подгрупп
            string typebase = CXML.getAttributeValue(path, "typebase", "");
            // Without typebase, subgroups come from this mgroup's own children. With typebase,
            // they come from the named node anywhere in the document, and the group's own address,
            // objnum and prefix are applied to them.
            if (typebase == "")
            {
                foreach (XPathNavigator item in path.SelectChildren("msubgroup", ""))
                {
                    CSubGroup sub = generateSubGroup(item, group);
                    sub.Parent = grp;
                    grp.SubGroups.Add(sub);
                }
            }
            else
            {
                XPathNavigator subArea = docNav.SelectSingleNode("//" + typebase);
                if (subArea == null)
                    return;
                foreach (XPathNavigator item in subArea.SelectChildren("msubgroup", ""))
                {
                    CSubGroup sub = generateSubGroup(item, group);
                    sub.Parent = grp;
                    grp.SubGroups.Add(sub);
                }
            }
            parentElement.Add(group);
        }

        //перегрузка для работы с XPathNavigator
        public void LoadXparams(XPathNavigator doc)
        {
            // Kept for the optypebase and typebase lookups made during generation and exposed
            // through DocNav.
            docNav = doc;
            XPathNavigator root = CXML.getRootNode(docNav);
            // Sets the field directly, so no XVersion change notification is raised here. A
            // missing version attribute reads as 0.
            xvers = Convert.ToUInt16(CXML.getAttributeValue(root, "version", "0"));

            element = new XElement("device");


            // Groups is cleared before rebuilding, but ParamsList and the other lists stay stale
            // until UpdateParamsList below.
            Groups.Clear();
            //перебор групп xparams.xml в объекты приложения.
            foreach (XPathNavigator item in docNav.Select("//root//device//mgroup"))
            {
                generateMGroup(item, element);
            }
            // сгенерируем список modbus-адресов.
            generateModbusRegions();

            UserGroup = new CGroup();
            Groups.Add(UserGroup);

            // Needs UserGroup in Groups first, since it builds the flat list and the poll list
            // from every group.
            UpdateParamsList();
        }

        /// <summary>
        /// Needs UserGroup from a previous LoadXparams. Subgroups are read from the navigator's
        /// children with base address 0, objnum 0 and no tag prefix.
        /// </summary>
        public void LoadUserParams(XPathNavigator doc)
        {
            // This mgroup element only carries values for generateSubGroup and is never attached
            // to the element tree.
            XElement group = new XElement("mgroup");
            group.SetAttributeValue("caption", UserGroup.Caption);
            group.SetAttributeValue("address", "0");
            group.SetAttributeValue("objnum", "0");
            group.SetAttributeValue("editable", true.ToString());
            group.SetAttributeValue("tagprefx", "");

            foreach (XPathNavigator item in doc.SelectChildren("msubgroup", ""))
            {
                CSubGroup sub = generateSubGroup(item, group);
                sub.Parent = UserGroup;
                UserGroup.SubGroups.Add(sub);
            }
        }

        //сам метод загрузки Xparams из файла
        public void LoadXparams(string path)
        {
            XPathDocument doc = new XPathDocument(path);
            // The file is parsed once into a read-only XPathDocument, and all of the work is done
            // by the navigator overload.
            LoadXparams(doc.CreateNavigator());
        }
        public XPathNavigator DocNav
        {
            get { return docNav; }
        }

        //версия шаблона Xparams
        public ushort XVersion
        {
            get { return xvers; }
            // Assigning through the property raises PropertyChanged for bindings, unlike the
            // direct field write in LoadXparams.
            set { xvers = value; OnPropertyChanged("XVersion"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event 
        protected void OnPropertyChanged(string prop)
        {
            // A null event means no subscribers, and in that case nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        private XPathNavigator docNav;
        //номер версии файла XPARAM
        ushort xvers;


        /// <summary>
        /// Static, so every CXparams instance and the XParams singleton share these collections.
        /// ObservableCollection notifies bound views when items are added or cleared.
        /// </summary>
        public static ObservableCollection<CGroup> Groups = new ObservableCollection<CGroup>();
        public static ObservableCollection<CXParam> ParamsList = new ObservableCollection<CXParam>();
        public static ObservableCollection<CXParam> PermanentParamsList = new ObservableCollection<CXParam>(); // Список тегов с более высоким приоритетом следования
        public static ObservableCollection<CXParam> ReportParamsList = new ObservableCollection<CXParam>();//только те параметры которые должны быть отмечены в отчете
        public static ObservableCollection<CXParam> SelectedParams = new ObservableCollection<CXParam>(); // выделенные параметры в окне металинфо
        /// <summary>
        /// Rebuilt by generateModbusRegions. Each entry is a contiguous register range that can be
        /// read in one request.
        /// </summary>
        public static ObservableCollection<CModbusRegion> ModbusRegions = new ObservableCollection<CModbusRegion>();   // регионы для чтения по modbus. 
    }
    //Класс обобщения региона ModbusInfo.
    public class CModbusRegion
    {
        /// <summary>
        /// A region is an inclusive address range built up by generateModbusRegions.
        /// </summary>
        public CModbusRegion()
        {
        }
        public ushort StartAddr { get; set; }
        public ushort EndAddr { get; set; }
        // кол-во адресов в регионе.
        public ushort Count { get { return (ushort)(EndAddr - StartAddr + 1); } }
    }
}
