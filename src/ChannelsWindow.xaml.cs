using System.IO.Ports;
using System.Windows;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for ChannelsWindow.xaml
    /// </summary>
    public partial class ChannelsWindow : Window
    {
        private CSettings settings;

        public ChannelsWindow()
        {
            InitializeComponent();
            // The fields bind this resource instance; Settings returns it.
            settings = (CSettings)this.FindResource("Settings");
            ComPortBox.ItemsSource = SerialPort.GetPortNames();
        }

        private void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Lists the controllers found on the network; the one chosen with OK gives its IP.
        /// </summary>
        private void FindButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            ControllersWindow cw = new ControllersWindow();
            cw.Owner = this;
            if (cw.ShowDialog() != true)
                return;
            CBeckInfo bi = cw.ControllersListView.SelectedItem as CBeckInfo;
            if (bi != null)
                settings.IP = bi.IP;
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
