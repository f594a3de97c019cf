namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Eingabe bestätigen (FKT 0000).
    /// </summary>
    public class EnterAction : ScreenAction
    {
    }
}
