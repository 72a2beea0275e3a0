using System.Windows;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for WriteConfigWindow.xaml
    /// </summary>
    public partial class WriteConfigWindow : Window
    {
        public WriteConfigWindow()
        {
            // Creates greenEllipse and redEllipse; both fields are null before this call.
            InitializeComponent();
        }
    }
}
