/*
 * Shows a modal About dialog over the given owner with the program caption, this assembly's
 * version and the version of the loaded parameter base.
 */
using System.Reflection;
using System.Windows;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it.
            this.DialogResult = true;
        }

        public static void ShowAboutWindow(Window owner)
        {
            AboutWindow w = new AboutWindow();
            w.Owner = owner;
            w.CaptionTextBlock.Text = CGlobal.GetResourceValue("l_mainWindowCaption");
            // This is the version of the running assembly, not the parameter base shown below it.
            w.VersionTextBlock.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            w.BaseVersionTextBlock.Text = CXparams.XParams.XVersion.ToString();
            w.ShowDialog();
        }
    }
}
