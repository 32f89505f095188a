/*
 * Turns a FeatureVersionType value into a WPF Visibility for bindings. Expired hides the element
 * and any other version type shows it. A value of any other type, null included, also hides it.
 * Converting back is not supported.
 */
using PriviRel.Core.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PriviRel.Modules.UserSystem.Converters
{
    /// <summary>
    /// 服务版本类型显示转换器
    /// </summary>
    public class FeatureVersionTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FeatureVersionType featureVersionType)
            {
                return featureVersionType == FeatureVersionType.Expired ? Visibility.Collapsed : Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
