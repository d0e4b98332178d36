/*
 * A one-way WPF value converter that shows an SdiTipoNotificaAREnum value as its enum member name;
 * converting back always throws NotSupportedException.
 */
using PrileLix.FatturazioneElettronica.Common.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace PrileLix.ObbeRex.Converters
{
    public class StatoConverter : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing a null value throws here, so bindings must supply a set value.
            return ((SdiTipoNotificaAREnum)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
