/*
 * A single static call that passes the title, message, soloOk flag and icon to
 * MessageBoxWindow.Show and returns its MessageBoxResponse unchanged.
 */
using System.Windows;
using UserUtility.Windows;
using static UserUtility.Utility.Enumeration;

namespace UserUtility.Utility
{
    public static class General
    {
        /// <summary>
        /// Shows a MessageBoxWindow and returns the answer.
        /// </summary>
        public static MessageBoxResponse MessageBoxView(string titolo, string messaggio, bool soloOk, MessageBoxImage immagine)
        {
            return MessageBoxWindow.Show(titolo, messaggio, soloOk, immagine);
        }
    }
}
