using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Eine Liste von Datensätzen mit den Popup-Funktionen, die auf einen Satz angewendet werden können.
    /// </summary>
    public class ScreenContainer : ScreenElement
    {
        public List<ScreenRecord> Records { get; set; }

        public List<Screenfunction> Popups { get; set; }

        /// <summary>
        /// Die zuletzt gewählte Popup-Funktion.
        /// </summary>
        public Screenfunction DefaultPopup { get; set; }

        public ScreenContainer()
        {
            Records = new List<ScreenRecord>();
            Popups = new List<Screenfunction>();
        }
    }
}
