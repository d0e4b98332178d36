namespace UserUtility.Utility
{
    public static class Enumeration
    {
        /// <summary>
        /// State of an OnOffButtonControl; the two pairs of names are the same two values.
        /// </summary>
        public enum Stato
        {
            Spento = 0,
            Acceso = 1,
            NonAttivo = 0,
            Attivo = 1
        }

        /// <summary>
        /// The button pressed in a MessageBoxWindow; OK counts as Yes, closing the window as No.
        /// </summary>
        public enum MessageBoxResponse
        {
            Yes,
            No
        }
    }
}
