/*
 * Exercises ElvazoPlusFileConverter.ConvertFile against one shared fixed-width layout, feeding it
 * CSV, XML, hand-built xlsx and SQLite-backed .accdb input. Each input is written into a
 * per-instance temp directory. The test then reads the area file the converter wrote into the
 * "out" subdirectory and compares its lines. xUnit builds a new instance for every test, so each
 * test gets its own directory, and Dispose removes it. Further tests check the layout reader, the
 * line padding helper and the converter's error paths on their own.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ELVAZO.NetworkClient.GalsaVan;
using Mono.Data.Sqlite;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class GalsaVanTests : IDisposable
    {
        /// <summary>
        /// Builds a layout field line: "D", the name padded to 10, 11 spaces, then the start and
        /// end columns right-aligned in 4 characters. Field("NAME", 7, 26) is later shown by
        /// ToString as "Position 7, Länge 26", so the third argument surfaces as Länge.
        /// </summary>
        private static string Field(string name, int position, int end)
        {
            return "D " + name.PadRight(10) + new string(' ', 11) + position.ToString().PadLeft(4) + "   " + end.ToString().PadLeft(4);
        }

        /// <summary>
        /// The comment and blank lines are expected to be skipped. A "Dfilerec_X" line splits a
        /// section into record types. Record-type fields start at column 2 because column 1 holds
        /// the type letter, as in "K5001  100001".
        /// </summary>
        private static readonly string[] Layout =
        {
            "* Kunden und Aufträge", "", "[KUNDEN]", Field("KUNDNR", 1, 6), Field("NAME", 7, 26), Field("ORT", 27, 40),
            "[AUFTRAG]", "Dfilerec_K", Field("AUFNR", 2, 7), Field("KUNDNR", 8, 13),
            "Dfilerec_P", Field("ARTNR", 2, 9), Field("MENGE", 10, 14),
            "[LIEFERUNG]", "Dfilerec_L", Field("LIEFNR", 2, 7), "Dfilerec_A", Field("ARTNR", 2, 9)
        };

        /// <summary>
        /// A fresh GUID-named directory per test instance keeps parallel or repeated runs from
        /// seeing each other's files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string target;

        public GalsaVanTests()
        {
            // ConvertFile writes one file per area, named after the area, into this directory.
            target = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// With null content no file is written, which is how the missing-file case and the
        /// prebuilt xlsx and accdb inputs pass through. Code page 1252 stores ä, ö and ü as single
        /// bytes.
        /// </summary>
        private string[] Convert(string fileName, string content = null)
        {
            var source = Path.Combine(dir, fileName);
            if (content != null)
                File.WriteAllText(source, content, Encoding.GetEncoding(1252));
            return ElvazoPlusFileConverter.ConvertFile(Layout, source, target);
        }

        private string[] Output(string area)
        {
            return File.ReadAllLines(Path.Combine(target, area), Encoding.Default);
        }

        /// <summary>
        /// NAME spans columns 7 to 26, so "Muster; Söhne AG" (16 chars) gets 4 trailing spaces, and
        /// ORT, columns 27 to 40, pads "Zürich" with 8.
        /// </summary>
        private static readonly string[] Kunden = { "KUNDEN", "100001Muster; Söhne AG    Zürich        " };
        /// <summary>
        /// ARTNR spans columns 2 to 9, giving "A-17" plus 4 spaces, and MENGE spans 10 to 14,
        /// giving "5" plus 4.
        /// </summary>
        private static readonly string[] Auftrag = { "AUFTRAG", "K5001  100001", "PA-17    5    ", "PB-2     12   " };

        [Fact]
        public void CsvFile_WritesPlainAndRecordTypeAreas()
        {
            // The first CSV line names the area, the second is the header, and the quoted NAME
            // keeps its semicolon as data.
            Assert.Equal(new[] { "KUNDEN" }, Convert("kunden.csv", "KUNDEN\r\nKUNDNR;NAME;ORT\r\n100001;\"Muster; Söhne AG\";Zürich\r\n"));
            Assert.Equal(Kunden, Output("KUNDEN"));

            // Record-type CSV has one header row per type, led by the type letter, then a blank
            // line before the data rows.
            Assert.Equal(new[] { "AUFTRAG" }, Convert("auftrag.csv", "AUFTRAG\r\nK;AUFNR;KUNDNR\r\nP;ARTNR;MENGE\r\n\r\nK;5001;100001\r\nP;A-17;5\r\nP;B-2;12\r\n"));
            Assert.Equal(Auftrag, Output("AUFTRAG"));

            // Record types other than K and P: the header row's type cell is dropped as the data's is.
            Assert.Equal(new[] { "LIEFERUNG" }, Convert("lieferung.csv", "LIEFERUNG\r\nL;LIEFNR\r\nA;ARTNR\r\nL;7001\r\nA;A-17\r\n"));
            // "L" plus LIEFNR padded to six columns gives "L7001  ", and "A" plus ARTNR padded to
            // eight gives "AA-17    ".
            Assert.Equal(new[] { "LIEFERUNG", "L7001  ", "AA-17    " }, Output("LIEFERUNG"));
        }

        [Fact]
        public void XmlFile_WritesPlainAreaAndSubRecords()
        {
            Assert.Equal(new[] { "KUNDEN" }, Convert("kunden.xml", "<?xml version=\"1.0\" encoding=\"windows-1252\"?><GalsaVan><KUNDEN><KUNDNR>100001</KUNDNR><NAME>Muster; Söhne AG</NAME><ORT>Zürich</ORT></KUNDEN></GalsaVan>"));
            Assert.Equal(Kunden, Output("KUNDEN"));

            // Elements placed directly under AUFTRAG fill the K line, while each <P> element
            // becomes its own P line in document order.
            Assert.Equal(new[] { "AUFTRAG" }, Convert("auftrag.xml", "<GalsaVan><AUFTRAG><AUFNR>5001</AUFNR><KUNDNR>100001</KUNDNR>" +
                "<P><ARTNR>A-17</ARTNR><MENGE>5</MENGE></P><P><ARTNR>B-2</ARTNR><MENGE>12</MENGE></P></AUFTRAG></GalsaVan>"));
            Assert.Equal(Auftrag, Output("AUFTRAG"));

            // A record with sub-records only still writes its K line ahead of them.
            Convert("position.xml", "<GalsaVan><AUFTRAG><P><ARTNR>A-17</ARTNR><MENGE>5</MENGE></P></AUFTRAG></GalsaVan>");
            // Without field values the K line is the bare type letter, with no padding.
            Assert.Equal(new[] { "AUFTRAG", "K", "PA-17    5    " }, Output("AUFTRAG"));
        }

        [Fact]
        public void XlsFile_ReadsFirstWorksheetRowByRow()
        {
            // Digit-only text becomes a numeric value cell and anything else an inline string, so
            // the reader has to accept both cell kinds.
            string Cell(string text) => text.All(char.IsDigit) ? "<c><v>" + text + "</v></c>" : "<c t=\"inlineStr\"><is><t>" + text + "</t></is></c>";
            // The blank entry emits no row element but still uses up its index, so row 4 is absent
            // and the numbering jumps from 3 to 5.
            var rows = new[] { "AUFTRAG", "K|AUFNR|KUNDNR", "P|ARTNR|MENGE", "", "K|5001|100001", "P|A-17|5", "P|B-2|12" }
                .Select((row, i) => row == "" ? "" : "<row r=\"" + (i + 1) + "\">" + string.Concat(row.Split('|').Select(Cell)) + "</row>");
            using (var zip = ZipFile.Open(Path.Combine(dir, "auftrag.xlsx"), ZipArchiveMode.Create))
            {
                void Entry(string name, string xml)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(xml);
                }
                const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                // The workbook lists a single sheet whose r:id resolves through the relationships
                // entry to worksheets/sheet1.xml.
                Entry("xl/workbook.xml", "<workbook xmlns=\"" + main + "\" xmlns:r=\"" + rel + "\"><sheets><sheet name=\"Tabelle1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Entry("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                Entry("xl/worksheets/sheet1.xml", "<worksheet xmlns=\"" + main + "\"><sheetData>" + string.Concat(rows) + "</sheetData></worksheet>");
            }

            Assert.Equal(new[] { "AUFTRAG" }, Convert("auftrag.xlsx"));
            Assert.Equal(Auftrag, Output("AUFTRAG"));
        }

        /// <summary>
        /// Creates a SQLite database at the given name and runs the statements in order. Disposing
        /// the connection closes the file before the converter opens it.
        /// </summary>
        private void Accdb(string fileName, params string[] sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(dir, fileName)))
            {
                connection.Open();
                foreach (var statement in sql)
                    new SqliteCommand(statement, connection).ExecuteNonQuery();
            }
        }

        [Fact]
        public void AccdbFile_WritesTableNamedAfterSection()
        {
            // ARTIKEL names no section and is skipped.
            Accdb("kunden.accdb", "CREATE TABLE KUNDEN (KUNDNR INTEGER, NAME TEXT, ORT TEXT)",
                "INSERT INTO KUNDEN VALUES (100001, 'Muster; Söhne AG', 'Zürich')",
                "CREATE TABLE ARTIKEL (ARTNR TEXT)", "INSERT INTO ARTIKEL VALUES ('A-17')");

            // The integer KUNDNR 100001 comes out as the same six digits the CSV case produces.
            Assert.Equal(new[] { "KUNDEN" }, Convert("kunden.accdb"));
            Assert.Equal(Kunden, Output("KUNDEN"));
        }

        [Fact]
        public void AccdbFileRecordType_WritesEachHeaderWithItsOwnPositions()
        {
            // P rows point to their K row through ID_K, and neither ID column is in the layout, so
            // neither appears in the output.
            Accdb("auftrag.accdb", "CREATE TABLE AUFTRAG_K (ID INTEGER, AUFNR TEXT, KUNDNR TEXT)",
                "CREATE TABLE AUFTRAG_P (ID_K INTEGER, ARTNR TEXT, MENGE INTEGER)",
                "INSERT INTO AUFTRAG_K VALUES (1, '5001', '100001'), (2, '5002', '100002')",
                "INSERT INTO AUFTRAG_P VALUES (2, 'C-9', 1), (1, 'A-17', 5), (1, 'B-2', 12)");

            Assert.Equal(new[] { "AUFTRAG" }, Convert("auftrag.accdb"));
            // Each K line is followed by its own P lines. C-9 was inserted first yet appears after
            // order 5002, under the K row with ID 2.
            Assert.Equal(Auftrag.Concat(new[] { "K5002  100002", "PC-9     1    " }), Output("AUFTRAG"));
        }

        [Fact]
        public void LayoutReader_SkipsCommentsAndSplitsRecordTypes()
        {
            var sections = ElvazoPlusLayoutReader.Reader(Layout);

            // Record-type sections are named area_type, and the "*" comment and blank line yield
            // no section.
            Assert.Equal(new[] { "KUNDEN, 3 Felder", "AUFTRAG_K, 2 Felder", "AUFTRAG_P, 2 Felder", "LIEFERUNG_L, 1 Felder", "LIEFERUNG_A, 1 Felder" }, sections.Select(x => x.ToString()));
            Assert.Equal("NAME, Position 7, Länge 26", sections[0].Fields[1].ToString());
        }

        [Fact]
        public void ElvazoPlusline_PadsToStartAndPadsOrCutsToEnd()
        {
            // Both cases fit padding by start minus the second argument, then fitting the value to
            // end minus start plus one characters. Here 5-1 gives 4 spaces and "abcdefgh" is cut
            // to "abcd"; below, 5-5 gives none and "ab" is padded to 4.
            Assert.Equal("    abcd", SectionHelper.ElvazoPlusline("abcdefgh", 1, 5, 8));
            Assert.Equal("ab  ", SectionHelper.ElvazoPlusline("ab", 5, 5, 8));
        }

        [Fact]
        public void ConvertFile_ErrorPaths()
        {
            // A missing source file and an unsupported extension both surface as
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => Convert("fehlt.csv"));
            Assert.Throws<NotImplementedException>(() => Convert("kunden.txt", "KUNDEN"));

            // An area the layout does not name yields an empty result and writes no file.
            Assert.Empty(Convert("unbekannt.csv", "UNBEKANNT\r\nA;B\r\n1;2\r\n"));
            Assert.Empty(Directory.GetFiles(target));
        }
    }
}
