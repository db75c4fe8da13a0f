/*
 * Value converters for the expense views that turn dates into short-date text, text into
 * visibility, statuses into colours, bytes into images, and booleans into their opposite. Each
 * ConvertBack throws NotSupportedException, except InvertBooleanConverter, which negates in both
 * directions.
 */
using System.Globalization;
using BraleTec.Services;
using GartaRio.Model;

namespace BraleTec.Converters
{
    /// <summary>
    /// An expense date (text as stored, or DateTime) as a short date of the current culture.
    /// </summary>
    public class DateConverter : IValueConverter
    {
        /// <summary>
        /// Null becomes empty text. A value that is not a DateTime is turned into text and parsed
        /// with ExpensesService.ParseDate. Format "d" is the binding culture's short date pattern,
        /// so the same day reads month-first in en-US and day-first in de-DE.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? string.Empty : (value is DateTime d ? d : ExpensesService.ParseDate(value.ToString())).ToString("d", culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Visible when the text is not empty.
    /// </summary>
    public class StringToVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Values that are not strings count as empty and give false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class ExpenseStatusToColorConverter : IValueConverter
    {
        /// <summary>
        /// Statuses not listed here, null, and values of other types all fall through to LightGray.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
        {
            ExpenseStatus.Approved => Colors.Green,
            ExpenseStatus.Refused => Colors.Red,
            ExpenseStatus.Waiting => Colors.Orange,
            ExpenseStatus.Offline => Colors.Gray,
            _ => Colors.LightGray
        };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// The stream factory wraps the same array each time the image loads; a value that is not a
        /// byte array gives no image.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is byte[] bytes ? ImageSource.FromStream(() => new MemoryStream(bytes)) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class InvertBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true gives false; false, null and any value that is not a bool give true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);
    }
}
