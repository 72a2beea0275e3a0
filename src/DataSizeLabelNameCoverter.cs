/*
 * WPF value converter that maps a data type name to one of two results, chosen by the converter
 * parameter: the localized caption for that type's extra size field, or the field's visibility.
 * Only bmask, string, float and double have such a field. Other types get an empty caption and a
 * hidden field.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DradaRel
{
    public class DataSizeLabelNameCoverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be label or visible; anything else reaches the throw below, and a
            // null parameter throws on ToString.
            switch (parameter.ToString())
            {
                case "label":
                    // The value must be a string or null; any other type throws
                    // InvalidCastException.
                    switch ((string)value)
                    {
                        case "bmask":
                            return CGlobal.GetResourceValue("l_bitNumber");
                        case "string":
                            return CGlobal.GetResourceValue("l_stringSize");
                        case "float":
                        case "double":
                            return CGlobal.GetResourceValue("l_pointNum");
                        default:
                            return "";
                    }
                case "visible":
                    switch ((string)value)
                    {
                        case "bmask":
                        case "string":
                        case "float":
                        case "double":
                            return Visibility.Visible;
                        default:
                            // Hidden keeps the element's layout space, unlike Collapsed.
                            return Visibility.Hidden;
                    }
                default:
                    break;
            }
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
