/*
 * Picks a reader by the source file's extension and lets it turn the file into layout-formatted
 * output in the target directory. The layout lines are parsed once into sections, which go
 * unchanged to the CSV, XLSX, ACCDB or XML reader. That reader returns the names of the areas it
 * wrote, which are collected and returned as an array. A missing source file and an unknown
 * extension both end in a NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ELVAZO.NetworkClient.GalsaVan.Entities;
using ELVAZO.NetworkClient.GalsaVan.SourceFileTypes;

namespace ELVAZO.NetworkClient.GalsaVan
{
    public static class ElvazoPlusFileConverter
    {
        private static readonly IElvazoClientLog logger =
            ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string[] ConvertFile(string[] elvazoPlusLayout, string sourceFile, string targetDir)
        {
            var arbeitsGebiete = new List<string>();
            // File.Exists is also false for a null or empty path, so those inputs reach the else
            // branch and throw.
            if (File.Exists(sourceFile))
            {
                var elvazoPlusSection = ElvazoPlusLayoutReader.Reader(elvazoPlusLayout);

                var ext = Path.GetExtension(sourceFile);
                // Each section is logged through its own ToString, e.g. "Kopf_K, 3 Felder".
                var sections = string.Join("; ", elvazoPlusSection);
                // Matching ignores case, so "data.Csv" takes the CSV branch. A file with no
                // extension gives an empty string and lands in default.
                switch (ext?.ToUpperInvariant())
                {
                    case ".CSV":
                        arbeitsGebiete.AddRange(CsvFile.CsvReader(sourceFile, elvazoPlusSection, targetDir));
                        // Logging happens after the reader returns, so a reader that throws leaves
                        // no import entry for the file.
                        logger.DebugFormat("Import CSV: " + sourceFile + "Section: " + sections + "DIR: " +
                                           targetDir);
                        break;
                    case ".XLSX":
                        arbeitsGebiete.AddRange(XlsFile.XlsReader(sourceFile, elvazoPlusSection, targetDir));
                        logger.DebugFormat("Import XLSX: " + sourceFile + "Section: " + sections + "DIR: " +
                                           targetDir);
                        break;
                    case ".ACCDB":
                        arbeitsGebiete.AddRange(AccdbFile.AccdbReader(sourceFile, elvazoPlusSection, targetDir));
                        logger.DebugFormat("Import ACCDB: " + sourceFile + "Section: " + sections + "DIR: " +
                                           targetDir);
                        break;
                    case ".XML":
                        arbeitsGebiete.AddRange(XmlFile.XmlReader(sourceFile, elvazoPlusSection, targetDir));
                        logger.DebugFormat("Import XML: " + sourceFile + "Section: " + sections + "DIR: " +
                                           targetDir);
                        break;
                    default:
                        logger.DebugFormat("File Type nicht gefunden: " + sourceFile + "Section: " + sections +
                                           "DIR: " + targetDir);
                        throw new NotImplementedException("File Type nicht gefunden: " + ext);
                }
            }
            else
            {
                throw new NotImplementedException("Es wurde keine Datei ausgewählt:" + sourceFile);
            }
            return arbeitsGebiete.ToArray();
        }
    }
}
