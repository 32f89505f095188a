/*
 * Turns a material's tag text into a visibility: a non-empty string shows the element, while an
 * empty string, null or any non-string value collapses it. Conversion back from the view is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PriviRel.Modules.MaterialSystem.Converters
{
    public class MaterialTagVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string tag)
            {
                return string.IsNullOrEmpty(tag) ? Visibility.Collapsed : Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
