namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Ein Element eines Bildschirms.
    /// </summary>
    public abstract class ScreenElement
    {
        public string Name { get; set; }
    }
}
