using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Ein Popup auf einen Datensatz eines Containers anwenden.
    /// </summary>
    public class RecordAction : ScreenAction
    {
        public ScreenRecord ChosenRecord { get; set; }

        public Screenfunction ChosenPopup { get; set; }

        public RecordMarking Markierung { get; set; }

        /// <summary>
        /// Die Anzahl der gewählten Datensätze.
        /// </summary>
        public int RecordCount { get; set; }
    }
}
