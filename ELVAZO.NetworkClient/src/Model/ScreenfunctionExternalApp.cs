namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Eine Funktion, die ein Programm aufruft. Beginnt die Befehlszeile mit "SERVER ", geht der
    /// Rest an den Server.
    /// </summary>
    public class ScreenfunctionExternalApp : Screenfunction
    {
        public string CommandLine { get; set; }
    }
}
