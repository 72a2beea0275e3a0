using System.Windows;
using System.Windows.Controls;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for SelectControler.xaml
    /// </summary>
    public partial class SelectControler : Window
    {
        /// <summary>
        /// Controller choice dialog; the type is picked with the two radio buttons.
        /// </summary>
        public SelectControler()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            // Closes the dialog so ShowDialog returns true; the caller reads the radio buttons.
            this.DialogResult = true;
        }

    }
}
