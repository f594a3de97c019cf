namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Ein Bild auf dem Bildschirm.
    /// </summary>
    public class ScreenImage : ScreenElement
    {
        /// <summary>
        /// True, wenn das Bild auf dem Server (IFS) liegt, sonst im Netzwerk (Multimedia).
        /// </summary>
        public bool IfsImage { get; set; }

        /// <summary>
        /// Nie null; Data bleibt null, bis das Bild geladen ist.
        /// </summary>
        public ImageData Image { get; set; }

        public ScreenImage()
        {
            Image = new ImageData();
        }

        public class ImageData
        {
            public System.Drawing.Image Data { get; set; }
        }
    }
}
