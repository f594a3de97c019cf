using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.GalsaVan.Entities;
using ExcelDataReader;

namespace ELVAZO.NetworkClient.GalsaVan.SourceFileTypes
{
    /// <summary>
    /// Reads the first worksheet of an Excel file (.xlsx) by the rules of <see cref="CsvFile"/>:
    /// the first row's first cell gives the work area, the next row the header, and every row
    /// after that is one record. Empty rows are skipped.
    /// </summary>
    class XlsFile
    {
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static string[] XlsReader(string sourceFile, List<ElvazoPlusLayoutSection> elvazoPlusSection, string targetDir)
        {
            List<string> sectionList = new List<string>();

            ElvazoPlusWriter writer = new ElvazoPlusWriter();

            Dictionary<ElvazoPlusLayoutSection, SectionInfos> sectionInfos = new Dictionary<ElvazoPlusLayoutSection, SectionInfos>();

            try
            {
                using (FileStream stream = File.Open(sourceFile, FileMode.Open, FileAccess.Read))
                using (IExcelDataReader reader = ExcelReaderFactory.CreateOpenXmlReader(stream))
                {
                    // Read bleibt im ersten Arbeitsblatt; NextResult würde zum nächsten wechseln.
                    while (reader.Read())
                    {
                        List<string> work = new List<string>();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            work.Add(Convert.ToString(reader.GetValue(i)));
                        }

                        if (work.All(string.IsNullOrEmpty))
                        {
                            continue;
                        }

                        if (!CsvFile.ProcessLine(work, elvazoPlusSection, sectionInfos, writer, targetDir, sectionList))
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
                logger.DebugFormat("Error von XlsReader: Datei: {0} {1}", sourceFile, E.Message);
                throw new Exception(E.Message);
            }
            finally
            {
                writer.Dispose();
            }

            return sectionList.ToArray();
        }
    }
}
