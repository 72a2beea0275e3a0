/*
 * Modal dialog whose OK handler only confirms, so ShowDialog returns true.
 */
using System.Windows;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for WriteConfigPasswordWindow.xaml
    /// </summary>
    public partial class WriteConfigPasswordWindow : Window
    {
        public WriteConfigPasswordWindow()
        {
            InitializeComponent();
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and throws if it was
            // opened with Show.
            this.DialogResult = true;
        }
    }
}
