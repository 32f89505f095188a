/*
 * A one-way WPF binding converter that turns a stored scene image string into a path under
 * FilePaths.ThreeDFoldPath. Null or empty input gives null, and converting back is unsupported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using PriviRel.Core.Constants;
using System.Collections.Generic;

namespace PriviRel.Modules.SceneSystem.Converters
{
    class SceneImageCombineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (string.IsNullOrEmpty(value as string))
                return null;

            // Remove(0, 1) drops the first character, so "/Image/a.png" becomes "Image/a.png" and
            // is appended to the folder rather than treated as a rooted path.
            return Path.Combine(FilePaths.ThreeDFoldPath, value.ToString().Remove(0, 1));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
