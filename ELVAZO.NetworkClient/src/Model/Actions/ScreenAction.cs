namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Die Aktion, mit der der Benutzer einen Bildschirm oder eine Meldung verlässt.
    /// </summary>
    public abstract class ScreenAction
    {
    }
}
