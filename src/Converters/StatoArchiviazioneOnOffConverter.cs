using PrileLix.FatturazioneElettronica.Common.Enums;
using System;
using System.Globalization;
using System.Windows.Data;
using static UserUtility.Utility.Enumeration;

namespace PrileLix.ObbeRex.Converters
{
    public class StatoArchiviazioneOnOffConverter : IValueConverter
    {
        /// <summary>
        /// The on/off button of a received invoice is on when the invoice is archived.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (StatoArchiviazioneEnum)value == StatoArchiviazioneEnum.Archiviata ? Stato.Acceso : Stato.Spento;
        }

        /// <summary>
        /// Switching it on archives the invoice, off leaves it to archive.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Stato)value == Stato.Acceso ? StatoArchiviazioneEnum.Archiviata : StatoArchiviazioneEnum.DaArchiviare;
        }
    }
}
