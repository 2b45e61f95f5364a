/*
 * Maps a bool to one of two configurable values for XAML bindings, and back; the two subclasses
 * only fix T. Both values start as default(T) until they are set.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Garsalin.Xrm.Silverlight
{
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return FalseValue;
            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only when the value equals TrueValue; null and every other value give
            // false.
            return value != null ? value.Equals(TrueValue) : false;
        }
    }

    public class BoolToVisibilityConverter : BoolToValueConverter<Visibility> { }

    public class InvertBoolConverter : BoolToValueConverter<bool> { }
}
