namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Begleitet den Abbruch des DUCP-Threads durch den Watchdog, damit die Sitzung ihn von anderen
    /// Abbrüchen unterscheiden kann.
    /// </summary>
    internal class WatchDogNotifyObject
    {
    }
}
