/*
 * Every test fills the per-instance fields, calls Run once or twice, and then asserts on the lines
 * the scripted server read, on the events list where each handler writes a short tag, and on
 * fields such as error, shownScreen and acceptedChars. Screen requests take their answers from the
 * actions queue in order, while messages are answered with Yes without touching the queue. xUnit
 * builds a new instance for each test, so all queues, lists and the writer start empty, but a test
 * that calls Run twice keeps them across both runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Stubs;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    /// <summary>
    /// Each test runs a session of the adapter on its own thread against the server stand-in's
    /// script player and checks what the server received and what the events brought.
    /// </summary>
    public class DUCPAdapterTests
    {
        /// <summary>
        /// These credentials appear in the expected LOGIN line; ConfigClient is set later by Run,
        /// once the port is known.
        /// </summary>
        private readonly SessionData session = new SessionData { UserName = "meier", Password = "geheim" };
        /// <summary>
        /// One action is dequeued per screen shown; an empty queue makes Dequeue throw on the
        /// session thread, and that exception lands in error.
        /// </summary>
        private readonly Queue<ScreenAction> actions = new Queue<ScreenAction>();
        /// <summary>
        /// Each BinaryFileRequested takes the next stream, and a queued null tests the case where
        /// no file is given.
        /// </summary>
        private readonly Queue<Stream> requestedFiles = new Queue<Stream>();
        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Collects every line Play prints and is never cleared, so a second Run in the same test
        /// also sees the first run's lines.
        /// </summary>
        private readonly StringWriter received = new StringWriter();
        /// <summary>
        /// The script step that follows the read LOGIN line; tests change it to announce PRESENTS,
        /// to refuse the login or to close before any reply.
        /// </summary>
        private string loginReply = "> OK";
        private bool[] acceptedChars;
        private ScreenStructure shownScreen;
        /// <summary>
        /// Milliseconds the screen handler sleeps before answering, so the connection can drop
        /// while a screen is shown.
        /// </summary>
        private int screenDelay;
        private Exception error;

        /// <summary>
        /// Logs in, plays the script and ends the session with END (unless end is false); returns
        /// the lines the server received after the login.
        /// </summary>
        private string[] Run(bool end, params string[] script)
        {
            // Port 0 lets the operating system choose a free port, which is read back from
            // LocalEndpoint for the client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            session.ConfigClient = new ConfigClient { ServerAddress = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port };

            INetworkClientAdapter adapter = new DUCPAdapter.DUCPAdapter();
            adapter.LoggedOn += (s, e) => events.Add("LoggedOn");
            // With a message set, its text is recorded; otherwise "SHW " and the mask name are
            // recorded, which for a menu is just "SHW ".
            adapter.RequestScreenEvent += (s, e) =>
            {
                shownScreen = e.SessionData.Screens.LastOrDefault();
                events.Add(e.SessionData.Message?.Text ?? "SHW " + shownScreen.MaskName);
                if (e.SessionData.Message == null)
                    Thread.Sleep(screenDelay);
                // Messages never consume a queued action: each is answered with Yes.
                e.Action = e.SessionData.Message != null ? new MessageAction { Answer = MessageAnswer.Yes } : actions.Dequeue();
            };
            adapter.ShowStatusEvent += (s, e) => events.Add("STA");
            adapter.ExecuteCommand += (s, e) => events.Add("EXE " + e.SessionData.Command);
            adapter.ClearRememberedLogin += (s, e) => events.Add("CRL");
            adapter.PolicyReceived += (s, e) => events.Add("POL " + e.SessionData.Policy);
            adapter.ReplaceVars += (s, e) => e.TargetString = e.SourceString;
            adapter.FileDownloadStarted += (s, e) => events.Add("FDS " + e.SessionData.DownloadFileName);
            adapter.FileDownloadRecordReceived += (s, e) => events.Add("FDR " + e.SessionData.DownloadRecord);
            adapter.FileDownloadCompleted += (s, e) => events.Add("FDC " + e.FileDownloadParameter);
            adapter.BinaryFileLoaded += (s, e) => events.Add("BIN " + e.FileName + " " + Encoding.Default.GetString(e.Data));
            // A test that plays BFR must queue one stream, or null, per request.
            adapter.BinaryFileRequested += (s, e) => e.BinaryStream = requestedFiles.Dequeue();
            adapter.InvalidCharSetEvent += (s, e) => acceptedChars = e.AcceptedChars;
            // The ContainerSize test expects this 7 to go out as 007.
            adapter.ContainerSizeRequestedEvent += (s, e) => e.ContainerSize = 7;

            var thread = new Thread(() =>
            {
                try
                {
                    adapter.RunTerminalServerSession(session);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.Start();
            // Play blocks this thread until the script is done: it first reads the LOGIN line and
            // plays loginReply, and it appends END only when end is true.
            ElvazoServer.Play(listener, new[] { "<", loginReply }.Concat(script).Concat(end ? new[] { "> END" } : new string[0]), received);
            listener.Stop();
            // A session that has not ended within 10 seconds fails the test instead of hanging it.
            Assert.True(thread.Join(10000));
            // Skip(1) drops the LOGIN line, so only the lines sent after logging in are returned,
            // in Play's "< " form with TAB shown as \t.
            return received.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
        }

        /// <summary>
        /// A screen of program VERKAUF, mask MASKE1, close flag 1, with the field KUNDNR holding 42
        /// and the function F03; SHW makes the client show it.
        /// </summary>
        private static readonly string[] Screen = { "> SCR\tVERKAUF\tMASKE1\t1", "> FLD\tKUNDNR\tKunde\t42", "> FKT\tF03\tSpeichern", "> SHW" };

        [Fact]
        public void Login_SendsLicenseKeyAndEndsOnEnd()
        {
            // Without script steps after the login, END follows at once and the client sends
            // nothing more.
            Assert.Empty(Run(true));

            // The first received line is LOGIN with user, password and the adapter's license key,
            // separated by TAB.
            Assert.Equal("< LOGIN\\tmeier\\tgeheim\\t" + new DUCPAdapter.DUCPAdapter().GetLicenseKey(), received.ToString().Split('\r', '\n')[0]);
            Assert.Equal(20, session.LoginLicenseKey.Length);
            Assert.Equal(new[] { "LoggedOn" }, events);
            Assert.True(session.Terminating);
            Assert.Null(error);

            // An ERR reply ends the session with a LoginFailedException whose message is the text
            // after the TAB.
            loginReply = "> ERR\tFalsches Passwort";
            Run(false);
            Assert.Equal("Falsches Passwort", Assert.IsType<LoginFailedException>(error).Message);
        }

        [Fact]
        public void Screen_AnsweredWithEnterFunctionRecordAndContainer()
        {
            session.Settings["Sprache"] = "DE";
            var function = new Screenfunction { Name = "F03" };
            var popup = new Screenfunction { Name = "OPT2", Text = "Ändern" };
            actions.Enqueue(new EnterAction());
            actions.Enqueue(new FunctionAction { ChosenFunction = function });
            actions.Enqueue(new RecordAction { ChosenRecord = new ScreenRecord { Key = "K1" }, ChosenPopup = popup, Markierung = RecordMarking.Marked, RecordCount = 1 });
            actions.Enqueue(new ContainerAction { ActionType = ContainerActionType.FORWARD });

            // Each SHW is followed by three reads: the SET line from Settings, the field value and
            // the answer line.
            var lines = Run(true, Screen.Concat(new[] { "<", "<", "<", "> SHW", "<", "<", "<", "> CON\tLISTE", "> REC\tK1\tErster", "> CEND", "> SHW", "<", "<", "<", "> SHW", "<", "<", "<" }).ToArray());

            // Enter goes out as FKT 0000, a function by its name, a record as REC with key, popup
            // name and two numbers, and FORWARD as FKT NEXT.
            Assert.Equal(new[]
            {
                "< SET\\tSprache\\tDE", "< FLD\\tKUNDNR\\t42", "< FKT\\t0000",
                "< SET\\tSprache\\tDE", "< FLD\\tKUNDNR\\t42", "< FKT\\tF03",
                "< SET\\tSprache\\tDE", "< FLD\\tKUNDNR\\t42", "< REC\\tK1\\tOPT2\\t1\\t1",
                "< SET\\tSprache\\tDE", "< FLD\\tKUNDNR\\t42", "< FKT\\tNEXT"
            }, lines);
            // Elements[1] is the container LISTE, which follows the field; the chosen popup
            // becomes its DefaultPopup.
            Assert.Same(popup, ((ScreenContainer)shownScreen.Elements[1]).DefaultPopup);
        }

        [Fact]
        public void Screen_ExitRefusedWhereItCannotCloseAndExsdOnShutdown()
        {
            session.Settings["Sprache"] = "DE";
            actions.Enqueue(new ExitAction());
            actions.Enqueue(new ExitAction { SystemIsShuttingdown = true });
            actions.Enqueue(new ExitAction());

            // MASKE1 has close flag 0: the plain exit is refused with a message and nothing is
            // sent, while the shutdown exit still goes out as EXSD; MASKE2 has flag 1 and its exit
            // goes out as EXIT.
            var lines = Run(true, "> SCR\tVERKAUF\tMASKE1\t0", "> SHW", "<", "<", "> SCR\tVERKAUF\tMASKE2\t1", "> SHW", "<", "<");

            Assert.Equal(new[] { "< SET\\tSprache\\tDE", "< FKT\\tEXSD", "< SET\\tSprache\\tDE", "< FKT\\tEXIT" }, lines);
            // After the refusal message MASKE1 is shown again and takes the second queued action.
            Assert.Equal(new[] { "LoggedOn", "SHW MASKE1", "Dieses Fenster kann nicht geschlossen werden. Bitte setzen Sie die Verarbeitung mit EINGABE oder einer anderen Funktion fort.", "SHW MASKE1", "SHW MASKE2" }, events);
        }

        [Fact]
        public void Screen_SearchImageHelpCommandAndDirectEdit()
        {
            var field = new ScreenField { Name = "KUNDNR" };
            actions.Enqueue(new SearchAction { ScreenField = field });
            actions.Enqueue(new ImageHelpAction { ScreenImage = new ScreenImage { Name = "LOGO" } });
            actions.Enqueue(new ExecuteCommandAction { Command = "calc.exe" });
            actions.Enqueue(new DirectEditAction { ScreenField = field });

            // The direct edit's SRI is sent again, unasked, on the next SHW.
            var lines = Run(true, Screen.Concat(new[] { "<", "<", "> SHW", "<", "<", "> SHW", "<", "<" }).ToArray());

            // Search goes out as SRC and direct edit as SRI; image help and the command only lead
            // to the screen being shown again, and the third SHW raises no screen event.
            Assert.Equal(new[] { "< FLD\\tKUNDNR\\t42", "< SRC\\tKUNDNR", "< FLD\\tKUNDNR\\t42", "< SRI\\tKUNDNR", "< FLD\\tKUNDNR\\t42", "< SRI\\tKUNDNR" }, lines);
            Assert.StartsWith("Bild: LOGO", events[3]);
            Assert.Equal(new[] { "LoggedOn", "SHW MASKE1", "SHW MASKE1", events[3], "SHW MASKE1", "EXE calc.exe", "SHW MASKE1" }, events);
        }

        [Fact]
        public void Presents_RequestsClientThenMaskConfigurationBeforeTheScreen()
        {
            loginReply = "> OK\tPRESENTS";
            actions.Enqueue(new EnterAction());

            // With PRESENTS, the client asks before the first screen for the client configuration
            // (CCG with empty fields) and then for the mask's (CCG with program and mask), each
            // answered by CFG.
            var lines = Run(true, Screen.Concat(new[] { "<", "> CFG", "<", "> CFG", "<", "<" }).ToArray());

            Assert.Equal(new[] { "< CCG\\t\\t\\t\\t", "< CCG\\tVERKAUF\\tMASKE1\\t\\t", "< FLD\\tKUNDNR\\t42", "< FKT\\t0000" }, lines);
        }

        [Fact]
        public void CanvasScreen_IsRefusedWithExit()
        {
            // A canvas element makes the client answer EXIT without raising a screen event and
            // report it as a message.
            Assert.Equal(new[] { "< FKT\\tEXIT" }, Run(true, "> SCR\tGRAFIK\tMASKE1\t1", "> CNV\tZEICHNUNG", "> SHW", "<"));
            Assert.Equal(new[] { "LoggedOn", "Die grafische Formulargestaltung wird noch nicht unterstützt." }, events);
        }

        [Fact]
        public void ExternalApp_ServerPrefixGoesToServerOtherCommandsRunOnClient()
        {
            // The prefix "Server " is matched here with different capitals, and the rest of the
            // command line goes to the server as EXC.
            actions.Enqueue(new RecordAction { ChosenRecord = new ScreenRecord { Key = "K1" }, ChosenPopup = new ScreenfunctionExternalApp { Name = "OPT9", CommandLine = "Server CALL PGM1" } });
            // A command line without the prefix runs through ExecuteCommand on the client, and the
            // screen is shown again.
            actions.Enqueue(new FunctionAction { ChosenFunction = new ScreenfunctionExternalApp { Name = "F09", CommandLine = "notepad.exe" } });
            actions.Enqueue(new EnterAction());

            var lines = Run(true, Screen.Concat(new[] { "<", "> SHW", "<", "<" }).ToArray());

            Assert.Equal(new[] { "< EXC\\tCALL PGM1", "< FLD\\tKUNDNR\\t42", "< FKT\\t0000" }, lines);
            Assert.Equal(new[] { "LoggedOn", "SHW MASKE1", "SHW MASKE1", "EXE notepad.exe", "SHW MASKE1" }, events);
        }

        [Fact]
        public void MenuNotSupported_AcceptsOnlyExitAndAnswersNo()
        {
            actions.Enqueue(new EnterAction());
            actions.Enqueue(new ExitAction());

            // Enter only shows the menu again; exit ends it, and the client answers NO.
            Assert.Equal(new[] { "< NO" }, Run(true, "> MNU", "<"));
            Assert.Equal(new[] { "LoggedOn", "SHW ", "SHW " }, events);
        }

        [Fact]
        public void MessageBox_IsShownAndAnswered()
        {
            Assert.Equal(new[] { "< YES" }, Run(true, "> MSG\tMESSAGEBOX_RC\tFrage\tWirklich löschen?", "<"));
            Assert.Equal(new[] { "LoggedOn", "Wirklich löschen?" }, events);
        }

        [Fact]
        public void FieldHelp_ShowsTheHelpLineThenTheScreenAgain()
        {
            actions.Enqueue(new FieldHelpAction { ScreenField = new ScreenField { Name = "KUNDNR" } });
            actions.Enqueue(new EnterAction());

            // HLP asks for field help; the server's reply line is shown as a message before the
            // screen returns.
            var lines = Run(true, Screen.Concat(new[] { "<", "> Die Nummer des Kunden", "<", "<" }).ToArray());

            Assert.Equal(new[] { "< HLP\\tKUNDNR", "< FLD\\tKUNDNR\\t42", "< FKT\\t0000" }, lines);
            Assert.Equal(new[] { "LoggedOn", "SHW MASKE1", "Die Nummer des Kunden", "SHW MASKE1" }, events);
        }

        [Fact]
        public void LoadBinaryFile_ReadsLengthLineThenRawBytes()
        {
            var file = Path.GetTempFileName();
            // The CR inside the data checks that the body is read by its length and not as a line.
            File.WriteAllText(file, "PNG\rDATEN");
            actions.Enqueue(new LoadBinaryFileAction { FileName = "logo.png" });
            actions.Enqueue(new EnterAction());

            var lines = Run(true, Screen.Concat(new[] { "<", ">file " + file, "<", "<" }).ToArray());
            File.Delete(file);

            Assert.Equal(new[] { "< FIL\\tlogo.png", "< FLD\\tKUNDNR\\t42", "< FKT\\t0000" }, lines);
            Assert.Equal(new[] { "LoggedOn", "SHW MASKE1", "BIN logo.png PNG\rDATEN", "SHW MASKE1" }, events);
        }

        [Fact]
        public void BinaryFileRequested_SendsLengthLineAndBytes()
        {
            requestedFiles.Enqueue(new MemoryStream(Encoding.ASCII.GetBytes("Hallo")));
            requestedFiles.Enqueue(null);

            // The first request gets "Hallo", sent as a length line and bytes; the second gets
            // null, and only 0 goes back.
            Assert.Equal(new[] { "<bin Hallo", "< 0" }, Run(true, "> BFR\tbrief.txt\t0", "<bin", "> BFR\tleer.txt\t1", "<"));
        }

        [Fact]
        public void CharSet_IsSentAndItsEchoChecked()
        {
            // 0xE0 characters from space upwards, that is 0x20 through 0xFF.
            var charSet = new string(Enumerable.Range(0x20, 0xe0).Select(x => (char)x).ToArray());

            // The echo replaces A with ?, so A counts as not accepted, while B, LF and CR are
            // accepted and TAB is not.
            var lines = Run(true, "> CHR", "<", "> CHS\t" + charSet.Replace('A', '?'));

            Assert.Equal("< " + charSet, lines.Single());
            Assert.True(acceptedChars['B'] && acceptedChars[10] && acceptedChars[13]);
            Assert.False(acceptedChars['A'] || acceptedChars[9]);
        }

        [Fact]
        public void ContainerSize_IsSentWithThreeDigits()
        {
            Assert.Equal(new[] { "< 007" }, Run(true, "> CTS", "<"));
        }

        [Fact]
        public void ServerNotices_RaiseTheirEvents()
        {
            // These notices need no answer: nothing is read, and only events are raised.
            Assert.Empty(Run(true, "> EXE\tcalc.exe", "> CRL", "> POL\t<AppLockerPolicy />", "> STA"));
            Assert.Equal(new[] { "LoggedOn", "EXE calc.exe", "CRL", "POL <AppLockerPolicy />", "STA" }, events);
        }

        [Fact]
        public void FileDownload_RaisesStartRecordAndCompleted()
        {
            Assert.Empty(Run(true, "> FDS\tartikel.txt", "> FDR\tA-17;Schraube", "> FDR\tB-2;Mutter", "> FDC\tOK"));
            Assert.Equal(new[] { "LoggedOn", "FDS artikel.txt", "FDR A-17;Schraube", "FDR B-2;Mutter", "FDC OK" }, events);
        }

        [Fact]
        public void ServerClosingConnection_ShowsConnectionLostMessage()
        {
            // Without END the server closes after the login reply; the client reports the lost
            // connection as a message and returns without throwing.
            Run(false);

            Assert.Equal(new[] { "LoggedOn", "Die Verbindung zum Server wurde unterbrochen. Der Client wird beendet." }, events);
            Assert.Null(error);

            // Closed before the login reply's CR.
            events.Clear();
            // Play treats an empty step as a comment, so the connection closes before any login
            // reply and no LoggedOn is raised.
            loginReply = "";
            Run(false);
            Assert.Equal(new[] { "Die Verbindung zum Server wurde unterbrochen. Der Client wird beendet." }, events);
            Assert.Null(error);
        }

        [Fact]
        public void WatchDog_EndsSessionWhenConnectionDropsWhileScreenIsShown()
        {
            // The handler sleeps 5 s while the server, playing no END, closes the connection, so
            // the watchdog's message is reported instead of the usual one.
            screenDelay = 5000;
            Run(false, Screen);

            Assert.Equal(new[] { "LoggedOn", "SHW MASKE1", "Der Überwachungsjob hat festgestellt, dass die Verbindung zum Server unterbrochen wurde. Der Client wird beendet." }, events);
            Assert.Null(error);
        }
    }
}
