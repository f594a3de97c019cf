/*
 * Runs one console session against the server. The four arguments become a SessionData, every
 * adapter event gets a handler, and the adapter's session loop runs on a second thread that Main
 * joins. A screen request with a pending message is acknowledged with Ok; otherwise the newest
 * screen is printed and the action typed at the console is returned through the event. An
 * exception thrown by the session is stored on that thread and becomes exit code 1 after the join,
 * and a normal end returns 0.
 */
using System;
using System.Linq;
using System.Threading;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Examples
{
    /// <summary>
    /// Führt eine Sitzung mit dem ELVAZO-Server auf der Konsole: DUCPAdapterExample HOST PORT USER PASSWORD.
    /// Bildschirme werden mit der eingegebenen Aktion beantwortet: enter, exit oder der Name einer Funktion.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Anything but exactly four arguments prints the usage and returns 1 before any
            // connection is tried.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Aufruf: DUCPAdapterExample HOST PORT USER PASSWORD");
                return 1;
            }

            // int.Parse runs here on the main thread, outside the try below, so a non-numeric port
            // is not turned into exit code 1 the way session errors are.
            SessionData sessionData = new SessionData
            {
                ConfigClient = new ConfigClient { ServerAddress = args[0], Port = int.Parse(args[1]) },
                UserName = args[2],
                Password = args[3]
            };

            // Der Adapter löst jedes Ereignis ohne Prüfung aus: alle müssen abonniert sein.
            INetworkClientAdapter adapter = new DUCPAdapter.DUCPAdapter();
            adapter.LoggedOn += (s, e) => Console.WriteLine("Angemeldet.");
            // A set Message takes precedence; without one the last entry of Screens, the current
            // screen, is printed and the chosen action goes back in e.Action.
            adapter.RequestScreenEvent += (s, e) => e.Action = e.SessionData.Message != null ? ShowMessage(e.SessionData.Message) : ShowScreen(e.SessionData.Screens.Last());
            adapter.ShowStatusEvent += (s, e) => Console.WriteLine("Status angefordert.");
            adapter.ExecuteCommand += (s, e) => Console.WriteLine("Befehl: " + e.SessionData.Command);
            adapter.ClearRememberedLogin += (s, e) => Console.WriteLine("Gespeicherte Anmeldung löschen.");
            adapter.PolicyReceived += (s, e) => Console.WriteLine("Sicherheitsanweisungen: " + e.SessionData.Policy);
            // Variables are passed through unchanged: the target string is the source string.
            adapter.ReplaceVars += (s, e) => e.TargetString = e.SourceString;
            adapter.FileDownloadStarted += (s, e) => Console.WriteLine("Download: " + e.SessionData.DownloadFileName);
            adapter.FileDownloadRecordReceived += (s, e) => Console.WriteLine("Datensatz: " + e.SessionData.DownloadRecord);
            adapter.FileDownloadCompleted += (s, e) => Console.WriteLine("Download beendet: " + e.FileDownloadParameter);
            adapter.BinaryFileLoaded += (s, e) => Console.WriteLine("Datei geladen: {0} ({1} Bytes)", e.FileName, e.Data.Length);
            adapter.BinaryFileRequested += (s, e) => Console.WriteLine("Datei angefordert: {0}, keine gesendet.", e.FileName);
            // Counts the true entries of AcceptedChars, which are the characters reported as
            // accepted.
            adapter.InvalidCharSetEvent += (s, e) => Console.WriteLine("Unverändert übertragene Zeichen: " + e.AcceptedChars.Count(x => x));
            // Every container size request is answered with 20 records.
            adapter.ContainerSizeRequestedEvent += (s, e) => e.ContainerSize = 20;

            // Eigener Thread: der Watchdog bricht ihn ab, wenn die Verbindung abreisst.
            Exception error = null;
            // error is captured by the lambda; only the session thread writes it, and Main reads
            // it only after Join has returned.
            Thread session = new Thread(() =>
            {
                try
                {
                    adapter.RunTerminalServerSession(sessionData);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            session.Start();
            // Join blocks until RunTerminalServerSession returns or throws, so Main ends only
            // after the session has ended.
            session.Join();

            if (error != null)
            {
                // Only the exception's message is printed, without its type or stack trace.
                Console.Error.WriteLine("Fehler: " + error.Message);
                return 1;
            }
            Console.WriteLine("Sitzung beendet.");
            return 0;
        }

        /// <summary>
        /// Every message is answered with Ok, whatever its type or buttons.
        /// </summary>
        private static ScreenAction ShowMessage(ScreenMessage message)
        {
            Console.WriteLine("Meldung {0}: {1} {2}", message.MessageType, message.Title, message.Text);
            return new MessageAction { Answer = MessageAnswer.Ok };
        }

        /// <summary>
        /// Prints the fields, then the records of all containers, then the functions, and asks
        /// again until the input maps to an action.
        /// </summary>
        private static ScreenAction ShowScreen(ScreenStructure screen)
        {
            Console.WriteLine("Bildschirm {0} {1}", screen.ProgramName, screen.MaskName);
            // OfType keeps only the ScreenField elements, in the order the server sent them.
            foreach (ScreenField field in screen.Elements.OfType<ScreenField>())
            {
                Console.WriteLine("  {0} ({1}): {2}", field.Name, field.Description, field.Value);
            }
            // SelectMany flattens the records of all containers on the screen into one sequence.
            foreach (ScreenRecord record in screen.Elements.OfType<ScreenContainer>().SelectMany(x => x.Records))
            {
                Console.WriteLine("  [{0}] {1}", record.Key, record.Text);
            }
            foreach (Screenfunction function in screen.Functions)
            {
                Console.WriteLine("  {0}: {1}", function.Name, function.Text);
            }

            // Unknown input just repeats the prompt; the loop is left only through one of the
            // returns.
            while (true)
            {
                Console.Write("Aktion (enter, exit oder Funktion): ");
                string input = Console.ReadLine();
                // Ende der Eingabe: wie beim Herunterfahren des Systems beenden.
                if (input == null)
                    return new ExitAction { SystemIsShuttingdown = true };
                // The comparison is exact and case-sensitive, so "Exit" is looked up as a function
                // name.
                if (input == "exit")
                    return new ExitAction();
                if (input == "enter")
                    return new EnterAction();
                // If several functions share the typed name, FirstOrDefault picks the first in
                // list order.
                Screenfunction chosen = screen.Functions.FirstOrDefault(x => x.Name == input);
                if (chosen != null)
                    return new FunctionAction { ChosenFunction = chosen };
            }
        }
    }
}
