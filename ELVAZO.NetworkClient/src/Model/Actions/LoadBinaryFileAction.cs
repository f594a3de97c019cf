namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Eine Datei vom Server laden (FIL).
    /// </summary>
    public class LoadBinaryFileAction : ScreenAction
    {
        public string FileName { get; set; }
    }
}
