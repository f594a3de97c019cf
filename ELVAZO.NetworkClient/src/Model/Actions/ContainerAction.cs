using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Im Container vor- oder zurückblättern.
    /// </summary>
    public class ContainerAction : ScreenAction
    {
        public ContainerActionType ActionType { get; set; }
    }
}
