/*
 * Dialog that edits one parameter. The constructor copies the parameter's fields into a working
 * CXParam taken from the window resources, and only OK writes that copy back to the original, so
 * cancelling leaves the parameter untouched. Each change to the tag, address, type or size reruns
 * one validation routine. It colors the faulty box and enables OK only when the tag is unique and
 * the address range overlaps no known Modbus region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DradaRel
{
    public partial class EditXParamWindow : Window
    {
        //	ссылка на редактирeуемый параметр
        private CXParam param;
        private CXParam intParam;
        /// <summary>
        /// Taken once when the window is created and used only to check that tags are unique.
        /// </summary>
        private List<CXParam> xparams = CXparams.AllParams;

        public EditXParamWindow()
        {
            InitializeComponent();
        }

        public EditXParamWindow(CXParam param)
            : this()
        {
            this.param = param;
            // The working copy is the instance registered under the resource key Param, not a new
            // object.
            intParam = (CXParam)this.FindResource("Param");
            intParam.Name = this.param.Name;
            intParam.Address = this.param.Address;
            intParam.Type = this.param.Type;
            intParam.Point = this.param.Point;
            // Stored tags carry a _USER suffix that is hidden while editing, so TEMP_USER is shown
            // as TEMP, and OK appends the suffix again.
            string s = this.param.Tag;
            if (s.EndsWith("_USER"))
                s = s.Remove(s.Length - 5, 5);
            intParam.Tag = s;

            enableOKButton();
        }

        private void OKButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            // Options are rebuilt from scratch, so any type other than bmask ends up with none.
            param.Options.Clear();
            param.Name = intParam.Name;
            param.Address = intParam.Address;
            param.Type = intParam.Type;
            param.Point = intParam.Point;
            param.Tag = intParam.Tag + "_USER";
            if (param.Type == "bmask")
            {
                CXParam.COption opt = new CXParam.COption("False", "0");
                param.Options.Add(opt);
                opt = new CXParam.COption("True", "1");
                param.Options.Add(opt);
            }
            DialogResult = true;
        }

        private void PreviewTextInput_Handler(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that CAuxil.CheckStringForInt does not accept, so the keystroke
            // never reaches the box.
            e.Handled = !CAuxil.CheckStringForInt(e.Text, true);
        }

        private void DataObjectPasting_Handler(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes without string data are cancelled outright, and string pastes go through the
            // same check as typing.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = e.DataObject.GetData(typeof(string)) as string;
                if (!CAuxil.CheckStringForInt(text, true))
                    e.CancelCommand();
            }
            else
                e.CancelCommand();
        }

        private void enableOKButton()
        {
            // Change handlers can fire while InitializeComponent is still building the window,
            // before OKButton is assigned, so validation is skipped then.
            if (OKButton == null)
                return;

            // OK starts disabled and the boxes start with normal colors; each failing check below
            // marks one box and returns, so only the first problem found is shown.
            OKButton.IsEnabled = false;
            TagNameTextBox.Background = Brushes.White;
            TagNameTextBox.Foreground = Brushes.Black;
            AddressBox.Background = Brushes.White;
            AddressBox.Foreground = Brushes.Black;

            if (TagNameTextBox.Text == "")
            {
                TagNameTextBox.Background = Brushes.Red;
                TagNameTextBox.Foreground = Brushes.Yellow;
                return;
            }

            string tagname = TagNameTextBox.Text + "_USER";
            // A tag already used by another parameter is rejected, but a match on the edited
            // parameter itself is allowed, so an unchanged tag passes.
            CXParam tmpXParam = xparams.Find(x => x.Tag == tagname);
            if (tmpXParam != null)
            {
                if (tmpXParam != param)
                {
                    TagNameTextBox.Background = Brushes.Red;
                    TagNameTextBox.Foreground = Brushes.Yellow;
                    return;
                }
            }

            ushort addr;
            try
            {
                // Convert.ToUInt16 fails on empty, non-numeric or out-of-range text such as 70000,
                // which marks the address box.
                addr = Convert.ToUInt16(AddressBox.Text);
            }
            catch
            {
                AddressBox.Background = Brushes.Red;
                AddressBox.Foreground = Brushes.Yellow;
                return;
            }

            String type = DataTypeBox.SelectedValue as String;
            // Register count per type: int and bmask take 1, ulong and float 2, double 4, and
            // string its typed size. An unparsable size, an unknown type or no selected type keeps
            // 1.
            ushort size = 1;
            switch (type)
            {
                case "int":
                case "bmask":
                    size = 1;
                    break;
                case "ulong":
                case "float":
                    size = 2;
                    break;
                case "double":
                    size = 4;
                    break;
                case "string":
                    try
                    {
                        size = Convert.ToUInt16(DataSizeBox.Text);
                    }
                    catch
                    {
                    }
                    break;
            }
            // A string size of 0 is raised to 1, so the range covers at least the start address.
            if (size < 1)
                size = 1;

            // Last register of the range: address 100 with double gives 103. The ushort cast
            // wraps, so 65535 with float gives 0.
            ushort endAddr = (ushort)(addr + size - 1);

            List<CModbusRegion> list = CXparams.ModbusRegions.ToList<CModbusRegion>();
            // A region counts as taken when either end of the new range falls within its
            // StartAddr..EndAddr, bounds included, or the new range encloses it.
            CModbusRegion a = list.Find(x => (addr >= x.StartAddr && addr <= x.EndAddr) || (endAddr >= x.StartAddr && endAddr <= x.EndAddr) || (addr <= x.StartAddr && endAddr >= x.EndAddr));

            if (a == null)//на границы никакого другого региона попадать не должен
            {
                OKButton.IsEnabled = true;
            }
            else
            {
                AddressBox.Background = Brushes.Red;
                AddressBox.Foreground = Brushes.Yellow;
                return;
            }
        }

        private void TagNameChanged_Handler(object sender, TextChangedEventArgs e)
        {
            enableOKButton();
        }

        private void AddressChanged_Handler(object sender, TextChangedEventArgs e)
        {
            enableOKButton();
        }

        private void DataTypeChange_Handler(object sender, SelectionChangedEventArgs e)
        {
            enableOKButton();
        }

        private void DataSizeBoxChanged_Handler(object sender, TextChangedEventArgs e)
        {
            enableOKButton();
        }
    }
}
