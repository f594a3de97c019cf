namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Ein Menü-Bildschirm.
    /// </summary>
    public class ScreenStructureMenu : ScreenStructure
    {
    }
}
