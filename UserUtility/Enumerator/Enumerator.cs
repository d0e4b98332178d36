namespace UserUtility.Enumerator
{
    public class Enumerator
    {
        /// <summary>
        /// Where a ButtonItemControl puts its image with respect to its label.
        /// </summary>
        public enum PosizioneImageLabel
        {
            SoloTesto,
            NessunaImmagineLabel,
            SolaImmagine,
            Sinistra,
            Left,
            PrimaDellaLabel,
            SopraTesto
        }
    }
}
