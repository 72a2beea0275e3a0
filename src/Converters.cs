/*
 * WPF value converters for one-way bindings that turn a bool or an operator role into a
 * Visibility; neither converter supports converting back.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DradaRel
{
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Only the parameter "Visible" is handled: true maps to Visible and false to Hidden, which
        /// keeps the element's layout space. Any other parameter throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter.ToString() == "Visible")
            {
                bool state = (bool)value;
                if (state) return Visibility.Visible;
                else return Visibility.Hidden;
            }
            else throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class OperatorVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// A role equal to admin always shows the element. Otherwise the role is tested as flags
        /// against the one named by the parameter: for example, parameter "nal" with a role
        /// containing nal gives Visible. A missing flag or an unknown parameter gives Collapsed,
        /// which frees the layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CPassword.OperatorRole oper = (CPassword.OperatorRole)value;
            if (oper == CPassword.OperatorRole.admin) return Visibility.Visible;
            switch (parameter.ToString())
            {
                case "oper":
                    if ((oper & CPassword.OperatorRole.oper) != 0) return Visibility.Visible;
                    break;
                case "nal":
                    if ((oper & CPassword.OperatorRole.nal) != 0) return Visibility.Visible;
                    break;
                case "pov":
                    if ((oper & CPassword.OperatorRole.pov) != 0) return Visibility.Visible;
                    break;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
