/*
 * Modal dialog that accepts only numeric input: OK sets DialogResult to true, which closes it, and
 * typed or pasted text must pass CAuxil.CheckStringForInt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DradaRel
{
	/// <summary>
	/// Interaction logic for PasswordWindow.xaml
	/// </summary>
	public partial class PasswordWindow : Window
	{
		public PasswordWindow()
		{
			this.InitializeComponent();
		}

        void OKButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        void previewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the keystroke when the text is not an integer.
            e.Handled = !CAuxil.CheckStringForInt(e.Text, true);
        }

        void dataObjectPasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is cancelled when it carries no string data or when its text fails the
            // integer check.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string test = e.DataObject.GetData(typeof(string)) as string;
                if (!CAuxil.CheckStringForInt(test, true))
                    e.CancelCommand();
            }
            else
                e.CancelCommand();
        }
    }
}
