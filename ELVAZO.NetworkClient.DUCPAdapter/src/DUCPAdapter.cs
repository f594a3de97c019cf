/*
 * Runs one client session over a TCP connection to a line-based server: it connects, sends a login
 * line, then reads the server's stream byte by byte, turning CR-terminated lines into server
 * actions through ProtocolParser. DoServerAction reacts to each action by raising the adapter's
 * events, so the host UI can show screens or messages. ComposeScreenAnswer turns the user's chosen
 * screen action into answer lines, which RunTerminalServerSession writes back. Some answers switch
 * the reader into a simple-line or binary mode whose reply goes to a callback, and some queue
 * answers that are sent automatically for a later action of a given type. A background watchdog
 * thread polls the socket while actions are handled locally and aborts the session thread when the
 * connection has dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using ELVAZO.NetworkClient.Model;
using System.IO;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.DUCPAdapter.ServerActions;
using System.Threading;
using ELVAZO.NetworkClient.Model.Enums;


namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Der DUCP (ELVAZO UDP/Universal ELVAZO Communications Protocol) ist das erste von mehreren Kommunikationsprotokollen zwischen ELVAZO-Server und irgendeinem Client.
    /// </summary>
    /// <remarks>Derzeit verwendet der DUCP das TCP/IP-Protokoll für die folgenden Aufgaben:
    /// <list type="bullet">
    /// <item>Der Client kann sich mit einem Benutzernamen und Passwort am Server anmelden.</item>
    /// <item>Der Client kann einfache Textdateien vom Server runterladen.</item>
    /// </list>
    /// </remarks>
    public class DUCPAdapter : INetworkClientAdapter
    {
        #region Stored ServerAnswerData
        /// <summary>
        /// Automatic answers keyed by the server action type they answer; each key holds a FIFO of
        /// answer lists, and one list is used up per matching action.
        /// </summary>
        private Dictionary<Type, Queue<List<ServerAnswer>>> storedServerAnswers = new Dictionary<Type, Queue<List<ServerAnswer>>>();
        #endregion

        #region AnswerMode
        /// <summary>
        /// Decides how the main loop reads the next bytes: ScreenAnswer feeds lines to
        /// ProtocolParser, while SimpleLine and Binary hand one reply to answerCallback and then
        /// fall back to ScreenAnswer.
        /// </summary>
        private AnswerMode answerMode = AnswerMode.ScreenAnswer;
        /// <summary>
        /// Payload length of a binary reply; -1 until the length line has been read.
        /// </summary>
        private Int64 estimatedSize = -1;
        #endregion

        #region AutoAnswerCallback
        private AnswerCallbackDelegate answerCallback = null;
        /// <summary>
        /// Callbacks get either a text line (simple-line mode) or the payload bytes (binary mode),
        /// with the other argument null, and return the action the main loop handles next.
        /// </summary>
        private delegate ServerAction AnswerCallbackDelegate(SessionData sessionData, object customData, string simpleLine, byte[] data);
        /// <summary>
        /// Passed unchanged to answerCallback; holds the help field or the file name set by
        /// ComposeScreenAnswer.
        /// </summary>
        private object customData = null;
        #endregion

        #region LastServerAction
        private ServerAction lastServerAction = null;
        #endregion

        #region DUCP Thread
        private Thread ducpThread = null;
        #endregion

        #region WatchDog
        /// <summary>
        /// Set when the session ends on any path; it wakes the watchdog from its three-second wait
        /// and stops it.
        /// </summary>
        private ManualResetEventSlim watchdogStopper = new ManualResetEventSlim(false);
        #endregion

        #region InvalidCharSetEvent
        /// <summary>
        /// Event, das eintritt, wenn der Client eine Charset-Liste vom Server erhält. Anhand den darin enthaltenen Charset-Nummern kann der Client entscheiden,
        /// ob seine Besonderheiten korrekt angezeigt werden.
        /// </summary>
        public event System.EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent;
        #endregion

        #region ContainerSizeRequestedEvent
        /// <summary>
        /// Event, das eintritt, wenn der Client eine ContainerSize-Request vom Server erhält. Anhand den übermittelten Schlüssel- ud Luftwerten kann der Client
        /// abschätzen, wieviele Zeilen in einem Container in Normalgrösse angezeigt werden können.
        /// </summary>
        public event System.EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent;
        #endregion

        #region RequestScreenEvent
        /// <summary>
        /// Event, das eintritt, wenn der Client die Verarbeitung der gesendeten SessionDaten übernimmt
        /// </summary>
        public event System.EventHandler<RequestScreenEventArgs> RequestScreenEvent;
        #endregion

        #region ShowStatusEvent
        /// <summary>
        /// Event, das eintritt, wenn der Client vom Server das periodische Signal empfängt, den aktuellen Status anzuzeigen.
        /// </summary>
        public event System.EventHandler<NetworkClientEventArgs> ShowStatusEvent;
        #endregion

        #region LoggedOn
        /// <summary>
        /// Event, das eintritt, wenn der Client vom Server erfolgreich am System angemeldet wurde.
        /// </summary>
        public event System.EventHandler<NetworkClientEventArgs> LoggedOn;
        #endregion

        #region ExecuteCommandEvent
        /// <summary>
        /// Event, das eintritt, wenn der Client einen Befehl ausführen soll.
        /// </summary>
        public event System.EventHandler<NetworkClientEventArgs> ExecuteCommand;
        #endregion

        #region ClearRememberedLoginEvent
        /// <summary>
        /// Event, das eintritt, wenn der Client eine gespeicherte Anmeldung löschen soll
        /// </summary>
        public event System.EventHandler<NetworkClientEventArgs> ClearRememberedLogin;
        #endregion

        #region PolicyReceived
        /// <summary>
        /// Event, das eintritt, wenn der Client Sicherheitsanweisungen erhält (AppLocker XML), diese sollen jedoch auch bearbeitet werden wollen.
        /// </summary>
        public event System.EventHandler<NetworkClientEventArgs> PolicyReceived;
        #endregion

        #region ReplaceVars Event
        /// <summary>
        /// Event, das eintritt, wenn der Replace-Algorythmus angerufen wird.
        /// </summary>
        public event System.EventHandler<ReplaceVarsEventArgs> ReplaceVars;
        #endregion

        #region FileDownloadStarted
        /// <summary>
        /// Event, das eintritt, wenn der Client vom Server informiert wird, dass ein Dateidownload beginnt.
        /// </summary>
        public event System.EventHandler<NetworkClientEventArgs> FileDownloadStarted;
        #endregion

        #region FileDownloadRecordReceived
        /// <summary>
        /// Event, das eintritt, wenn der Client einen Datensatz des Dateidownloads empfängt.
        /// </summary>
        public event System.EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived;
        #endregion

        #region FileDownloadCompleted
        /// <summary>
        /// Event, das eintritt, wenn der Client vom Server informiert wird, dass ein Dateidownload zu Ende ging.
        /// </summary>
        public event System.EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;
        #endregion

        #region BinaryFileLoaded Event
        /// <summary>
        /// Event, das eintritt, wenn der Client die vom Server angefordert Binärdatei komplett runtergeladen hat.
        /// </summary>
        public event System.EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded;
        #endregion

        #region BinaryFileRequested Event
        /// <summary>
        /// Event, das eintritt, wenn der Client die eine Binärdatei vom Server anfordert.
        /// </summary>
        public event System.EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested;
        #endregion

        #region private static Logger logger
        static IElvazoClientLog logger = ElvazoClientLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Shared with the watchdog thread, which polls its socket.
        /// </summary>
        TcpClient tcpSocket = null;


        #region Predicates
        /// <summary>
        /// Used to find a canvas or the first container among a screen's elements.
        /// </summary>
        static System.Predicate<ScreenElement> PredicateLastScreenCanvas = x => x is ScreenCanvas;
        static System.Predicate<ScreenElement> PredicateLastScreenContainer = x => x is ScreenContainer;
        #endregion

        #region WatchDog procs
        /// <summary>
        /// True while the session thread is reading or writing; the watchdog only polls when it is
        /// false.
        /// </summary>
        bool suspendWatchDog = true;
        #endregion

        /// <summary>
        /// Startet eine Telnet-Session.
        /// </summary>
        /// <param name="sessionData">Nachricht, die verarbeitet werden soll.</param>
        public void RunTerminalServerSession(SessionData sessionData)
        {
            // Drives the whole session on the calling thread and returns only when the session
            // ends or the connection drops. It connects, sends the login, reads the CR-terminated
            // login reply, and then loops reading bytes. ProtocolParser or a pending callback
            // turns those bytes into a ServerAction, DoServerAction handles it, and every
            // ServerAnswer it yields is written back. The stream locals are declared before the
            // try, so the finally block can close the stream on every exit path.
            NetworkStream mainStream = null;
            StreamReader mainReader = null;
            BinaryReader binaryReader = null;
            StreamWriter mainWriter = null;
            ProtocolParserData protocolParserData = null;
            StringBuilder data = null;
            bool firstByte = false;

            // Remembered so the watchdog thread can abort exactly this thread when it finds the
            // connection gone.
            this.ducpThread = Thread.CurrentThread;

            logger.Debug("Der Lizenzkey wird generiert...");
            // The key is stored in sessionData before the connection is made, so it is already set
            // when ComposeLogin builds the login line from the session.
            sessionData.LoginLicenseKey = GetLicenseKey();
            try
            {
                // One buffer collects the characters of the current line, for the login reply and
                // for all later text lines; it is cleared after each complete line.
                data = new StringBuilder(2048);
                protocolParserData = new ProtocolParserData();
                // The parser keeps nested screen elements on this stack between calls, so the same
                // ProtocolParserData must be passed to ParseLine for every line.
                protocolParserData.ElementStack = new Stack<ScreenElement>();


                // Builds the 12-byte keep-alive block for IOControl: three 4-byte unsigned values
                // in the order enable, idle time and retry interval, copied to offsets 0, 4 and 8.
                // With these values the first probe follows 30 s of idle time, and further probes
                // come every 2 s while unanswered.
                int keepAliveInt = 4;
                uint enable = 1; //Enables keep alive. 0 disables keep alive
                uint time = 30000; //Sets the first keep alive packet after n millisecs idle time
                uint interval = 2000; //Sets each further keep alive packet if no reply to first packet after n millisecs
                byte[] keepaliveVals = new byte[keepAliveInt * 3];
                Array.Copy(BitConverter.GetBytes(enable), 0, keepaliveVals, 0, keepAliveInt);
                Array.Copy(BitConverter.GetBytes(time), 0, keepaliveVals, keepAliveInt, keepAliveInt);
                Array.Copy(BitConverter.GetBytes(interval), 0, keepaliveVals, keepAliveInt * 2, keepAliveInt);


                try
                {
                    logger.Key("TIME CONNECTING");
                    logger.Debug("Die Verbindung wird hergestellt...");
                    tcpSocket = new TcpClient();
                    // Keep-alive is set on the socket before Connect, so it applies from the start
                    // of the connection.
                    tcpSocket.Client.IOControl(IOControlCode.KeepAliveValues, keepaliveVals, null);
                    tcpSocket.Connect(sessionData.ConfigClient.ServerAddress, sessionData.ConfigClient.Port);
                    mainStream = tcpSocket.GetStream();
                    // Reader and writer both use Encoding.Default, so characters above 0x7F go
                    // over the wire as single code-page bytes; the charset check in DoServerAction
                    // encodes with the same Encoding.Default.
                    mainReader = new StreamReader(mainStream, System.Text.Encoding.Default);
                    // Shares mainStream with mainReader; it is only used to pull the payload of a
                    // binary reply.
                    binaryReader = new BinaryReader(mainStream);

                    mainWriter = new StreamWriter(mainStream, System.Text.Encoding.Default);
                    // Every WriteLine ends with a bare CR, the same terminator the reading loops
                    // look for on incoming lines.
                    mainWriter.NewLine = "\r";

                    // The watchdog starts suspended, because suspendWatchDog stays true until the
                    // first server action is handled. It runs in the background until
                    // watchdogStopper is set.
                    new Thread(WatchDog){ Name = "WatchDog", IsBackground = true}.Start();
                }
                catch (Exception e)
                {
                    // A failed connect or keep-alive setup closes any half-built socket and is
                    // reported as LoginFailedException, so the caller can tell connect failures
                    // apart from later IO errors.
                    tcpSocket?.Close();
                    throw new LoginFailedException("Fehler beim Verbindungsaufbau", e);
                }

                logger.Debug("Die Logindaten werden gesendet...");
                logger.Key("TIME SEND_LOGIN");
                // The flush matters because StreamWriter buffers; without it the login line could
                // stay in the buffer while the read below waits for a reply.
                mainWriter.WriteLine(ProtocolParser.ComposeLogin(sessionData));
                mainWriter.Flush();

                int myByte = 0;
                bool lineReceived = false;
                // firstByte makes the timing key below be logged only once, when the first reply
                // byte arrives.
                firstByte = true;

                // The login reply is read character by character until CR. The CR itself is never
                // added to data. -1 means the server closed the stream before the CR.
                do
                {
                    myByte = mainReader.Read();
                    if (myByte == -1)
                        throw new System.IO.IOException("-1 wurde empfangen.");
                    if (firstByte)
                    {
                        logger.Key("TIME RECEIVING_LOGIN");
                        firstByte = false;
                    }

                    if (myByte == 13)
                    {
                        lineReceived = true;
                    }
                    else
                    {
                        data.Append((char)myByte);
                    }
                } while (!lineReceived);


                logger.Key("TIME RECEIVED_LOGIN");
                string line = data.ToString();
                data.Clear();

                logger.Debug("Eine Rückmeldung wurde empfangen, die Antwortdaten werden geparst...");
                // ParseLogin applies the reply line, without its CR, to sessionData; LoggedOn is
                // raised only after it returns.
                ProtocolParser.ParseLogin(sessionData, line);
                LoggedOn(this, new NetworkClientEventArgs(sessionData));


                ServerAction serverAction = null;
                firstByte = true;

                // Runs until a SessionEndServerAction makes DoServerAction set Terminating. Each
                // pass reads one byte, plus the whole payload once a binary length line ends, so
                // an action is handled in the same pass as the byte that completes it.
                while (!(sessionData.Terminating))
                {
                    // In binary mode the bytes come straight from the network stream: the text
                    // reader would buffer the payload that follows the length line.
                    int rcv = answerMode == AnswerMode.Binary ? mainStream.ReadByte() : mainReader.Read();

                    // The server closing the stream ends the session through the IOException
                    // handler below.
                    if (rcv == -1)
                        throw new System.IO.IOException("-1 wurde empfangen.");

                    //Detect Answer
                    if (firstByte)
                    {
                        logger.Key("TIME RECEIVING");
                        firstByte = false;
                    }


                    // Binary mode is entered only through ChangeAnswerMode after a
                    // LoadBinaryFileAction. The reply starts with its length as text, ended by CR,
                    // followed by that many raw bytes.
                    if (answerMode == AnswerMode.Binary)
                    {
                        if (data == null)
                        {
                            logger.Key("TIME RECEIVING_BINARY");
                            logger.Debug("Es wurde in den binären Empfangsmodus gewechselt.");
                            data = new StringBuilder();
                        }

                        // Store this into data, but continue to gather bytes until newline on estimateSize has been appended to data.
                        data.Append((char)rcv);

                        //Establish expected size adter 0x0D (newline ASCII code)
                        if (estimatedSize == -1 && rcv == 0x0D)
                        {
                            this.estimatedSize = System.Convert.ToInt64(data.ToString());
                            data.Clear();
                            logger.DebugFormat("Die Länge des Streams wurde ermittelt {0} Bytes.", estimatedSize);
                            //Read whole stream in
                            byte[] binaryData = ReadBinaryData(binaryReader, estimatedSize);

                            logger.Key("TIME RECEIVED_BINARY");

                            logger.Debug("Die gesamte Länge des binären Datenstroms wurde empfangen. Die Callback-Routine wird augerufen...");
                            // The callback (BinaryFileReceived for file loads) returns the last
                            // server action, which the block below then handles again in this same
                            // pass.
                            serverAction = this.answerCallback(sessionData, this.customData, null, binaryData);

                            // Back to screen parsing; estimatedSize keeps the parsed length until
                            // the next ChangeAnswerMode call resets it.
                            this.answerMode = AnswerMode.ScreenAnswer;
                        }
                    }
                    else
                    {
                        // Processing simple ASCII text line.
                        // searching for newline
                        if (rcv == 0x0D)
                        {
                            // A simple-line reply, such as field help, goes to the callback
                            // instead of the parser. Only this one line does: the mode is reset to
                            // ScreenAnswer right after.
                            if (answerMode == AnswerMode.SimpleLine)
                            {
                                logger.Key("TIME RECEIVED");
                                logger.Debug("Eine einfache Textzeile wurde empfangen. Die Callback-Routine wird augerufen...");
                                serverAction = this.answerCallback(sessionData, this.customData, data.ToString(), null);
                                this.answerMode = AnswerMode.ScreenAnswer;
                            }

                            else
                            {
                                // ParseLine returns null until a line completes something to act
                                // on. protocolParserData keeps the parser state across lines.
                                serverAction = ProtocolParser.ParseLine(sessionData, protocolParserData, data.ToString());
                            }

                            // Cleared in both text branches, so the next line starts empty.
                            data.Clear();
                        }
                        else
                        {
                            //Gather all bytes until newline received
                            data.Append((char)rcv);
                        }
                    }



                    //If we need to respond with data, do it
                    if (serverAction != null)
                    {
                        logger.Debug("Es wurden Serveraktionen empfangen, welche nun ausgelöst werden...");
                        // Kept so that HelpAnswerReceived and BinaryFileReceived can hand this
                        // action back once their reply has arrived.
                        this.lastServerAction = serverAction;
                        logger.Key("TIME RECEIVED");

                        // The watchdog polls only while the action is handled locally, when this
                        // thread may be waiting on the user and is not reading the socket. It is
                        // suspended again before the first write. If no answers are produced, it
                        // stays active during the next read.
                        suspendWatchDog = false;

                        List<ServerAnswer> myAnswers = DoServerAction(sessionData, serverAction);

                        logger.DebugFormat("Es wurden {0} Zeile(n) Antwortdaten generiert, diese werden nun gesendet...", myAnswers.Count);

                        logger.Key("TIME SEND");



                        foreach (ServerAnswer answer in myAnswers)
                        {
                            // Each answer is written and flushed before any raw payload is copied.
                            // Because the StreamWriter buffers, copying binary bytes into
                            // mainStream first would put them ahead of their header.
                            string sendData = ProtocolParser.ComposeAnswer(answer);
                            
                            suspendWatchDog = true;
                            mainWriter.Write(sendData);
                            mainWriter.Flush();

                            if (answer is BinaryServerAnswer)
                            {
                                BinaryServerAnswer binaryAnswer = answer as BinaryServerAnswer;
                                if (binaryAnswer.BinaryStream != null)
                                {
                                    // The payload goes to the network stream unencoded, right
                                    // after its header; the answer's length value was taken from
                                    // BinaryStream.Length in DoServerAction.
                                    binaryAnswer.BinaryStream.CopyTo(mainStream);
                                }
                            }
                        }

                        if (myAnswers.Count > 0)
                            mainWriter.Flush();


                        logger.Key("TIME WAIT_FOR_ANSWER");
                        // The next byte is logged as the start of a new reply, and serverAction is
                        // cleared so the same action is not handled twice.
                        firstByte = true;
                        serverAction = null;
                    }
                }
            }
            catch (System.IO.IOException ioe)
            {
                // A closed or broken connection ends the session without rethrowing. The watchdog
                // is stopped, and the user sees a single OK message through RequestScreenEvent
                // before the method returns.
                watchdogStopper.Set();
                logger.DebugException(ioe, "Die Verbindung zum Server wurde unterbrochen. Der Client wird beendet.");
                sessionData.Message = new ScreenMessage();
                sessionData.Message.Text = "Die Verbindung zum Server wurde unterbrochen. Der Client wird beendet.";
                sessionData.Message.MessageType = MessageType.MESSAGEBOX_OK;
                sessionData.Message.Buttons = MessageButtons.Empty;

                RequestScreenEvent(this, new RequestScreenEventArgs(sessionData));
            }
            catch (ThreadAbortException tae)
            {
                // Only an abort raised by WatchDog carries a WatchDogNotifyObject. ResetAbort
                // cancels that abort, so the thread can show the message and return normally; any
                // other abort is rethrown.
                if (tae.ExceptionState is WatchDogNotifyObject)
                {
                    watchdogStopper.Set();
                    Thread.ResetAbort();

                    logger.DebugException(tae, "Der Überwachungsjob hat festgestellt, dass die Verbindung zum Server unterbrochen wurde. Der Client wird beendet.");
                    sessionData.Message = new ScreenMessage();
                    sessionData.Message.Text = "Der Überwachungsjob hat festgestellt, dass die Verbindung zum Server unterbrochen wurde. Der Client wird beendet.";
                    sessionData.Message.MessageType = MessageType.MESSAGEBOX_OK;
                    sessionData.Message.Buttons = MessageButtons.Empty;

                    RequestScreenEvent(this, new RequestScreenEventArgs(sessionData));
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                // Any other failure stops the watchdog and propagates to the caller unchanged.
                watchdogStopper.Set();
                logger.DebugFormat("Bei der Verarbeitung ist ein Fehler aufgetreten. Diese wird nun weitergereicht. :(");
                throw;
            }
            finally
            {
                // Runs on every exit, so the watchdog is stopped even where no catch block ran;
                // setting the event again after a catch has no further effect.
                watchdogStopper.Set();
                if (mainStream != null)
                    mainStream.Close();
                mainStream = null;
            }
        }

        #region DoServerAction
        /// <summary>
        /// Führt Aktionen aus, die der Server angefordert hat.
        /// </summary>
        /// <returns>Liste aller Antworten an den Server.</returns>
        private List<ServerAnswer> DoServerAction(SessionData sessionData, ServerAction serverAction)
        {
            // Turns one server action into the list of answer lines to send. A queued automatic
            // answer for the action's type takes precedence over showing a screen; otherwise
            // menu-not-supported and screen-request actions open the UI loop. The remaining checks
            // run independently afterwards, so those action types are handled even when an
            // automatic answer was sent. An empty list means nothing is written back.
            logger.DebugFormat("Der Server hat folgende Aktion ausgelöst: {0}", serverAction);

            List<ServerAnswer> result = new List<ServerAnswer>();
            // Dequeues at most one scheduled answer list, for this exact runtime type; an empty
            // list means none is pending.
            List<ServerAnswer> schedule = RetrieveScheduledServerAnswers(serverAction.GetType());

            #region Behaviour: auto answer
            if (schedule.Count > 0)
            {
                logger.DebugFormat("Für diesen Aktionstyp wurde eine automatische Serverantwort definiert. Diese wird jetzt gesendet...");
                // The ComposeFields lines go first, the same order the screen answers in
                // ComposeScreenAnswer use before their command line.
                result.AddRange(ProtocolParser.ComposeFields(sessionData));
                result.AddRange(schedule);
            }
            #endregion
            else
            {
                #region Behaviour: Server meldet dass ein Programm Menüs nicht unterstützt: Wir bieten nur EXIT an
                //Behaviour for specific Server actions
                if (serverAction is MenuProgramNotSupportedServerAction)
                {
                    //push temporary screen
                    ScreenStructureMenu menu = new ScreenStructureMenu();
                    // An empty menu screen at position 0,0 is pushed so the UI has something to
                    // show. The loop below shows it until the user chooses Exit, and the answer is
                    // then a MessageAction No, which ComposeScreenAnswer sends as NO.
                    menu.Position = new Position(0, 0, 0, 0);
                    sessionData.Screens.Add(menu);

                    RequestScreenEventArgs e;

                    do
                    {
                        e = new RequestScreenEventArgs(sessionData);
                        e.CanRetrieveAdditionalData = true;
                        RequestScreenEvent(this, e);
                        if (e.Action is ExitAction) break;

                        logger.DebugFormat("Nur Exit wird aktzeptiert...");
                    } while (true);

                    MessageAction messageAction = new MessageAction();
                    messageAction.Answer = MessageAnswer.No;
                    result.AddRange(ComposeScreenAnswer(sessionData, messageAction));
                }
                #endregion

                #region Behaviour: RequestScreen/ConfigLoaded
                if (serverAction is RequestScreenServerAction || serverAction is ConfigLoadedServerAction)
                {
                    // Presentation settings are requested at most once per level, because the
                    // empty config object is assigned before the CCG request is queued. The next
                    // screen request sees it as non-null and skips the request. The client-wide
                    // config is requested first, and the last screen's mask config only on a later
                    // request.
                    if (sessionData.IsFeatureSupported(ServerFeature.SupportPresents))
                    {
                        if (sessionData.ConfigClient.PresentationConfig == null)
                        {
                            sessionData.ConfigClient.PresentationConfig = new ConfigPresentation();
                            result.Add(new ServerAnswer("CCG", "", "", "", ""));

                        }
                        else if (sessionData.Screens.Count > 0 && sessionData.Screens.Last().MaskPresentationConfig == null)
                        {
                            var currentScreen = sessionData.Screens.Last();
                            currentScreen.MaskPresentationConfig = new ConfigPresentationMask();
                            result.Add(new ServerAnswer("CCG", currentScreen.ProgramName, currentScreen.MaskName, "", ""));
                        }
                    }

                    // A CCG request is sent on its own; the screen is not shown until a later
                    // screen request finds both configurations present.
                    if (result.Count == 0)
                    {
                        #region Behaviour: reject unsupported canvas screens
                        // A last screen that holds a ScreenCanvas among its elements is not
                        // displayed. The user gets an OK message, the message is cleared again,
                        // and the answer is FKT EXIT.
                        if (sessionData.Screens.Count > 0 && sessionData.Screens.Last().Elements.FindScreenElement(PredicateLastScreenCanvas) != null)
                        {
                            logger.DebugFormat("Die grafische Formulargestaltung wird noch nicht unterstützt.");
                            sessionData.Message = new ScreenMessage();
                            sessionData.Message.Text = "Die grafische Formulargestaltung wird noch nicht unterstützt.";
                            sessionData.Message.MessageType = MessageType.MESSAGEBOX_OK;
                            sessionData.Message.Buttons = MessageButtons.Empty;

                            RequestScreenEventArgs e = new RequestScreenEventArgs(sessionData);
                            RequestScreenEvent(this, e);

                            sessionData.Message = null;
                            result.Add(new ServerAnswer("FKT", "EXIT"));
                            
                        }
                        #endregion
                    }


                    // The display loop repeats until the chosen action yields at least one answer
                    // line, or until an external app command is routed to the server. Actions that
                    // answer nothing, such as a blocked exit, image help or a local command,
                    // therefore show the screen again.
                    if (result.Count == 0)
                    {
                        RequestScreenEventArgs e;
                    
                        do
                        {
                            e = new RequestScreenEventArgs(sessionData);
                            e.CanRetrieveAdditionalData = true;
                            RequestScreenEvent(this, e);

                            #region (Optional) Check for ExternalApp call as field help
                            ScreenfunctionExternalApp externalApp = null;

                            // An external app can come either as the popup chosen on a record or
                            // as the chosen function.
                            if (e.Action is RecordAction)
                            {
                                RecordAction recordAction = e.Action as RecordAction;
                                if (recordAction.ChosenPopup is ScreenfunctionExternalApp)
                                    externalApp = recordAction.ChosenPopup as ScreenfunctionExternalApp;
                            }

                            if (e.Action is FunctionAction)
                            {
                                FunctionAction functionAction = e.Action as FunctionAction;
                                if (functionAction.ChosenFunction is ScreenfunctionExternalApp)
                                    externalApp = functionAction.ChosenFunction as ScreenfunctionExternalApp;
                            }
                            #endregion

                            if (externalApp != null)
                            {
                                #region External app call - Call external program
                                // The app's command line is expanded by the ReplaceVars handler,
                                // which gets the current screen and, for record actions, the
                                // chosen record; the result is read back from TargetString.
                                ReplaceVarsEventArgs replaceVarsArgs = new ReplaceVarsEventArgs(sessionData);
                                replaceVarsArgs.SourceString = externalApp.CommandLine;
                                replaceVarsArgs.CurrentScreen = sessionData.Screens.LastOrDefault();
                                if (e.Action is RecordAction)
                                    replaceVarsArgs.CurrentRecord = ((RecordAction)e.Action).ChosenRecord;

                                ReplaceVars(this, replaceVarsArgs);
                                    
                                // A command that starts with SERVER and a space, in any case, is
                                // sent to the server as EXC with those first seven characters
                                // removed, so SERVER CALL X becomes CALL X, and the loop ends. Any
                                // other command runs locally through ExecuteCommand, and the
                                // screen is shown again.
                                if (replaceVarsArgs.TargetString.ToUpper().StartsWith("SERVER "))
                                {
                                    result.Add(new ServerAnswer("EXC", replaceVarsArgs.TargetString.Substring(7)));
                                    break;
                                    
                                }
                                else
                                {
                                    sessionData.Command = replaceVarsArgs.TargetString;
                                    ExecuteCommand(this, new NetworkClientEventArgs(sessionData));
                                }
                                #endregion
                            }
                            else
                            {
                                // ComposeScreenAnswer can return nothing; in that case the loop
                                // repeats.
                                result.AddRange(ComposeScreenAnswer(e.SessionData, e.Action));
                                if (result.Count > 0)
                                    break;

                                logger.DebugFormat("Keine gültige Serverantwort, die Bildschirmanzeige wird wiederholt...");
                                
                            }
                        } while (true);
                    }    
                }
                #endregion
            }

            #region Behaviour: RequestMessagebox
            // A message box is shown without the option to fetch more data, and its answer is sent
            // as it is; unlike the screen loop, an empty answer does not repeat the display.
            if (serverAction is RequestMessageboxServerAction)
            {
                RequestScreenEventArgs e = new RequestScreenEventArgs(sessionData);
                e.CanRetrieveAdditionalData = false;
                RequestScreenEvent(this, e);
                result.AddRange(ComposeScreenAnswer(e.SessionData, e.Action));
            }
            #endregion

            #region Behaviour: ShowStatus
            if (serverAction is ShowStatusServerAction)
            {
                NetworkClientEventArgs e = new NetworkClientEventArgs(sessionData);
                ShowStatusEvent(this, e);
            }
            #endregion

            #region Behaviour: CharSetRequested
            if (serverAction is CharSetRequestedServerAction)
            {
                // Sends the 224 characters 0x20 to 0xFF as one line. The CharSetReceived branch
                // compares the server's charset against this order, where position i stands for
                // character 0x20 + i.
                StringBuilder sb = new StringBuilder(0xe0);
                for (ushort x = 0x20; x < 0x100; x++)
                {
                    sb.Append((char)x);
                }

                result.Add(new ServerAnswer(sb.ToString()));

            }
            #endregion

            #region Behaviour: CharSetReceived
            if (serverAction is CharSetReceivedServerAction)
            {
                CharSetReceivedServerAction csa = serverAction as CharSetReceivedServerAction;
                StringBuilder sb = new StringBuilder();
                bool[] acceptedChars = new bool[0x100];

                // Character x counts as accepted when the byte at position x - 0x20 of the
                // server's charset, encoded with Encoding.Default, equals x; for example 0x41 is
                // checked at index 0x21. Codes below 0x20 are never matched by this loop.
                byte[] b = Encoding.Default.GetBytes(csa.ServerCharSet);
                for (ushort x = 0x0; x < 0x100; x++)
                {
                    if (x > 0x1f && b[x - 0x20] == x)
                    {
                        acceptedChars[x] = true;
                    }
                }


                // LF and CR are always accepted, since the loop above never sets codes below 0x20.
                acceptedChars[10] = true;
                acceptedChars[13] = true;


                // The handler receives a 256-entry table indexed by character code.
                InvalidCharSetEvent(this, new InvalidCharSetEventArgs(acceptedChars, sessionData));
            }
            #endregion

            #region Behaviour: CTSRequested
            if (serverAction is CTSRequestedAction)
            {
                logger.Key("TIME CTS_START");
                ContainerSizeRequestedEventArgs e = new ContainerSizeRequestedEventArgs(sessionData);
                ContainerSizeRequestedEvent(this, e);
                logger.Key("TIME CTS_END");

                // The container size is sent as a zero-padded number of at least three digits: 7
                // becomes 007, and 123 stays 123.
                result.Add(new ServerAnswer(e.ContainerSize.ToString("000")));
            }
            #endregion

            #region Behaviour: ExecuteCommand
            if (serverAction is ExecuteCommandServerAction)
            {
                NetworkClientEventArgs e = new NetworkClientEventArgs(sessionData);
                ExecuteCommand(this, e);
            }
            #endregion

            #region Behaviour: ClearRememberedLogin
            if (serverAction is ClearRememberedLoginServerAction)
            {
                NetworkClientEventArgs e = new NetworkClientEventArgs(sessionData);
                ClearRememberedLogin(this, e);
            }
            #endregion

            #region Behaviour: FileDownloadStarted
            if (serverAction is FileDownloadStartedServerAction)
            {
                NetworkClientEventArgs e = new NetworkClientEventArgs(sessionData);
                FileDownloadStarted(this, e);
            }
            #endregion

            #region Behaviour: FileDownloadRecordReceived
            if (serverAction is FileDownloadRecordReceivedServerAction)
            {
                NetworkClientEventArgs e = new NetworkClientEventArgs(sessionData);
                FileDownloadRecordReceived(this, e);
            }
            #endregion

            #region Behaviour: FileDownloadCompleted
            if (serverAction is FileDownloadCompletedServerAction)
            {
                FileDownloadCompletedEventArgs e = new FileDownloadCompletedEventArgs((serverAction as FileDownloadCompletedServerAction).FileDownloadParameter, sessionData);
                FileDownloadCompleted(this, e);
            }
            #endregion

            #region Behaviour: PolicyReceived
            if (serverAction is PolicyReceivedServerAction)
            {
                NetworkClientEventArgs e = new NetworkClientEventArgs(sessionData);
                PolicyReceived(this, e);
            }
            #endregion

            #region Behaviour: BinaryFileRequested
            if (serverAction is BinaryFileRequestedAction)
            {
                BinaryFileRequestedAction bfr = serverAction as BinaryFileRequestedAction;
                BinaryFileRequestedEventArgs e = new BinaryFileRequestedEventArgs(bfr.FileName, bfr.Convert, sessionData);
                BinaryFileRequested(this, e);

                // A missing stream is announced with length 0, and no payload follows, because the
                // send loop copies only non-null streams.
                result.Add(new BinaryServerAnswer(e.BinaryStream != null ? e.BinaryStream.Length : 0, e.BinaryStream));
            }

            #endregion

            #region Behaviour: SessionEnd
            if (serverAction is SessionEndServerAction)
            {
                // Clearing the screens and setting Terminating ends the read loop once this
                // action's answers have been written.
                sessionData.Screens.Clear();
                sessionData.Terminating = true;
            }
            #endregion

            return result;
        }
        #endregion

        #region ReadBinaryData
        /// <summary>
        /// Liest die angekündigte Anzahl Bytes stückweise aus dem Datenstrom.
        /// </summary>
        private static byte[] ReadBinaryData(BinaryReader reader, Int64 size)
        {
            // Reads exactly size bytes unless the stream ends first, in which case the shorter
            // array is returned. Negative lengths and lengths above int.MaxValue are rejected with
            // an IOException, so the main loop's IO handler ends the session.
            if (size < 0 || size > int.MaxValue)
                throw new System.IO.IOException(string.Format("Ungültige Länge des binären Datenstroms: {0}", size));

            using (MemoryStream buffer = new MemoryStream())
            {
                // Reads in 80 KiB chunks, each capped by what remains: 200000 bytes take reads of
                // at most 81920, 81920 and 36160.
                byte[] chunk = new byte[81920];
                Int64 remaining = size;
                while (remaining > 0)
                {
                    int read = reader.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
                    // Zero means the stream has ended, so the loop stops instead of reading again.
                    if (read <= 0)
                        break;
                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }
                return buffer.ToArray();
            }
        }
        #endregion

        #region ChangeAnswerMode
        /// <summary>
        /// Ermöglicht es vom Telnet-Client in einen binären Empfangsmodus zu wechseln. Die Datei wird dann als CR-terminierter Datenstrom übertragen.
        /// </summary>
        /// <param name="answerCallback">Diese Funktion wird angerufen, nachdem die gesamte Datei übertragen wurde.</param>
        /// <param name="customData">Optionale Daten, die der Callback-Funktion übermittelt werden.</param>
        /// <param name="estimatedSize">Anzahl erwarteter Bytes, -1 wenn die ersten Bytes noch in ASCII sind. Die Callback-Funktion wird augerufen, wenn diese Anzahl Bytes inkl. eingelesen wird.</param>
        private void ChangeAnswerMode(AnswerCallbackDelegate answerCallback, object customData, AnswerMode answerMode, Int64 estimatedSize)
        {
            // Sets the state the main loop reads on its next byte. It is called while
            // DoServerAction builds the answer, before that answer is written, so the mode is
            // already switched when the server's reply starts. An estimatedSize of -1 makes binary
            // mode read a length line first.
            this.answerCallback = answerCallback;
            this.customData = customData;
            this.answerMode = answerMode;
            this.estimatedSize = estimatedSize;
        }
        #endregion

        #region RetrieveLastServerAction
        /// <summary>
        /// Liefert die zuletzt ausgelöste Serveraktion zurück.
        /// </summary>
        /// <returns>Serveraktion</returns>
        private ServerAction RetrieveLastServerAction()
        {
            // Used as the callbacks' return value, so the main loop handles the action that led to
            // the request again, for example showing the screen again after field help.
            logger.Debug("Die letzte Server-Aktion wurde angerufen.");
            return this.lastServerAction;
        }
        #endregion


        #region Compose Screen Answer
        /// <summary>
        /// Erstellt die Serveranwort für eine Bildschirmaktion.
        /// </summary>
        private List<ServerAnswer> ComposeScreenAnswer(SessionData sessionData, ScreenAction screenAction)
        {

            // Maps the user's screen action to answer lines, in most cases settings, then fields,
            // then one command line. Some actions only raise events or change the answer mode and
            // return an empty list, which makes the caller's display loop show the screen again.
            // An action type not listed here throws RemoteProcessException.
            logger.DebugFormat("Die Antwortdaten werden für folgende Aktion zusammengestellt: {0}", screenAction);

            List<ServerAnswer> result = new List<ServerAnswer>();



            #region Behaviour: ExitAction
            if (screenAction is ExitAction)
            {
                ExitAction exitAction = screenAction as ExitAction;
                // During system shutdown the exit is sent as EXSD and is never blocked by
                // CanClose.
                if (exitAction.SystemIsShuttingdown)
                {
                    result.AddRange(ProtocolParser.ComposeSettings(sessionData));
                    result.Add(new ServerAnswer("FKT", "EXSD"));
                } else
                {

                    ScreenStructure currentScreen = sessionData.Screens.LastOrDefault();

                    // A screen that may not be closed answers nothing. The user sees a message, it
                    // is cleared, and the empty result makes the caller show the screen again.
                    if (currentScreen != null && !currentScreen.CanClose)
                    {
                        logger.DebugFormat("Dieses Fenster darf nicht geschlossen werden. Das CanClose-Flag wurde entfernt.");

                        sessionData.Message = new ScreenMessage();
                        sessionData.Message.Text = "Dieses Fenster kann nicht geschlossen werden. Bitte setzen Sie die Verarbeitung mit EINGABE oder einer anderen Funktion fort.";
                        sessionData.Message.MessageType = MessageType.MESSAGEBOX_RC;
                        sessionData.Message.Buttons = MessageButtons.Empty;
                        RequestScreenEventArgs e = new RequestScreenEventArgs(sessionData);
                        RequestScreenEvent(this, e);
                        sessionData.Message = null;


                    } 

                    else
                    {
                        result.AddRange(ProtocolParser.ComposeSettings(sessionData));
                        result.Add(new ServerAnswer("FKT", "EXIT"));
                    }
                }


            } 
            #endregion

            #region Behaviour: EnterAction
            else if (screenAction is EnterAction)
            {
                result.AddRange(ProtocolParser.ComposeSettings(sessionData));
                result.AddRange(ProtocolParser.ComposeFields(sessionData));
                result.Add(new ServerAnswer("FKT", "0000"));
            } 
            #endregion

            #region Behaviour: ContainerAction
            else if (screenAction is ContainerAction)
            {
                result.AddRange(ProtocolParser.ComposeSettings(sessionData));
                result.AddRange(ProtocolParser.ComposeFields(sessionData));

                // Only FORWARD and BACKWARD add a command; any other ActionType sends settings and
                // fields alone.
                switch (((ContainerAction)screenAction).ActionType)
                {
                    case ContainerActionType.FORWARD:
                        result.Add(new ServerAnswer("FKT", "NEXT"));
                        break;
                    case ContainerActionType.BACKWARD:
                        result.Add(new ServerAnswer("FKT", "PREV"));
                        break;
                }
            }
            #endregion

            #region Behaviour: FunctionAction
            else if (screenAction is FunctionAction)
            {
                result.AddRange(ProtocolParser.ComposeSettings(sessionData));
                result.AddRange(ProtocolParser.ComposeFields(sessionData));
                result.Add(new ServerAnswer("FKT", ((FunctionAction)screenAction).ChosenFunction.Name));
            }
            #endregion

            #region Behaviour: RecordAction
            else if (screenAction is RecordAction)
            {
                result.AddRange(ProtocolParser.ComposeSettings(sessionData));
                RecordAction recordAction = screenAction as RecordAction;

                result.AddRange(ProtocolParser.ComposeFields(sessionData));

                // REC carries, in this order, the record key, the popup name, the Markierung value
                // as an integer and the record count.
                result.Add(new ServerAnswer("REC", recordAction.ChosenRecord.Key, recordAction.ChosenPopup.Name, ((int)recordAction.Markierung).ToString(), recordAction.RecordCount.ToString()));

                //Save DefaultPopup
                if (!recordAction.ChosenPopup.Text.Contains("°"))
                {
                    var x = sessionData.Screens.Last().Elements.FindScreenElement(PredicateLastScreenContainer) as ScreenContainer;
                    x.DefaultPopup = recordAction.ChosenPopup;
                }
            }
            #endregion

            #region Behaviour: SearchAction
            else if (screenAction is SearchAction)
            {
                SearchAction searchAction = screenAction as SearchAction;

                // Search sends no settings, only the fields and then SRC with the field name.
                result.AddRange(ProtocolParser.ComposeFields(sessionData));
                result.Add(new ServerAnswer("SRC", searchAction.ScreenField.Name));
            }
            #endregion

            #region Behaviour: LookupAction
            else if (screenAction is LookupAction)
            {
                LookupAction lookupAction = screenAction as LookupAction;

                // Same shape as search, but the command is SRI.
                result.AddRange(ProtocolParser.ComposeFields(sessionData));

                result.Add(new ServerAnswer("SRI", lookupAction.ScreenField.Name));
            }
            #endregion

            #region Behaviour: DirectEditAction
            else if (screenAction is DirectEditAction)
            {
                DirectEditAction directEditAction = screenAction as DirectEditAction;

                // SRI is sent now, and a second SRI for the same field is queued. That second one
                // goes out automatically with the fields on the next RequestScreenServerAction,
                // instead of that screen being shown.
                result.AddRange(ProtocolParser.ComposeFields(sessionData));
                result.Add(new ServerAnswer("SRI", directEditAction.ScreenField.Name));


                //Here we lookup a record instead of waiting for the server
                //to do so while we return the new record to it.


                List<ServerAnswer> schedule = new List<ServerAnswer>();
                schedule.Add(new ServerAnswer("SRI", directEditAction.ScreenField.Name));
                StoreScheduledServerAnswers(schedule, typeof(RequestScreenServerAction));
            }
            #endregion

            #region Behaviour: FieldHelpAction
            else if (screenAction is FieldHelpAction)
            {
                FieldHelpAction fieldHelpAction = screenAction as FieldHelpAction;
                // Only HLP goes out. The single text line the server answers is passed to
                // HelpAnswerReceived together with the field, and the mode returns to screen
                // parsing after it.
                result.Add(new ServerAnswer("HLP", fieldHelpAction.ScreenField.Name));
                ChangeAnswerMode(HelpAnswerReceived, fieldHelpAction.ScreenField, AnswerMode.SimpleLine, 0);
            }
            #endregion

            #region Behaviour: MessageAction
            else if (screenAction is MessageAction)
            {
                MessageAction messageAction = screenAction as MessageAction;

                // Any answer other than No, Yes or Ok is sent as CAN. The message is cleared
                // afterwards, so it is not shown again.
                switch (messageAction.Answer)
                {
                    case MessageAnswer.No:
                        result.Add(new ServerAnswer("NO"));
                        break;
                    case MessageAnswer.Yes:
                        result.Add(new ServerAnswer("YES"));
                        break;
                    case MessageAnswer.Ok:
                        result.Add(new ServerAnswer("OK"));
                        break;
                    default:
                        result.Add(new ServerAnswer("CAN"));
                        break;
                }


                sessionData.Message = null;
            }
            #endregion

            #region Behaviour: LoadBinaryFileAction
            else if (screenAction is LoadBinaryFileAction)
            {
                LoadBinaryFileAction binaryFileAction = screenAction as LoadBinaryFileAction;
                // After FIL the reader switches to binary mode with the file name as custom data,
                // so BinaryFileReceived gets both the name and the bytes.
                result.Add(new ServerAnswer("FIL", binaryFileAction.FileName));

                ChangeAnswerMode(BinaryFileReceived, 
                    binaryFileAction.FileName, AnswerMode.Binary, -1);
            }
            #endregion

            #region Behaviour: ImageHelpAction
            else if (screenAction is ImageHelpAction)
            {
                ImageHelpAction imageHelpAction = screenAction as ImageHelpAction;

                ScreenStructure currentScreen = sessionData.Screens.Last();
                // Without image data the dialog shows ? as image size, 0x0 as display size and -
                // as scale. Otherwise the scale is Skalierung times 100 with a percent sign, so
                // 0.5 becomes 50%.
                string imageSizeString = "?";
                string scaledSize = "0x0";
                string scaleString = "-";
                if (imageHelpAction.ScreenImage.Image.Data != null)
                {
                    imageSizeString = imageHelpAction.ScreenImage.Image.Data.Width + "x" + imageHelpAction.ScreenImage.Image.Data.Height;
                    scaledSize = imageHelpAction.DisplaySize.Width + "x" + imageHelpAction.DisplaySize.Height;
                    scaleString = (imageHelpAction.Skalierung * 100) + "%";
                }
                sessionData.Message = new ScreenMessage();
                sessionData.Message.Title = "Hilfe für Bild " + imageHelpAction.ScreenImage.Name;
                sessionData.Message.HeadingLine = imageHelpAction.ScreenImage.Name;
                sessionData.Message.Text = 
                    "Bild: " + imageHelpAction.ScreenImage.Name + Environment.NewLine +
                    "Speicherort: " + (imageHelpAction.ScreenImage.IfsImage ? "Server (IFS)" : "Netzwerk (Multimedia)") + Environment.NewLine +
                    "Bildgrösse: " + imageSizeString + Environment.NewLine + 
                    "Anzeigegrösse: " + scaledSize + Environment.NewLine + 
                    "Skalierung: " + scaleString;
                sessionData.Message.Buttons = MessageButtons.Empty;
                sessionData.Message.MessageType = MessageType.LINK_OK;
                // The two help links are built from the server address and the current screen's
                // program name. The first also has the mask name appended after %23, the
                // percent-encoded # of a page anchor.
                string remoteElvazoServer = "http://" + sessionData.ConfigClient.ServerAddress + "/welcome.html?PgmHelp?" + currentScreen.ProgramName;
                string remoteElvazoServerMask = remoteElvazoServer + "%23" + currentScreen.MaskName;
                sessionData.Message.Link =
                    "<a href=\"" + remoteElvazoServerMask + "\">Hilfe zu dieser Eingabemaske</a>" + Environment.NewLine +
                    "<a href=\"" + remoteElvazoServer + "\">Hilfe zu diesem Programm</a>" + Environment.NewLine;

                RequestScreenEventArgs e = new RequestScreenEventArgs(sessionData);
                RequestScreenEvent(this, e);

                // Cleared after display, so later screen requests do not show the dialog again.
                sessionData.Message = null;
            }
            #endregion

            #region Behaviour: ExecuteCommandAction
            else if (screenAction is ExecuteCommandAction)
            {
                ExecuteCommandAction executeCommandAction = screenAction as ExecuteCommandAction;

                // The command reaches the handler through sessionData.Command; no answer line is
                // produced.
                sessionData.Command = executeCommandAction.Command;
                NetworkClientEventArgs e = new NetworkClientEventArgs(sessionData);
                ExecuteCommand(this, e);
            }
            #endregion

            #region Behaviour: UnknownAction
            else
            {
                throw new RemoteProcessException(string.Format("Unbekannte Action {0}", screenAction));
            }
            #endregion

            return result;
        }
        #endregion

        #region Automated Answer Callbacks

        #region HelpAnswerReceived
        /// <summary>
        /// Anzeige des Feldhilfetextes auf dem Bildschirm
        /// </summary>
        private ServerAction HelpAnswerReceived(SessionData sessionData, object customData, string simpleLine, byte[] binaryData)
        {
            // customData is the ScreenField stored by the FieldHelpAction branch. The help line is
            // shown as a dialog with the same two help links as image help and then cleared.
            ScreenField screenField = customData as ScreenField;

            logger.ClientFormat("Der Feldhilfetext für das Feld {0} wurde empfangen und wird nun angezeigt...", screenField.Name);


            var currentScreen = sessionData.Screens.Last();

            sessionData.Message = new ScreenMessage();
            sessionData.Message.Title = "Hilfe für Feld " + screenField.Name;
            sessionData.Message.HeadingLine = screenField.Description;
            sessionData.Message.Text = simpleLine;
            sessionData.Message.Buttons = MessageButtons.Empty;
            sessionData.Message.MessageType = MessageType.LINK_OK;
            string remoteElvazoServer = "http://" + sessionData.ConfigClient.ServerAddress + "/welcome.html?PgmHelp?" + currentScreen.ProgramName;
            string remoteElvazoServerMask = remoteElvazoServer + "%23" + currentScreen.MaskName;
            sessionData.Message.Link = 
                "<a href=\"" + remoteElvazoServerMask + "\">Hilfe zu dieser Eingabemaske</a>" + Environment.NewLine +
                "<a href=\"" + remoteElvazoServer + "\">Hilfe zu diesem Programm</a>" + Environment.NewLine;

            RequestScreenEventArgs e = new RequestScreenEventArgs(sessionData);
            RequestScreenEvent(this, e);

            sessionData.Message = null;

            return RetrieveLastServerAction();
        } 
        #endregion

        #region BinaryFileReceived
        /// <summary>
        /// Übergabe der binären Datei an den Client
        /// </summary>
        private ServerAction BinaryFileReceived(SessionData sessionData, object customData, string simpleLine, byte[] binaryData)
        {
            // customData is the file name given to ChangeAnswerMode. The bytes from ReadBinaryData
            // go to BinaryFileLoaded before the last server action is handed back to be handled
            // again.
            logger.ClientFormat("Die Datei {0} wurde empfangen...", customData);

            BinaryFileLoaded(this, new BinaryFileLoadedEventArgs(customData.ToString(), binaryData, sessionData));


            return RetrieveLastServerAction();
        }
        #endregion

        #region StoreScheduledServerAnswers
        /// <summary>
        /// Queues one answer list per call for the given action type. Lists for the same type are
        /// later taken out in the order they were stored, one per matching action.
        /// </summary>
        private void StoreScheduledServerAnswers(List<ServerAnswer> serverAnswers, Type serverActionType)
        {
            logger.DebugFormat("Eine automatische Serverantwort wurde für die Aktion {0} definiert.", serverActionType);
            if (!this.storedServerAnswers.ContainsKey(serverActionType))
            {
                this.storedServerAnswers.Add(serverActionType, new Queue<List<ServerAnswer>>());
            }

            this.storedServerAnswers[serverActionType].Enqueue(serverAnswers);
        }
        #endregion

        #region RetrieveScheduledServerAnswers
        /// <summary>
        /// Returns and removes the oldest queued list for exactly this type. When nothing is
        /// pending it returns a fresh empty list, so callers can simply test Count.
        /// </summary>
        private List<ServerAnswer> RetrieveScheduledServerAnswers(Type serverActionType)
        {
            if (storedServerAnswers.ContainsKey(serverActionType)
                && storedServerAnswers[serverActionType].Count > 0)
            {
                return storedServerAnswers[serverActionType].Dequeue();

            }
            else
                return new List<ServerAnswer>();
        }
        #endregion

        #endregion

        #region GetLicenseKey
        /// <summary>
        /// Generiert einen Lizenzkey aus dem Computernamen und dem angemeldeten Benutzer.
        /// </summary>
        internal string GetLicenseKey()
        {
            // The key joins the user name with the machine name's hash code. Each part is passed
            // through PadExactRight with length 10, and spaces in it are turned into '*'. Only the
            // user part is upper-cased.
            string userName = System.Environment.UserName;
            userName = StringExtender.PadExactRight(userName, 10).Replace(' ', '*').ToUpper();

            string hash = StringExtender.PadExactRight(System.Environment.MachineName.GetHashCode().ToString(), 10).Replace(' ', '*');

            return userName + hash;
        }
        #endregion


        #region WatchDog
        /// <summary>
        /// Runs on its own background thread. Every three seconds, unless suspended, it checks the
        /// socket; a connection found closed aborts the session thread with a WatchDogNotifyObject
        /// and ends the watchdog. It also ends when watchdogStopper is set.
        /// </summary>
        void WatchDog()
        {
            logger.DebugFormat("Der Watchdog wurde gestartet.");

            bool answer;
            do
            {
                // continue jumps to the loop condition, so a suspended watchdog still waits up to
                // three seconds per pass and still stops when the event is set.
                if (suspendWatchDog)
                    continue;

                // Poll returns true when data is readable or the connection has been closed.
                // Readable with no bytes available means the peer closed, so only that case counts
                // as a dropped connection.
                answer = !tcpSocket.Client.Poll(1, SelectMode.SelectRead) || tcpSocket.Client.Available != 0; //Connection is alive
                if (!answer)
                {
                    logger.DebugFormat("Der Watchdog hat einen Verbindungsunterbruch festgestellt, der DUCP Thread wird benachrichtigt.");
                    // The abort is caught in RunTerminalServerSession, which recognises the notify
                    // object, cancels the abort and shows the disconnect message.
                    ducpThread.Abort(new WatchDogNotifyObject());
                    return;
                }
            } while (!watchdogStopper.Wait(3000));

            logger.DebugFormat("Der Watchdog wurde beendet.");
        }
        #endregion
    }
}
