/*
 * Turns a true selected flag into the ListBackgroundSelected app resource and anything else, null
 * included, into ListBackground. Converting back is not supported, so the converter suits one-way
 * bindings only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrabeTor.UI.Converters
{
    /// <summary>
    /// A row's selected flag to its background colour.
    /// </summary>
    public class SelectedItemColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Application.Current.Resources[value is bool selected && selected ? "ListBackgroundSelected" : "ListBackground"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
