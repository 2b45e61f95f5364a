/*
 * Shows one attribute of an Entity in a binding, with the converter parameter naming the
 * attribute; option-set values show their formatted text instead of the raw value.
 */
using System;
using System.Windows.Data;
using Garsalin.Xrm.Sdk;

namespace Garsalin.Xrm.Silverlight
{
    public class EntityAttributeValueConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var de = value as Entity;

            // Any exception is swallowed and yields null, including one from a null parameter
            // reaching ToString. A value that is not an Entity also yields null.
            try
            {
                if (de != null)
                {
                    var aval = de[parameter.ToString()];
                    var opt = aval as OptionSetValue;
                    if (opt != null)
                    {
                        string t;
                        de.FormattedValues.TryGetValue((string)parameter, out t);
                        return t;
                    }
                    else
                    {
                        return aval;
                    }
                }
            }
            catch { }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
