namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Die Darstellungskonfiguration des Clients.
    /// </summary>
    public class ConfigPresentation
    {
    }
}
