/*
 * Dialog that exposes the CSettings object held as its "Settings" resource; after ShowDialog
 * returns true, callers read the edited values from the Settings property.
 */
using System.Windows;
using System.Windows.Controls;


namespace DradaRel
{
    /// <summary>
    /// Interaction logic for AppSettingsWindow.xaml
    /// </summary>
    public partial class AppSettingsWindow : Window
    {
        private CSettings settings;

        public AppSettingsWindow()
        {
            InitializeComponent();
            // Throws if the "Settings" key is missing or the resource is not a CSettings.
            settings = (CSettings)this.FindResource("Settings");
        }

        void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public CSettings Settings
        {
            get
            {
                return settings;
            }
        }
    }
}
