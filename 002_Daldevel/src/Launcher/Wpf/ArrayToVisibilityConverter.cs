using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daldevel.Launcher.Wpf
{
    /// <summary>
    /// Shows the target only when the bound value is a non-empty array.
    /// </summary>
    public class ArrayToVisibilityConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, a non-array collection such as a List, and an empty array all collapse
            // the target.
            return value is Array arr && arr.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
