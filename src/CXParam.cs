/*
 * Describes one parameter read from an XML element and holds its current and written values for
 * binding. Its type and point give Size and the display strings, and its access code maps to
 * operator roles. ReadOnly, Visible and Convert combine these with the running state and the
 * current role held in CGlobal. Assigning WriteValue updates Value and, while running outside
 * config and group writes, queues a write of this single parameter.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System;

namespace DradaRel
{
	public class CXParam : INotifyPropertyChanged, IValueConverter
     {
         string name;
         ushort address;
         string type;
         ushort point;
         bool readOnly;
         bool noConfig;
         ushort accessLevel;
         string value;
         string writeValue;
		 string groupName;

         string tag = "";
         bool editable = false;
         bool plc = false;
         string lid = "";

		CSubGroup parent = null;

         /// <summary>
         /// A selectable value with its caption. Caption appends the value, so the caption On with
         /// the value 1 displays "On (1)".
         /// </summary>
         public class COption
         {
             private string value;
             private string caption;

             public COption(string caption, string value)
             {
                 this.value = value;
                 this.caption = caption;
             }

             public COption(XElement element)
             {
                 this.value = element.Attribute("value").Value;
                 this.caption = element.Attribute("caption").Value;
             }

             public string Value
             {
                 get
                 {
                     return value;
                 }
             }

             public string Caption
             {
                 get
                 {
                     return string.Format("{0} ({1})", caption, value);
                 }
             }
         }

         List<COption> options = new List<COption>();


         /// <summary>
         /// Every listed attribute must be present, and the numeric ones must fit within 0 to
         /// 65535, or construction throws. The element must also sit two levels below elements that
         /// carry a caption attribute.
         /// </summary>
         public CXParam(XElement element)
         {
             tag = element.Attribute("tag").Value;
             lid = element.Attribute("lid").Value;
             name = element.Attribute("pName").Value;
             address = System.Convert.ToUInt16(element.Attribute("address").Value);
             type = element.Attribute("type").Value;
             point = System.Convert.ToUInt16(element.Attribute("point").Value);
             readOnly = System.Convert.ToBoolean(element.Attribute("readonly").Value);
             noConfig = System.Convert.ToBoolean(element.Attribute("noconfig").Value);
             accessLevel = System.Convert.ToUInt16(element.Attribute("access").Value);
             editable = System.Convert.ToBoolean(element.Attribute("editable").Value);
             plc = System.Convert.ToBoolean(element.Attribute("plc").Value);

             // Example: a grandparent captioned A and a parent captioned B give "A - B".
             groupName = element.Parent.Parent.Attribute("caption").Value + " - " + element.Parent.Attribute("caption").Value;

             // Collects option elements found anywhere under any options descendant, in document
             // order.
             foreach (XElement xoptions in element.Descendants("options"))
                 foreach (XElement xoption in xoptions.Descendants("option"))
                 {
                     options.Add(new COption(xoption));
                 }
         }

         public CXParam()
         {
         }

         /// <summary>
         /// Exposes the instance as a property so that a binding path can yield the parameter
         /// object itself.
         /// </summary>
         public CXParam Self
         {
             get
             {
                 return this;
             }
         }

         /// <summary>
         /// Handles only the parameter "Visible"; for it, value must be a CXParam or the cast
         /// throws. The control is hidden while not running or when the description marks the
         /// parameter read-only, and when the current role has no access to it.
         /// </summary>
         public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             // A null parameter throws here through ToString.
             if (parameter.ToString() == "Visible")
             {
                 CXParam p = (CXParam)value;

                 if (CGlobal.CurrState.IsRunning == false || p.readOnly == true)
                     return Visibility.Hidden;

                 if ((p.AccessLevel & CGlobal.Password.CurrentRole) == 0)
                     return Visibility.Hidden;

                 return Visibility.Visible;

             }

             // Any other parameter yields the boolean false, not a Visibility value.
             return false;
         }

         public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             // Only one-way conversion is supported.
             throw new NotSupportedException();
         }

         public CSubGroup Parent
         {
             get
             {
                 return parent;
             }
             set
             {
                 parent = value;
             }
         }

         public bool Editable
         {
             get
             {
                 return editable;
             }

             set
             {
                 editable = value;
             }
         }

         public string Tag
         {
             get
             {
                 return tag;
             }
             set
             {
                 tag = value;
                 OnPropertyChanged("Tag");
             }
         }

         public string Name
         {
             get
             {
                 return name;
             }
             set
             {
                 name = value;
                 OnPropertyChanged("Name");
             }
         }

         public ushort Address
         {
             get
             {
                 return address;
             }
             set
             {
                 address = value;
                 OnPropertyChanged("Address");
             }
         }

         public string Type
         {
             get
             {
                 return type;
             }
             set
             {
                 type = value;
                 OnPropertyChanged("Type");
             }
         }

         public ushort Point
         {
             get
             {
                 return point;
             }
             set
             {
                 point = value;
                 OnPropertyChanged("Point");
             }
         }

         /// <summary>
         /// Maps the type to a count: 2 for ulong and float, 4 for double, the point value for
         /// string, and 1 for every other type, including unknown or null ones.
         /// </summary>
         public ushort Size
         {
             get
             {
                 switch (type)
                 {
                     case "ulong":
                     case "float":
                         return 2;
                     case "double":
                         return 4;
                     case "string":
                         return point;
                     default:
                         return 1;
                 }
             }
         }

         /// <summary>
         /// While stopped, only the flag from the description counts. While running, no role means
         /// read-only and admin means writable. During a config write the flag alone decides;
         /// otherwise a role sharing no bit with AccessLevel also makes the parameter read-only.
         /// </summary>
         public bool ReadOnly
         {
             get
             {
                 if (CGlobal.CurrState.IsRunning == false)
                     return readOnly;

                 switch (CGlobal.Password.CurrentRole)
                 {
                     case CPassword.OperatorRole.none:
                         return true;

                     case CPassword.OperatorRole.admin:
                         return false;
                 }

                 if (CGlobal.CurrState.CurrentOperation == CCurrentState.Operation.WriteConfig)
                 {
                     return readOnly;
                 }
                 else
                 {
                     if ((AccessLevel & CGlobal.Password.CurrentRole) == 0)
                         return true;

                     return readOnly;
                 }
             }
             // The assigned value is discarded. Assigning only raises the change notice, so
             // bindings re-read the getter.
             set
             {
                 OnPropertyChanged("ReadOnly");
             }
         }

         public bool NoConfig
         {
             get
             {
                 return noConfig;
             }
         }

         /// <summary>
         /// Maps codes 1, 2 and 4 to oper, pov and nal, and codes 3, 5 and 6 to their pairs. The
         /// code 0 and anything above 6 grant all three. Example: 5 gives oper and nal.
         /// </summary>
         public CPassword.OperatorRole AccessLevel
         {
             get
             {
                 switch (accessLevel)
                 {
                     case 1:
                         return CPassword.OperatorRole.oper;
                     case 2:
                         return CPassword.OperatorRole.pov;
                     case 3:
                         return CPassword.OperatorRole.oper | CPassword.OperatorRole.pov;
                     case 4:
                         return CPassword.OperatorRole.nal;
                     case 5:
                         return CPassword.OperatorRole.oper | CPassword.OperatorRole.nal;
                     case 6:
                         return CPassword.OperatorRole.pov | CPassword.OperatorRole.nal;
                     default:
                         return CPassword.OperatorRole.oper | CPassword.OperatorRole.pov | CPassword.OperatorRole.nal;
                 }
             }
         }

         public List<COption> Options
         {
             get
             {
                 return options;
             }
         }

         /// <summary>
         /// Joins the options as value=caption with "; " between them. Caption already includes the
         /// value, so options 1/On and 2/Off give "1=On (1); 2=Off (2)". With no options the result
         /// is empty.
         /// </summary>
         public string OptionsString
         {
             get
             {
                 string s = "";

                 foreach (COption o in options)
                 {
                     if (s != "")
                         s = s + "; " + o.Value + "=" + o.Caption;
                     else
                         s = s + o.Value + "=" + o.Caption;
                 }
                 return s;
             }
         }

         /// <summary>
         /// For bmask, point is shifted right until it is 1 or less, and the shifts are counted to
         /// find the index of its highest set bit. Example: address 100 with point 8 shifts through
         /// 8, 4 and 2 for bit 3, giving "100.3"; point 0 or 1 gives bit 0.
         /// </summary>
         public string AddressString
         {
             get
             {
                 switch (type)
                 {
                     case "bmask":
                         int bit = 0;
                         int mask = point;

                         while (mask > 1)
                         {
                             bit++;
                             mask = mask >> 1;
                         }
                         return address.ToString() + "." + bit.ToString();

                     default:
                         return address.ToString();
                 }
             }
         }

         /// <summary>
         /// Only strings append their point value, for example "string (16)".
         /// </summary>
         public string TypeString
         {
             get
             {
                 switch (type)
                 {

                     case "string":
                         return type + " (" + point.ToString() + ")";

                     default:
                         return type;
                 }
             }
         }

         public string Value
         {
             get
             {
                 return value;
             }
             set
             {
                 // Notifies only on a real change, so assigning the same text again raises
                 // nothing.
                 if (this.value != value)
                 {
                     this.value = value;
                     OnPropertyChanged("Value");
                 }
             }
         }

         public string WriteValue
         {
             get
             {
                 return writeValue;
             }
             set
             {
                 // Value is updated and ManualChanged is set before any write is queued. During a
                 // config write or a group write, nothing is queued here; while stopped, the value
                 // is only stored.
                 writeValue = value;
                 Value = writeValue;
                 ManualChanged = true;

                 if (CGlobal.CurrState.IsRunning == true && CGlobal.CurrState.IsWritingConfig == false && CGlobal.CurrState.IsGroupWrite == false)
                 {
                     List<CXParam> regList = new List<CXParam>();
                     regList.Add(this);
                     CGlobal.PollQueue.GenerateWriteCmdList(regList);
                 }
             }
         }

         /// <summary>
         /// Hidden only while stopped and marked noconfig or read-only; while running, this is
         /// always true.
         /// </summary>
         public bool Visible
         {
             get
             {
                 if (CGlobal.CurrState.IsRunning == false && (NoConfig == true || ReadOnly == true))
                     return false;

                 return true;
             }
         }

         /// <summary>
         /// Set by each WriteValue assignment; nothing in this class clears it.
         /// </summary>
         public bool ManualChanged
         {
             get;
             set;
         }

         public string GroupName
         {
             get
             {
                 return groupName;
             }
             set
             {
                 groupName = value;
             }
         }

         public void OnPropertyChanged(string prop)
         {
             if (this.PropertyChanged != null)
                 this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
         }

         public event PropertyChangedEventHandler PropertyChanged;
     }
}
