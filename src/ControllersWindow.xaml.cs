/*
 * Shows the controllers dialog. Its OK handler sets DialogResult to true, which closes a window
 * opened with ShowDialog and reports acceptance to the caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for ControllersWindow.xaml
    /// </summary>
    public partial class ControllersWindow : Window
    {
        public ControllersWindow()
        {
            InitializeComponent();
        }

        private void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
