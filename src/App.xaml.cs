using System;
using System.Text;
using System.Windows;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public const string RussianLang = CGlobal.RU;
        public const string EnglishLang = CGlobal.EU;

        /// <summary>
        /// Setting it stores the language in settings.xml and drops the cached language
        /// dictionary, so the next lookup loads the new one.
        /// </summary>
        public static string Language
        {
            get
            {
                return CGlobal.Settings.Language;
            }
            set
            {
                CGlobal.Settings.Language = value;
                CGlobal.Resources = null;
                CGlobal.Settings.Save(AppDomain.CurrentDomain.BaseDirectory + "settings.xml");
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The parameter files declare windows-1251 and CBeckFinder decodes code page 1251.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            CommandLineClass.Parse(e.Args);
            if (CommandLineClass.Broadcast != "")
                CGlobal.BeckFinder.BroadcastAddress = CommandLineClass.Broadcast;
            base.OnStartup(e);
        }
    }
}
