namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Eine grafisch gestaltete Fläche; solche Bildschirme werden noch nicht unterstützt.
    /// </summary>
    public class ScreenCanvas : ScreenElement
    {
    }
}
