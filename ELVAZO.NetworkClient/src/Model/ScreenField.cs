namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Ein Eingabefeld; sein Wert geht mit der Antwort an den Server zurück.
    /// </summary>
    public class ScreenField : ScreenElement
    {
        public string Description { get; set; }

        public string Value { get; set; }
    }
}
