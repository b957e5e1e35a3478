using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DeviceDataTransfer.Helpers
{
    /// <summary>
    /// Shows an enum value: with a parameter, a comma list of members, as Visible when the value
    /// is one of them; without, as the string of the key "status_" and the member's name.
    /// </summary>
    public class EnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return LanguageHelper.GetInstance().GetString("status_" + value);
            }
            return ((string)parameter).Split(',').Contains(value.ToString()) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
