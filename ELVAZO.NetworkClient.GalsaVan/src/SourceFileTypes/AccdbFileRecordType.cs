/*
 * Converts an Access database into one output file for a single work area, writing one line per
 * record. It reads the non-system tables, keeping the last table whose name ends in K and the last
 * ending in P. It builds a header from their columns, and it opens the writer for the work area
 * taken from the table name. For each K row it writes the K line, then queries and writes the P
 * rows linked to it through ID_K. All state lives in static fields, so every call overwrites the
 * tables, counts and writer state left by the previous call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using ELVAZO.NetworkClient.GalsaVan.Entities;

namespace ELVAZO.NetworkClient.GalsaVan.SourceFileTypes
{
    class AccdbFileRecordType
    {
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One writer is shared by every call; it is opened per work area in AccdbReaderRecordType
        /// and used by WriteValues.
        /// </summary>
        private static readonly ElvazoPlusWriter _elvazoPlusWriter = new ElvazoPlusWriter();

        /// <summary>
        /// Holds the name of the last K or P table seen in the schema loop; the work area and the
        /// per-row query both read it.
        /// </summary>
        private static string _tableName;
        private static int _rowsCountK;
        private static int _columnsCountK;
        private static int _rowsCountP;
        private static int _columnsCountP;

        private static DataTableCollection _dataTableCollectionK;
        private static DataTableCollection _dataTableCollectionP;

        public static string[] AccdbReaderRecordType(OleDbConnection connection, List<ElvazoPlusLayoutSection> elvazoPlusSection, string targetDir)
        {
            Dictionary<ElvazoPlusLayoutSection, SectionInfos> sectionInfos = new Dictionary<ElvazoPlusLayoutSection, SectionInfos>();
            List<string> sectionList = new List<string>();

            try
            {
                DataTable schemaTables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                if (schemaTables != null)
                {
                    int tableCount = 0;
                    foreach (DataRow row in schemaTables.Rows)
                    {
                        // Skips the Access system tables, whose names contain MSys; tables ending
                        // in neither K nor P are ignored as well.
                        if (!row["TABLE_NAME"].ToString().Contains("MSys"))
                        {
                            sectionInfos = new Dictionary<ElvazoPlusLayoutSection, SectionInfos>();
                            
                            OleDbCommand selectSql = connection.CreateCommand();

                            if (row["TABLE_NAME"].ToString().EndsWith("K"))
                            {
                                selectSql.CommandText = "SELECT * FROM [" + row["TABLE_NAME"] + "]";

                                OleDbDataAdapter adapterK = new OleDbDataAdapter(selectSql);

                                var datasetK= new System.Data.DataSet();
                                adapterK.Fill(datasetK);

                                // Fill with a single SELECT yields one table, so index 0 is the
                                // whole K table; a later K table replaces it.
                                _dataTableCollectionK = datasetK.Tables;

                                // These K counts drive the header pass and the main row loop; the
                                // P counts set here serve only the header.
                                _rowsCountK = _dataTableCollectionK[0].Rows.Count;
                                _columnsCountK = _dataTableCollectionK[0].Columns.Count;
                                _tableName = row["TABLE_NAME"].ToString();
                                tableCount++;
                            }
                            else if (row["TABLE_NAME"].ToString().EndsWith("P"))
                            {
                                selectSql.CommandText = "SELECT * FROM [" + row["TABLE_NAME"] + "]";
                                OleDbDataAdapter adapterP = new OleDbDataAdapter(selectSql);

                                var datasetP = new DataSet();
                                adapterP.Fill(datasetP);

                                _dataTableCollectionP = datasetP.Tables;

                                _rowsCountP = _dataTableCollectionP[0].Rows.Count;
                                _columnsCountP = _dataTableCollectionP[0].Columns.Count;
                                _tableName = row["TABLE_NAME"].ToString();
                                tableCount++;
                            }
                        }
                    }

                    // tableCount counts the K and P tables found. Pass 0 builds the header from
                    // the K columns and pass 1 from the P columns, so a file with only one of them
                    // leaves the other pass unbuilt.
                    for (int k = 0; k < tableCount; k++)
                    {
                        // Column names become header entries, with the ID column renamed to K (or
                        // ID_K to P) so it matches the record-type marker put at the front of each
                        // data line.
                        List<string> header = new List<string>();

                        if (k == 0)
                        {
                            for (int j = 0; j < _columnsCountK; j++)
                            {
                                if (_dataTableCollectionK[0].Columns[j].ColumnName == "ID")
                                {
                                    header.Add("K");
                                }
                                else
                                {
                                    header.Add(_dataTableCollectionK[0].Columns[j].ColumnName);
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < _columnsCountP; j++)
                            {
                                if (_dataTableCollectionP[0].Columns[j].ColumnName == "ID_K")
                                {
                                    header.Add("P");
                                }
                                else
                                {
                                    header.Add(_dataTableCollectionP[0].Columns[j].ColumnName);
                                }
                            }
                        }

                        // noch keine Sections gefunden
                        if (sectionInfos.Count == 0)
                        {
                            // kann bei Access-Datei ReSpec Arbeitsgebiet immer entnommen werden (Tabellenname - K bzw. P)
                            string arbeitsgebiet = _tableName.Substring(0,_tableName.Length - 2);

                            // InitSection returns the section map for this work area; an empty map
                            // means the layout has no such area.
                            sectionInfos = SectionHelper.InitSection(elvazoPlusSection, sectionInfos, arbeitsgebiet);

                            if (sectionInfos.Count == 0)
                            {
                                logger.DebugFormat("Ungültiges Arbeitsgebiet '{0}'", arbeitsgebiet);
                                // Leaves the header loop with nothing written; the empty map then
                                // skips all row output and an empty array is returned.
                                break;
                            }

                            // erst an dieser Stelle Datei schreiben

                            _elvazoPlusWriter.InitStreamWriter(targetDir, arbeitsgebiet);

                            // This branch runs only while the map is empty, so the returned array
                            // holds at most one work area name.
                            sectionList.Add(arbeitsgebiet);
                        }

                        // erstmaliges ermitteln der Headerinformationen
                        if (sectionInfos.Any(x => x.Value == null))
                        {
                            // Runs while any section still has no header info, so the K header and
                            // then the P header can each fill their sections.
                            SectionHelper.AddHeader(header, sectionInfos);
                        }
                    }

                    // Without a valid work area no rows are read and no end-of-file is written.
                    if (sectionInfos.Count != 0)
                    {
                        for (int i = 0; i < _rowsCountK; i++)
                        {
                            List<string> work = new List<string>();

                            ElvazoPlusLayoutSection currentElvazoPlusSection = null;
                            SectionInfos currentHeader = null;
                            string[] currentWorkLine = null;

                            // The K row's ID is kept to select its P rows after the K line is
                            // written, so each K line is followed by its own P lines.
                            object id = _dataTableCollectionK[0].Rows[i]["ID"];

                            work.Add("K");

                            // Column 0 is left out and replaced by the K marker added above; the
                            // remaining columns are taken as text.
                            for (int j = 1; j < _columnsCountK; j++)
                            {
                                work.Add(_dataTableCollectionK[0].Rows[i].ItemArray[j].ToString());
                            }

                            // FieldMatching chooses the layout section for this line and returns,
                            // through out parameters, the matching header and the line's values.
                            currentElvazoPlusSection = SectionHelper.FieldMatching(work, elvazoPlusSection, sectionInfos, out currentHeader, out currentWorkLine);

                            WriteValues(currentElvazoPlusSection, currentWorkLine, currentHeader);

                            // neuer Befehl mit ID_K=..
                            OleDbCommand selectSql = connection.CreateCommand();

                            // OleDb binds ? parameters by position, so the parameter name below
                            // does not matter; the query runs against the last table stored in
                            // _tableName.
                            selectSql.CommandText = "SELECT * FROM [" + _tableName + "] WHERE ID_K = ?";
                            selectSql.Parameters.AddWithValue("@ID_K", id);

                            OleDbDataAdapter adapterP = new OleDbDataAdapter(selectSql);

                            var datasetP = new DataSet();
                            adapterP.Fill(datasetP);

                            var dataTableCollectionP = datasetP.Tables;

                            // Local counts are used here, leaving the static P fields as they were
                            // set from the schema loop.
                            var rowsCountP = dataTableCollectionP[0].Rows.Count;
                            var columnsCountP = dataTableCollectionP[0].Columns.Count;

                            for (int k = 0; k < rowsCountP; k++)
                            {
                                work = new List<string>();

                                work.Add("P");

                                for (int j = 1; j < columnsCountP; j++)
                                {
                                    work.Add(dataTableCollectionP[0].Rows[k].ItemArray[j].ToString());
                                }

                                currentElvazoPlusSection = SectionHelper.FieldMatching(work, elvazoPlusSection, sectionInfos, out currentHeader, out currentWorkLine);

                                WriteValues(currentElvazoPlusSection, currentWorkLine, currentHeader);
                            }
                        }

                        // The end of file is written once, after all K rows and their P rows.
                        _elvazoPlusWriter.WriteEndOfFile();
                    }
                }
            }
            catch (Exception E)
            {
                // Logs the error and closes the shared writer, then rethrows with only the
                // message, so the stack trace is lost.
                logger.DebugFormat("Error von AccdbReader Recordtype K und P: {0}", E.Message);
                _elvazoPlusWriter.Dispose();
                throw new Exception(E.Message);
            }

            // Returns the work area name, or an empty array when none was valid.
            return sectionList.ToArray();
        }

        /// <summary>
        /// Builds one fixed-layout line for a record from the section's layout fields and writes it
        /// through the shared writer.
        /// </summary>
        private static void WriteValues(ElvazoPlusLayoutSection currentElvazoPlusSection, string[] work,
                                        SectionInfos currentHeader)
        {
            try
            {
                var plusline = new System.Text.StringBuilder();
                var beginn = 1;

                // A nonzero RecordType is written as the first character, so the first field then
                // starts at 2 instead of 1.
                if (currentElvazoPlusSection.RecordType != 0)
                {
                    plusline.Append(currentElvazoPlusSection.RecordType);
                    beginn = 2;
                }

                for (int i = 0; i < currentElvazoPlusSection.Fields.Count; i++)
                {
                    ElvazoPlusLayoutField elvazoPlusLayoutField = currentElvazoPlusSection.Fields[i];

                    // A layout field without a matching header column is skipped and beginn is not
                    // advanced.
                    var headerPos = currentHeader.HeaderInfos.FirstOrDefault(x => x.Name == elvazoPlusLayoutField.Name);

                    if (headerPos != null)
                    {

                        if (work != null)
                        {

                            // ElvazoPlusline receives the value and the current start with the
                            // field's layout Position and Length.
                            plusline.Append(SectionHelper.ElvazoPlusline(work[headerPos.Pos], beginn,
                                                                       elvazoPlusLayoutField.Position, elvazoPlusLayoutField.Length));
                            // The next start follows the field's length; after the record type, a
                            // field of length 8 makes the next start 9.
                            beginn = elvazoPlusLayoutField.Length + 1;
                        }
                    }
                }

                // The line is written even when no field matched, then holding only the record
                // type or nothing at all.
                _elvazoPlusWriter.WriteLines(plusline.ToString());
            }
            catch (Exception E)
            {
                logger.DebugFormat("Error von AccdbReader Recordtype K und P: {0}", E.Message);
                // The rethrown exception reaches the outer catch of AccdbReaderRecordType, which
                // logs it again and closes the writer.
                throw new Exception(E.Message);
            }

        }
    }
}
