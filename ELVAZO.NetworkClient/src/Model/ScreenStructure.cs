using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Ein Bildschirm (Maske) eines Programms auf dem Server.
    /// </summary>
    public class ScreenStructure
    {
        public string ProgramName { get; set; }

        public string MaskName { get; set; }

        /// <summary>
        /// False, wenn der Bildschirm nicht mit EXIT geschlossen werden darf.
        /// </summary>
        public bool CanClose { get; set; }

        public Position Position { get; set; }

        public ScreenElementList Elements { get; set; }

        public List<Screenfunction> Functions { get; set; }

        /// <summary>
        /// Null, bis die Darstellungskonfiguration der Maske angefordert wurde.
        /// </summary>
        public ConfigPresentationMask MaskPresentationConfig { get; set; }

        public ScreenStructure()
        {
            Elements = new ScreenElementList();
            Functions = new List<Screenfunction>();
        }
    }
}
