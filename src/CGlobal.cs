/*
 * Static holder for application-wide objects, each created once when the class is first used: a
 * Modbus space, a poll queue, the password state, a CBeckFinder and the session. It also holds the
 * list of found controllers and the current state. Settings come from the CSettings singleton on
 * every access. Localized strings are read through a resource dictionary that is built lazily from
 * the configured language and can be dropped, so the next access rebuilds it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace DradaRel
{
    public class CGlobal
    {
        private static Modbus modbusSpace = new Modbus();
        private static ModbusPoll pollQueue = new ModbusPoll();
        private static CPassword password = new CPassword();
        private static CBeckFinder beckFinder = new CBeckFinder();
        private static ResourceDictionary resources = null;

        public const string RU = "ru-RU";
        public const string EU = "en-US";

        private static CSession session = new CSession();

        public static CBeckFinder BeckFinder
        {
            get { return beckFinder; }
        }

        public static CSettings Settings
        {
            get { return CSettings.GetSettings(); }
        }

        public static CSession Session
        {
            get { return session; }
        }

        public static ModbusPoll PollQueue
        {
            get { return pollQueue; }
        }

        public static Modbus ModbusSpace
        {
            get { return modbusSpace; }
        }

         public static ObservableCollection<CBeckInfo> ControllersList = new ObservableCollection<CBeckInfo>();

         private static CCurrentState currState;

         public static CCurrentState CurrState
         {
             get { return currState; }
             set { currState = value; }
         }


         public static CPassword Password
         {
             get { return password; }
         }

         public static bool IsIVKEldaza { get; set; }

         public static ResourceDictionary Resources
         {
             get 
             {
                 // Built on first use only; a Language equal to RU loads the Russian dictionary,
                 // and any other value, EU included, falls back to the default file.
                 if (resources == null)
                 {
                     resources = new ResourceDictionary();
                     switch (Settings.Language)
                     {
                         case RU:
                             resources.Source = new Uri("Resources/lang.ru-RU.xaml", UriKind.Relative);
                             break;
                         default:
                             resources.Source = new Uri("Resources/lang.xaml", UriKind.Relative);
                             break;
                     }         
                 }
                 return resources;
             }
             set 
             {
                 // The assigned value is ignored; assigning only clears the cache, so the next get
                 // reloads the dictionary for the current Language.
                 resources = null;
             }
         }

        public static String GetResourceValue(string resName)
        {
            // Any exception, such as a value under the key that is not a string, yields an empty
            // string instead of propagating.
            try
            {
                return (String)Resources[resName];
            }
            catch
            {
                return "";
            }
        }
    }
}
