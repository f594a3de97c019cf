/*
 * Converts the tables of an Access database, opened through the ACE OLE DB provider, into
 * layout-formatted files. Tables whose names contain "MSys" are ignored. If a table name ends in K
 * or P, the whole connection goes to AccdbFileRecordType and no further tables are read. Any other
 * table is loaded with SELECT *, and its column names are matched to the layout section of the
 * same name. Each data row then becomes one fixed-width line in a file named after that section.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Text;
using ELVAZO.NetworkClient.GalsaVan.Entities;

namespace ELVAZO.NetworkClient.GalsaVan.SourceFileTypes
{
    internal class AccdbFile
    {
        private static readonly IElvazoClientLog logger =
            ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so the current table name is shared by every call of AccdbReader, not kept per
        /// call.
        /// </summary>
        private static string _tableName;

        public static string[] AccdbReader(string sourceFile, List<ElvazoPlusLayoutSection> elvazoPlusSection, string targetDir)
        {
            var cs = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={sourceFile};Persist Security Info=False;";
            var conn = new OleDbConnection();
            var areaNames = new List<string>();

            try
            {
                conn.ConnectionString = cs;
                conn.Open();
                // Null restrictions list every table, including system tables, which the name
                // filter below drops.
                var schemaTables = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                if (schemaTables != null)
                {
                    foreach (DataRow schemaRow in schemaTables.Rows)
                    {
                        // Each table gets its own writer and its own section map.
                        var writer = new ElvazoPlusWriter();
                        var secList = new Dictionary<ElvazoPlusLayoutSection, SectionInfos>();
                        if (!schemaRow["TABLE_NAME"].ToString().Contains("MSys"))
                        {
                            _tableName = schemaRow["TABLE_NAME"].ToString();
                            if (_tableName.EndsWith("K") || _tableName.EndsWith("P"))
                            {
                                areaNames.AddRange(AccdbFileRecordType.AccdbReaderRecordType(conn, elvazoPlusSection,
                                    targetDir));
                                logger.DebugFormat("Arbeitsgebiet '{0}'", _tableName);
                                // This break leaves the table loop, so tables listed after a K or
                                // P table are not processed here.
                                break;
                            }
                            logger.DebugFormat("Arbeitsgebiet '{0}'", _tableName);
                            var cmd = conn.CreateCommand();
                            cmd.CommandText = "SELECT * FROM [" + _tableName.Replace("]", "]]") + "]";
                            var da = new OleDbDataAdapter(cmd);
                            var ds = new DataSet();
                            da.Fill(ds);
                            var dts = ds.Tables;
                            // A table with no rows never enters the loop, so no header is read and
                            // no file is written for it.
                            var rows = dts[0].Rows.Count;
                            var cols = dts[0].Columns.Count;
                            for (var b = 0; b < rows; b++)
                            {
                                var list = new List<string>();
                                if (secList.Count == 0)
                                {
                                    foreach (DataColumn s in dts[0].Columns)
                                    {
                                        list.Add(s.ToString());
                                    }
                                    // The first pass uses column names instead of a data row, and
                                    // decrementing b replays row 0 as data. With 3 rows, b goes 0
                                    // (header), then 0, 1, 2.
                                    b--;
                                }
                                else
                                {
                                    for (var h = 0; h < cols; h++)
                                    {
                                        list.Add(dts[0].Rows[b].ItemArray[h].ToString());
                                    }
                                }

                                if (secList.Count == 0)
                                {
                                    // The table name must equal a layout section name; if none
                                    // matches, secList stays empty and the table is skipped.
                                    secList = SectionHelper.InitSection(elvazoPlusSection, secList, _tableName);
                                    // Leaving the row loop with secList empty also skips
                                    // WriteEndOfFile below.
                                    if (secList.Count == 0) break;
                                }
                                // While any matched section still lacks header info, rows go to
                                // AddHeader instead of being written. With a single section, only
                                // the column-name row does.
                                if (secList.Any(x => x.Value == null))
                                {
                                    var section = SectionHelper.AddHeader(list, secList);
                                    if (section != null)
                                    {
                                        if (secList.Count == 0)
                                        {
                                            logger.DebugFormat("Ungültiges Arbeitsgebiet '{0}'", section.Name);
                                            break;
                                        }

                                        // Creates the output file for the section in targetDir and
                                        // reports its name to the caller.
                                        writer.InitStreamWriter(targetDir, section.Name);
                                        areaNames.Add(section.Name);
                                    }
                                }
                                else
                                {
                                    SectionInfos currentHeader;
                                    string[] work;

                                    var currentElvazoPlusSection = SectionHelper.FieldMatching(list, elvazoPlusSection, secList, out currentHeader,
                                        out work);

                                    var plusline = new StringBuilder();

                                    // Columns are 1-based; a record type character fills column 1,
                                    // so the fields start at column 2.
                                    var previousPosition = 1;

                                    if (currentElvazoPlusSection.RecordType != 0)
                                    {
                                        plusline.Append(currentElvazoPlusSection.RecordType);
                                        previousPosition = 2;
                                    }

                                    for (var f = 0; f < currentElvazoPlusSection.Fields.Count; f++)
                                    {
                                        var elvazoPlusLayoutField = currentElvazoPlusSection.Fields[f];
                                        var currentField =
                                            currentHeader.HeaderInfos.FirstOrDefault(x => x.Name == elvazoPlusLayoutField.Name);
                                        // Skipped fields leave previousPosition unchanged, so the
                                        // next written field's leading spaces cover their columns.
                                        if (elvazoPlusLayoutField.Name == "exalng") continue;
                                        if (currentField == null) continue;
                                        if (work == null) continue;

                                        // Length acts as the field's end column. With
                                        // previousPosition 2, Position 5 and Length 12, the call
                                        // adds 3 spaces and passes the value to PadExactRight with
                                        // width 8; previousPosition then becomes 13.
                                        plusline.Append(SectionHelper.ElvazoPlusline(work[currentField.Pos], previousPosition,
                                            elvazoPlusLayoutField.Position, elvazoPlusLayoutField.Length));

                                        previousPosition = elvazoPlusLayoutField.Length + 1;
                                    }
                                    writer.WriteLines(plusline.ToString());
                                }
                            }
                        }
                        // Only tables that matched a section have an open writer to close.
                        if (secList.Count != 0)
                        {
                            writer.WriteEndOfFile();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The connection is closed before rethrowing so a failure does not leave it open.
                logger.DebugFormat("Error von AccdbReader: Datei: {0} {1}", sourceFile, ex.Message);
                conn.Close();
                // The new exception keeps only the message; the original stack trace is lost.
                throw new Exception(ex.Message);
            }
            conn.Close();

            // Holds the names from the record-type reader and those of files written here, in
            // processing order.
            return areaNames.ToArray();
        }
    }

}
