using System.Drawing;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Hilfe zu einem Bild anzeigen.
    /// </summary>
    public class ImageHelpAction : ScreenAction
    {
        public ScreenImage ScreenImage { get; set; }

        /// <summary>
        /// Die Grösse, in der das Bild angezeigt wird.
        /// </summary>
        public Size DisplaySize { get; set; }

        /// <summary>
        /// Der Massstab der Anzeige, z.B. 0.5 für 50%.
        /// </summary>
        public double Skalierung { get; set; }
    }
}
