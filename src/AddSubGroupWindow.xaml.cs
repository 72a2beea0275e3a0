/*
 * Dialog whose OK button sets DialogResult to true, which closes the window and makes ShowDialog
 * return true.
 */
using System.Windows;
using System.Windows.Controls;


namespace DradaRel
{
    public partial class AddSubGroupWindow : Window
    {
        public AddSubGroupWindow()
        {
            InitializeComponent();
        }

        private void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
