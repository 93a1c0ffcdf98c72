using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using welmeVo.Models.JsonModels.Responses;
using Xamarin.Forms;

namespace welmeVo.Converters
{
    /// <summary>
    /// Question text as the server sends it (may hold HTML line breaks, tags and entities) to the
    /// plain text a Label shows. Null gives an empty string, since callers call ToString on it.
    /// </summary>
    public class ParseExpressionStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = Regex.Replace(value as string ?? string.Empty, @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", string.Empty)).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Name of a survey with a fired reminder, in bold, for the starred notification cell.
    /// </summary>
    public class NotificationSurveyNameFormattedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formatted = new FormattedString();
            formatted.Spans.Add(new Span { Text = value as string ?? string.Empty, FontAttributes = FontAttributes.Bold });
            return formatted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// True when the value is not null.
    /// </summary>
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A questionnaire row: its name, and under it the unlock date while it is locked.
    /// </summary>
    public class QuestionnaryNameFormmatedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formatted = new FormattedString();
            if (value is SurveyDetailResModel survey)
            {
                formatted.Spans.Add(new Span { Text = survey.Name });
                if (!survey.IsUnlocked)
                    formatted.Spans.Add(new Span { Text = "\n" + survey.UnlockDate.ToLocalTime().ToString("d"), FontSize = 12 });
            }
            return formatted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
