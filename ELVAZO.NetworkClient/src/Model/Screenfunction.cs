namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Eine Funktion eines Bildschirms oder ein Popup eines Containers.
    /// </summary>
    public class Screenfunction
    {
        public string Name { get; set; }

        public string Text { get; set; }
    }
}
