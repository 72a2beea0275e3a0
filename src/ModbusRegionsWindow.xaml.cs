using System.Windows;
using System.Windows.Controls;

namespace DradaRel
{
    /// <summary>
    /// Interaction logic for ModbusRegionsWindow.xaml
    /// </summary>
    public partial class ModbusRegionsWindow : Window
    {
        /// <summary>
        /// Empty window with no handlers; it only loads its XAML.
        /// </summary>
        public ModbusRegionsWindow()
        {
            InitializeComponent();
        }
    }
}
