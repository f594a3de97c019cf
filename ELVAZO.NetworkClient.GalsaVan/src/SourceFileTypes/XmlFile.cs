/*
 * Parses the whole XML file into an XPath document and walks the root's child elements, one record
 * each. The first record's element name fixes the work area and selects its layout sections. The
 * writer is opened then, and the name is what the method returns. Each record's single-letter
 * children become separate sub-record lines found by record type, and its other children become
 * fields of the main section. The main line is written first, then the sub-record lines. The
 * writer is closed in every case, and end of file is written only when a work area was found.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using ELVAZO.NetworkClient.GalsaVan.Entities;

using System.Linq;

namespace ELVAZO.NetworkClient.GalsaVan.SourceFileTypes
{
    /// <summary>
    /// Reads an XML file whose root element is GalsaVan. Each child element is one record of the
    /// work area named by that element.
    /// </summary>
    class XmlFile
    {
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static string[] XmlReader (string sourceFile, List<ElvazoPlusLayoutSection> elvazoPlusSection, string targetDir)
        {
            List<ElvazoPlusLayoutSection> sections = new List<ElvazoPlusLayoutSection>();
            List<string> sectionList = new List<string>();

            XPathDocument document;
            // DTDs are ignored and no resolver is set, so the reader fetches no external resources
            // while parsing.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (System.Xml.XmlReader sourceReader = System.Xml.XmlReader.Create(sourceFile, readerSettings))
            {
                // The document is fully loaded before the reader is closed; the navigator then
                // works on that in-memory copy.
                document = new XPathDocument(sourceReader);
            }
            XPathNavigator navigator = document.CreateNavigator();
            // If the root element is not GalsaVan, nothing matches, no file is written and an
            // empty array is returned.
            XPathNodeIterator iterator = navigator.Select("/GalsaVan/*");

            ElvazoPlusWriter writer = new ElvazoPlusWriter();     
            try
            {
                while (iterator.MoveNext())
                {
                    ElvazoPlusLayoutSection section = null;
                    Dictionary<string, string> fields = new Dictionary<string, string>();
                    List<KeyValuePair<ElvazoPlusLayoutSection, Dictionary<string, string>>> sectionFields = new List<KeyValuePair<ElvazoPlusLayoutSection, Dictionary<string, string>>>();

                    var actual = iterator.Current.Clone();            

                    // The work area is taken only from the first record; later records are not
                    // checked against it.
                    if (sections.Count == 0)
                    {
                        var currentSection = actual.Name;
                        // Several sections with the same name mean the work area has several
                        // record types, such as K and P.
                        sections = elvazoPlusSection.Where(x => x.Name == currentSection).ToList();

                        if (sections.Count == 0)
                        {
                            logger.DebugFormat("Ungültiges Arbeitsgebiet '{0}'", currentSection);
                            // Leaves with nothing written; sections stays empty, so no end of file
                            // follows.
                            break;
                        }

                        writer.InitStreamWriter(targetDir, currentSection);

                        sectionList.Add(currentSection);
                    }

                    XPathNodeIterator iteratorFields = actual.Select("*");

                    while (iteratorFields.MoveNext())
                    {
                        var nav = iteratorFields.Current.Clone();
                        var currentField = nav.Name;

                        // A pos element is treated as record type P.
                        if (currentField == "pos")
                        {
                            currentField = "P";
                        }

                        if (sections.Count > 1)
                        {
                            if (currentField.Length == 1)
                            {
                                // A one-letter child names a sub-record; its own children become
                                // the fields of the section with that record type.
                                ElvazoPlusLayoutSection subSection = sections.FirstOrDefault(x => x.RecordType == currentField[0]);

                                XPathNodeIterator iteratorSubFields = nav.Select("*");

                                var subFields = ProcessFields(iteratorSubFields);

                                sectionFields.Add(new KeyValuePair<ElvazoPlusLayoutSection, Dictionary<string, string>>(subSection, subFields));

                                continue;
                            }
                            else
                            {
                                section = sections.FirstOrDefault(x => x.RecordType == 'K');
                            }
                        }
                        else
                        {
                            section = sections.FirstOrDefault();
                        }

                        var f = ProcessField(nav);

                        // Dictionary.Add throws on a repeated child name, and that exception ends
                        // the whole file.
                        fields.Add(f.Key, f.Value);
                    }

                    // A record whose children are all sub-records is still the K record (the one
                    // section with a single record type), so its line keeps them behind it.
                    if (section == null)
                    {
                        section = sections.Count > 1 ? sections.FirstOrDefault(x => x.RecordType == 'K') : sections.FirstOrDefault();
                    }

                    // The main record goes first, so its line comes before its sub-record lines.
                    sectionFields.Insert(0, new KeyValuePair<ElvazoPlusLayoutSection, Dictionary<string, string>>(section, fields));

                    foreach (var sectionField in sectionFields)
                    {
                        var plusline = new StringBuilder();

                        int beginn = 1;

                        if (sectionField.Key.RecordType != 0)
                        {
                            plusline.Append(sectionField.Key.RecordType);
                            beginn = 2;
                        }

                        // Fields are written in the dictionary's enumeration order, not in the
                        // layout's field order.
                        foreach (var field in sectionField.Value)
                        {
                            ElvazoPlusLayoutField elvazoPlusLayoutField = sectionField.Key.Fields.FirstOrDefault(x => x.Name == field.Key);

                            if (elvazoPlusLayoutField != null)
                            {
                                if (field.Key != "exalng")
                                {
                                    if (field.Value != null)
                                    {
                                        plusline.Append(SectionHelper.ElvazoPlusline(field.Value, beginn, elvazoPlusLayoutField.Position, elvazoPlusLayoutField.Length));
                                        // The next start follows the field's length; with a record
                                        // type, beginn starts at 2, and a field of length 8 makes
                                        // it 9.
                                        beginn = elvazoPlusLayoutField.Length + 1;
                                    }
                                }
                            }
                            else
                            {
                                // Unknown fields are logged and left out, and beginn stays where
                                // it was.
                                logger.DebugFormat("Unbekanntes Feld '{0}'", field.Key);
                            }
                        }

                        writer.WriteLines(plusline.ToString());
                    }
                }

                if (sections.Count != 0)
                {
                    writer.WriteEndOfFile();

                }
            }
            catch (Exception E)
            {
                logger.DebugFormat("Error von XmlReader: Datei: {0} {1}", sourceFile, E.Message);
                // Only the message is rethrown; the finally block still closes the writer.
                throw new Exception(E.Message);
            }
            finally
            {
                writer.Dispose();
            }

            return sectionList.ToArray();
        }


        /// <summary>
        /// Collects a sub-record's child elements as name and value pairs; a repeated name throws.
        /// </summary>
        private static Dictionary<string, string> ProcessFields(XPathNodeIterator iteratorFields)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            while (iteratorFields.MoveNext())
            {
                var x = iteratorFields.Current.Clone();
                var kv = ProcessField(x);
                fields.Add(kv.Key, kv.Value);
            }
            return fields;
        }

        private static KeyValuePair<string, string> ProcessField(XPathNavigator navField)
        {
            // The element's Value is the concatenated text of all its descendants, and Name
            // includes any prefix.
            return new KeyValuePair<string, string>(navField.Name, navField.Value);
        }

      
    }
}
