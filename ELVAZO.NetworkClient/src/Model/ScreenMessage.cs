using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Eine Meldung an den Benutzer.
    /// </summary>
    public class ScreenMessage
    {
        public MessageType MessageType { get; set; }

        public string Title { get; set; }

        public string HeadingLine { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// HTML-Links zur Hilfe, bei <see cref="MessageType.LINK_OK"/>.
        /// </summary>
        public string Link { get; set; }

        public MessageButtons Buttons { get; set; }
    }
}
