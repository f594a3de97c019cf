using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Die Antwort auf eine Meldung.
    /// </summary>
    public class MessageAction : ScreenAction
    {
        public MessageAnswer Answer { get; set; }
    }
}
