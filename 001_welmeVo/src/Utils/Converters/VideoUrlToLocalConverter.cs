/*
 * Turns a string binding value into a file URI by looking it up as a Preferences key and using the
 * stored text, or the key itself when nothing is stored. Values that are not strings pass through
 * unchanged, as does everything in ConvertBack.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace welmeVo.Utils.Converters
{
    public class VideoUrlToLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string urlValue)
            {
                var fileName = urlValue;

                return "file://" + Preferences.Get(fileName, fileName);
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
