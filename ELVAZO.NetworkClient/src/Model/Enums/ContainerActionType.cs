namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Blättern in einem Container.
    /// </summary>
    public enum ContainerActionType
    {
        FORWARD,
        BACKWARD
    }
}
