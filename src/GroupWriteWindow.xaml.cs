using System.Collections.Generic;
using System.Windows;

namespace DradaRel
{
    /// <summary>
    /// Writes one value to every parameter in CXparams.SelectedParams. The caller fills that list
    /// (never empty) and keeps IsGroupWrite set while the window is open.
    /// </summary>
    public partial class GroupWriteWindow : Window
    {
        private CXParam firstParam;

        public GroupWriteWindow()
        {
            InitializeComponent();
            // The first parameter's options decide between the option list and the text box.
            firstParam = CXparams.SelectedParams[0];
            if (firstParam.Options.Count > 0)
            {
                ValueComboBox.ItemsSource = firstParam.Options;
                ValueComboBox.SelectedIndex = 0;
                ValueComboBox.Visibility = Visibility.Visible;
                ValueTextBox.Visibility = Visibility.Collapsed;
            }
        }

        private void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            string value;
            if (firstParam.Options.Count > 0)
                value = ((CXParam.COption)ValueComboBox.SelectedItem).Value;
            else
                value = ValueTextBox.Text;

            List<CXParam> paramsList = new List<CXParam>();
            foreach (CXParam p in CXparams.SelectedParams)
            {
                // Each parameter shows the caption of its own option with that value, if it has one.
                CXParam.COption option = p.Options.Find(x => x.Value == value);
                p.WriteValue = option != null ? option.Caption : value;
                paramsList.Add(p);
            }
            // WriteValue queues nothing while IsGroupWrite is set, so the whole batch goes here.
            if (CGlobal.CurrState.IsRunning)
                CGlobal.PollQueue.GenerateWriteCmdList(paramsList);
            this.DialogResult = true;
        }
    }
}
