/*
 * Drives the static ProtocolParser against one SessionData per test instance. Tab-separated server
 * lines are fed one at a time to ParseLine, which builds screens or fills session fields and
 * returns an action for lines that need one. Login replies go through ParseLogin. ComposeSettings
 * and ComposeFields turn session state into answers that ComposeAnswer renders as tab-joined text
 * ending in CR.
 */
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.DUCPAdapter;
using ELVAZO.NetworkClient.DUCPAdapter.ServerActions;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class ProtocolParserTests
    {
        private readonly SessionData session = new SessionData();

        /// <summary>
        /// Lines are applied in order to the same session and data, and only the last line's action
        /// is returned.
        /// </summary>
        private ServerAction Parse(ProtocolParserData data, params string[] lines)
        {
            ServerAction action = null;
            foreach (var line in lines)
                action = ProtocolParser.ParseLine(session, data, line);
            return action;
        }

        [Fact]
        public void ParseLine_BuildsTheDescribedScreen()
        {
            // The element stack must be supplied for screen lines. CON pushes a container and CEND
            // pops it, so the stack is empty again once the screen is complete.
            var data = new ProtocolParserData { ElementStack = new System.Collections.Generic.Stack<ScreenElement>() };

            // A fourth FKT column turns the function into an external-app call that keeps its
            // {KUNDNR} placeholder. IMG with "1" sets IfsImage, and "0" on SCR leaves CanClose
            // false.
            Assert.Null(Parse(data, "SCR\tVERKAUF\tMASKE1\t0", "FLD\tKUNDNR\tKunde\t42", "FKT\tF03\tSpeichern", "FKT\tF05\tKarte\tmaps {KUNDNR}",
                "CON\tLISTE", "REC\t1\tErster", "POP\tOPT2\tÄndern", "CEND", "IMG\tLOGO\t1", "CNV\tZEICHNUNG"));
            Assert.IsType<RequestScreenServerAction>(Parse(data, "SHW"));

            var screen = session.Screens.Single();
            Assert.Equal(new object[] { "VERKAUF", "MASKE1", false }, new object[] { screen.ProgramName, screen.MaskName, screen.CanClose });
            // REC and POP lines land in the open container's lists, not among the screen's
            // top-level elements.
            Assert.Equal(new[] { "KUNDNR", "LISTE", "LOGO", "ZEICHNUNG" }, screen.Elements.Select(x => x.Name));
            Assert.Equal("42", ((ScreenField)screen.Elements[0]).Value);
            Assert.True(((ScreenImage)screen.Elements[2]).IfsImage);
            Assert.IsType<ScreenCanvas>(screen.Elements[3]);
            Assert.Equal(new[] { "Speichern", "Karte" }, screen.Functions.Select(x => x.Text));
            Assert.Equal("maps {KUNDNR}", Assert.IsType<ScreenfunctionExternalApp>(screen.Functions[1]).CommandLine);
            Assert.IsNotType<ScreenfunctionExternalApp>(screen.Functions[0]);
            var container = (ScreenContainer)screen.Elements[1];
            Assert.Equal("Erster", container.Records.Single().Text);
            Assert.Equal("OPT2", container.Popups.Single().Name);
            Assert.Empty(data.ElementStack);

            Parse(data, "CLS");
            Assert.Empty(session.Screens);
        }

        [Fact]
        public void ParseLine_FillsSessionForMessagesAndThrowsOnUnknownLines()
        {
            // MSG and BFR lines need no parser data, so null is passed. The message type is parsed
            // from its enum name.
            Assert.IsType<RequestMessageboxServerAction>(Parse(null, "MSG\tMESSAGEBOX_RC\tAchtung\tGesperrt"));
            Assert.Equal(MessageType.MESSAGEBOX_RC, session.Message.MessageType);
            Assert.Equal("Gesperrt", session.Message.Text);

            var bfr = Assert.IsType<BinaryFileRequestedAction>(Parse(null, "BFR\tbild.png\t1"));
            Assert.True(bfr.Convert);

            Assert.Throws<RemoteProcessException>(() => Parse(null, "XYZ\t1"));
        }

        [Fact]
        public void ParseLogin_AcceptsOkWithFeaturesAndRefusesAnythingElse()
        {
            // Each column after OK names a supported feature. PRESENTS maps to SupportPresents.
            ProtocolParser.ParseLogin(session, "OK\tPRESENTS");
            Assert.True(session.IsFeatureSupported(ServerFeature.SupportPresents));

            // Any reply other than OK fails, and the second column becomes the exception message.
            var refused = Assert.Throws<LoginFailedException>(() => ProtocolParser.ParseLogin(new SessionData(), "ERR\tFalsches Passwort"));
            Assert.Equal("Falsches Passwort", refused.Message);
        }

        [Fact]
        public void Compose_JoinsValuesWithTabAndEndsWithCr()
        {
            session.Settings["Sprache"] = "DE";
            session.Screens.Add(new ScreenStructure());
            // The canvas contributes no FLD line, while field B with an empty value still produces
            // its trailing tab.
            session.Screens[0].Elements.AddRange(new ScreenElement[] { new ScreenField { Name = "A", Value = "1" }, new ScreenCanvas(), new ScreenField { Name = "B", Value = "" } });

            // A binary answer renders as its number alone: 5 becomes "5\r".
            var answers = ProtocolParser.ComposeSettings(session).Concat(ProtocolParser.ComposeFields(session)).Concat(new[] { new BinaryServerAnswer(5, new MemoryStream()) });

            Assert.Equal(new[] { "SET\tSprache\tDE\r", "FLD\tA\t1\r", "FLD\tB\t\r", "5\r" }, answers.Select(ProtocolParser.ComposeAnswer));
        }
    }
}
