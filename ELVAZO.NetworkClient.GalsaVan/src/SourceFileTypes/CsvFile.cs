using System;
using System.Collections.Generic;
using System.IO;

using ELVAZO.NetworkClient.GalsaVan.Entities;

using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.GalsaVan.SourceFileTypes
{
    /// <summary>
    /// Reads a semicolon-separated file in Windows-1252. The first line gives the work area, the
    /// second line the header, and every line after that is one record.
    /// </summary>
    class CsvFile
    {
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so it holds the work area from the most recent call that found a valid one.
        /// </summary>
        public static string FileName;

        public static string[] CsvReader(string sourceFile, List<ElvazoPlusLayoutSection> elvazoPlusSection, string targetDir)
        {

            List<string> sectionList = new List<string>();

            ElvazoPlusWriter writer = new ElvazoPlusWriter();

            StreamReader file = new StreamReader(sourceFile, Encoding.GetEncoding(1252));

            int linesCounter = 0;
            Dictionary<ElvazoPlusLayoutSection, SectionInfos> sectionInfos = new Dictionary<ElvazoPlusLayoutSection, SectionInfos>();

            try
            {
                while (!file.EndOfStream)
                {
                    bool notSeparate = false;
                    int charCounter = 0;
                    int actCounter = 0;
                    string line = file.ReadLine();

                    if (!string.IsNullOrEmpty(line))
                    {

                        List<string> work = new List<string>();

                        foreach (var c in line)
                        {
                            actCounter++;
                            // Double quotes switch separator handling on and off, so a semicolon
                            // inside quotes stays part of the field. The enclosing quote marks
                            // are taken off as the field is added.
                            if (c == '"')
                            {
                                notSeparate = !notSeparate;
                            }
                            else if (c == ';')
                            {
                                if (!notSeparate)
                                {
                                    // actCounter includes the separator, so subtracting 1 leaves
                                    // it out. For "ab;cd", "ab" is taken and the next field starts
                                    // at index 3.
                                    work.Add(Unquote(line.Substring(charCounter, actCounter - 1)));
                                    charCounter += actCounter;
                                    actCounter = 0;
                                }
                            }
                        }

                        // Adds the last field after the final separator. An empty line is skipped
                        // completely and produces no field.
                        work.Add(Unquote(line.Substring(charCounter, actCounter)));

                        linesCounter++;

                        if (!ProcessLine(work, elvazoPlusSection, sectionInfos, writer, targetDir, sectionList))
                        {
                            break;
                        }
                    }
                }

                if (sectionInfos.Count != 0)
                {
                    writer.WriteEndOfFile();
                }
            }
            catch (Exception E)
            {
                logger.DebugFormat("Error von CsvReader: Datei: {0} {1}", sourceFile, E.Message);
                throw new Exception(E.Message);
            }
            finally
            {
                // Closes the reader and the target file even when reading fails or the work area
                // is invalid.
                file.Close();
                writer.Dispose();
            }

            return sectionList.ToArray();
        }

        /// <summary>
        /// Verarbeitet eine Zeile: die erste gibt das Arbeitsgebiet, die nächste(n) den Kopfsatz,
        /// jede weitere einen Satz. Gibt false zurück, wenn das Arbeitsgebiet ungültig ist. XlsFile
        /// liest seine Zeilen nach denselben Regeln.
        /// </summary>
        internal static bool ProcessLine(List<string> work, List<ElvazoPlusLayoutSection> elvazoPlusSection, Dictionary<ElvazoPlusLayoutSection, SectionInfos> sectionInfos, ElvazoPlusWriter writer, string targetDir, List<string> sectionList)
        {
            // noch keine Sections gefunden
            if (sectionInfos.Count == 0)
            {
                // kann bei Csv-Datei ReSpec als erste Element des Arbeitsgebiets immer entnommen werden
                string arbeitsgebiet = work[0].Trim();

                sectionInfos = SectionHelper.InitSection(elvazoPlusSection, sectionInfos, arbeitsgebiet);

                if (sectionInfos.Count == 0)
                {
                    logger.DebugFormat("Ungültiges Arbeitsgebiet '{0}'", arbeitsgebiet);
                    return false;
                }

                // erst an dieser Stelle Datei schreiben

                writer.InitStreamWriter(targetDir, arbeitsgebiet);

                FileName = arbeitsgebiet;

                sectionList.Add(arbeitsgebiet);
            }

            // erstmaliges ermitteln der Headerinformationen
            else if (sectionInfos.Any(x => x.Value == null))
            {
                SectionHelper.AddHeader(work, sectionInfos);
            }
            else
            {
                // Vergleich und Zuordnung Header <-> ElvazoPlus
                ElvazoPlusLayoutSection currentElvazoPlusSection = null;
                SectionInfos currentHeader = null;
                string[] currentWorkLine = null;

                currentElvazoPlusSection = SectionHelper.FieldMatching(work, elvazoPlusSection, sectionInfos, out currentHeader, out currentWorkLine);

                var plusline = new StringBuilder();

                int beginn = 1;

                if (currentElvazoPlusSection.RecordType != 0)
                {
                    plusline.Append(currentElvazoPlusSection.RecordType);
                    beginn = 2;
                }

                for (int i = 0; i < currentElvazoPlusSection.Fields.Count; i++)
                {
                    ElvazoPlusLayoutField elvazoPlusLayoutField = currentElvazoPlusSection.Fields[i];


                    var headerPos = currentHeader.HeaderInfos.FirstOrDefault(x => x.Name == elvazoPlusLayoutField.Name);

                    // exalng is skipped here as it is in the XML reader.
                    if (elvazoPlusLayoutField.Name != "exalng")
                    {
                        if (headerPos != null)
                        {
                            if (currentWorkLine != null)
                            {
                                plusline.Append(SectionHelper.ElvazoPlusline(currentWorkLine[headerPos.Pos], beginn, elvazoPlusLayoutField.Position, elvazoPlusLayoutField.Length));
                                beginn = elvazoPlusLayoutField.Length + 1;
                            }
                        }
                    }
                }

                // Schreiben in Datei

                writer.WriteLines(plusline.ToString());
            }
            return true;
        }

        /// <summary>
        /// Entfernt die umschliessenden Anführungszeichen eines Feldes; sie gehören zur CSV-Syntax,
        /// nicht zum Wert.
        /// </summary>
        private static string Unquote(string field)
        {
            return field.Length > 1 && field[0] == '"' && field[field.Length - 1] == '"' ? field.Substring(1, field.Length - 2) : field;
        }
    }
}
