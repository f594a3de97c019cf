using System;
using System.Collections.Generic;
using System.Linq;
using ELVAZO.NetworkClient.DUCPAdapter.ServerActions;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Liest die Zeilen des Servers und stellt die Zeilen an den Server zusammen. Die Werte einer
    /// Zeile sind durch TAB getrennt, jede Zeile endet mit CR.
    /// </summary>
    internal static class ProtocolParser
    {
        private const string Separator = "\t";

        /// <summary>
        /// Die Anmeldezeile ohne CR; der Adapter schreibt sie mit WriteLine.
        /// </summary>
        public static string ComposeLogin(SessionData sessionData)
        {
            return string.Join(Separator, "LOGIN", sessionData.UserName, sessionData.Password, sessionData.LoginLicenseKey);
        }

        /// <summary>
        /// Liest die Antwort auf die Anmeldung: "OK", gefolgt von den Funktionen, die der Server
        /// anbietet. Jede andere Antwort, z.B. "ERR⇥Falsches Passwort", wirft eine
        /// <see cref="LoginFailedException"/> mit ihrem Text.
        /// </summary>
        public static void ParseLogin(SessionData sessionData, string line)
        {
            string[] values = line.Split(Separator[0]);
            if (values[0] != "OK")
            {
                throw new LoginFailedException(line.Substring(line.IndexOf(Separator) + 1));
            }

            if (values.Contains("PRESENTS"))
            {
                sessionData.ServerFeatures.Add(ServerFeature.SupportPresents);
            }
        }

        /// <summary>
        /// Liest eine Zeile des Servers. Zeilen, die einen Bildschirm beschreiben, bauen ihn in
        /// sessionData auf und liefern null; jede andere liefert die Aktion, die sie auslöst.
        /// </summary>
        public static ServerAction ParseLine(SessionData sessionData, ProtocolParserData protocolParserData, string line)
        {
            string[] values = line.Split(Separator[0]);
            ScreenStructure screen = sessionData.Screens.LastOrDefault();

            switch (values[0])
            {
                case "SCR":
                    sessionData.Screens.Add(new ScreenStructure { ProgramName = values[1], MaskName = values[2], CanClose = values[3] == "1" });
                    protocolParserData.ElementStack.Clear();
                    return null;
                case "CLS":
                    sessionData.Screens.Remove(screen);
                    return null;
                case "FLD":
                    screen.Elements.Add(new ScreenField { Name = values[1], Description = values[2], Value = values[3] });
                    return null;
                case "IMG":
                    screen.Elements.Add(new ScreenImage { Name = values[1], IfsImage = values[2] == "1" });
                    return null;
                case "CNV":
                    screen.Elements.Add(new ScreenCanvas { Name = values[1] });
                    return null;
                case "FKT":
                    screen.Functions.Add(ParseFunction(values));
                    return null;
                case "CON":
                    ScreenContainer container = new ScreenContainer { Name = values[1] };
                    screen.Elements.Add(container);
                    protocolParserData.ElementStack.Push(container);
                    return null;
                case "REC":
                    ((ScreenContainer)protocolParserData.ElementStack.Peek()).Records.Add(new ScreenRecord { Key = values[1], Text = values[2] });
                    return null;
                case "POP":
                    ((ScreenContainer)protocolParserData.ElementStack.Peek()).Popups.Add(ParseFunction(values));
                    return null;
                case "CEND":
                    protocolParserData.ElementStack.Pop();
                    return null;
                case "SHW":
                    return new RequestScreenServerAction();
                case "CFG":
                    return new ConfigLoadedServerAction();
                case "MNU":
                    return new MenuProgramNotSupportedServerAction();
                case "MSG":
                    sessionData.Message = new ScreenMessage
                    {
                        MessageType = (MessageType)Enum.Parse(typeof(MessageType), values[1]),
                        Title = values[2],
                        Text = values[3],
                        Buttons = MessageButtons.Empty
                    };
                    return new RequestMessageboxServerAction();
                case "STA":
                    return new ShowStatusServerAction();
                case "CHR":
                    return new CharSetRequestedServerAction();
                case "CHS":
                    return new CharSetReceivedServerAction { ServerCharSet = values[1] };
                case "CTS":
                    return new CTSRequestedAction();
                case "CRL":
                    return new ClearRememberedLoginServerAction();
                case "EXE":
                    sessionData.Command = values[1];
                    return new ExecuteCommandServerAction();
                case "POL":
                    sessionData.Policy = values[1];
                    return new PolicyReceivedServerAction();
                case "FDS":
                    sessionData.DownloadFileName = values[1];
                    return new FileDownloadStartedServerAction();
                case "FDR":
                    sessionData.DownloadRecord = values[1];
                    return new FileDownloadRecordReceivedServerAction();
                case "FDC":
                    return new FileDownloadCompletedServerAction { FileDownloadParameter = values[1] };
                case "BFR":
                    return new BinaryFileRequestedAction { FileName = values[1], Convert = values[2] == "1" };
                case "END":
                    return new SessionEndServerAction();
                default:
                    throw new RemoteProcessException(string.Format("Unbekannte Zeile vom Server: {0}", line));
            }
        }

        /// <summary>
        /// FKT und POP: Name und Text, mit einer Befehlszeile ein externes Programm.
        /// </summary>
        private static Screenfunction ParseFunction(string[] values)
        {
            if (values.Length > 3)
            {
                return new ScreenfunctionExternalApp { Name = values[1], Text = values[2], CommandLine = values[3] };
            }
            return new Screenfunction { Name = values[1], Text = values[2] };
        }

        /// <summary>
        /// Die Werte der Antwort, durch TAB getrennt, mit CR.
        /// </summary>
        public static string ComposeAnswer(ServerAnswer answer)
        {
            return string.Join(Separator, answer.Values) + "\r";
        }

        /// <summary>
        /// Eine Antwort "FLD⇥Name⇥Wert" für jedes Feld des aktuellen Bildschirms, in ihrer Reihenfolge.
        /// </summary>
        public static List<ServerAnswer> ComposeFields(SessionData sessionData)
        {
            return sessionData.Screens.Last().Elements.OfType<ScreenField>().Select(x => new ServerAnswer("FLD", x.Name, x.Value)).ToList();
        }

        /// <summary>
        /// Eine Antwort "SET⇥Schlüssel⇥Wert" für jede Einstellung des Clients.
        /// </summary>
        public static List<ServerAnswer> ComposeSettings(SessionData sessionData)
        {
            return sessionData.Settings.Select(x => new ServerAnswer("SET", x.Key, x.Value)).ToList();
        }
    }
}
