using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DradaRel
{
    /// <summary>
    /// Value cell of the parameters list; its DataContext is the row's CXParam. Shows Value and
    /// edits it in place: an option list when the parameter has options, else a text box.
    /// </summary>
    public partial class EditParamControl : UserControl
    {
        private ListViewItem listViewItem = null;

        public EditParamControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores this control in the Tag of the ListViewItem that holds it, where the main
        /// window's key handler finds it.
        /// </summary>
        private void UserControlLoaded_Handler(object sender, RoutedEventArgs e)
        {
            DependencyObject d = this;
            while (d != null && !(d is ListViewItem))
                d = VisualTreeHelper.GetParent(d);
            listViewItem = d as ListViewItem;
            if (listViewItem != null)
                listViewItem.Tag = this;
        }

        /// <summary>
        /// True opens the editor unless the parameter is read-only; false closes it unchanged.
        /// </summary>
        public void showEdit(bool show)
        {
            CXParam param = this.DataContext as CXParam;
            if (!show || param == null || param.ReadOnly)
            {
                hideEdit();
                return;
            }

            ValueTextBlock.Visibility = Visibility.Hidden;
            if (param.Options.Count > 0)
            {
                OptionsComboBox.ItemsSource = param.Options;
                OptionsComboBox.SelectedItem = param.Options.Find(x => x.Caption == param.Value);
                OptionsComboBox.Visibility = Visibility.Visible;
                OptionsComboBox.Focus();
            }
            else
            {
                ValueTextBox.Text = param.Value;
                ValueTextBox.Visibility = Visibility.Visible;
                ValueTextBox.Focus();
                ValueTextBox.SelectAll();
            }
        }

        private void hideEdit()
        {
            ValueTextBox.Visibility = Visibility.Collapsed;
            OptionsComboBox.Visibility = Visibility.Collapsed;
            ValueTextBlock.Visibility = Visibility.Visible;
        }

        private void EditButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            showEdit(true);
        }

        /// <summary>
        /// Handled on KeyUp and marked handled, so the Enter that closes the editor does not reach
        /// the ListViewItem's KeyUp handler and open it again.
        /// </summary>
        private void EditorKeyUp_Handler(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Escape)
                return;
            e.Handled = true;
            if (e.Key == Key.Return)
            {
                CXParam param = (CXParam)this.DataContext;
                if (sender == OptionsComboBox)
                {
                    CXParam.COption o = OptionsComboBox.SelectedItem as CXParam.COption;
                    if (o != null)
                        param.WriteValue = o.Caption;
                }
                else
                    param.WriteValue = ValueTextBox.Text;
            }
            hideEdit();
            if (listViewItem != null)
                listViewItem.Focus();
        }

        /// <summary>
        /// Leaving the editor closes it without a change.
        /// </summary>
        private void EditorFocusChanged_Handler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
                hideEdit();
        }
    }
}
