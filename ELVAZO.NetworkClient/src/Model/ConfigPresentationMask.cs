namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Die Darstellungskonfiguration einer Maske.
    /// </summary>
    public class ConfigPresentationMask
    {
    }
}
