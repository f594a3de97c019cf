namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Ein Datensatz eines Containers.
    /// </summary>
    public class ScreenRecord
    {
        public string Key { get; set; }

        public string Text { get; set; }
    }
}
