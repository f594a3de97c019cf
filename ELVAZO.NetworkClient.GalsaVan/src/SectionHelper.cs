using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ELVAZO.NetworkClient.GalsaVan.Entities;

namespace ELVAZO.NetworkClient.GalsaVan
{
    internal class SectionHelper
    {
        private static readonly IElvazoClientLog logger =
            ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initialisiert alle Strecken in der Section Liste.
        /// </summary>
        /// <param name="elvazoPlusSection">The elvazo plus section.</param>
        /// <param name="sectionList">The section list.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <returns></returns>
        public static Dictionary<ElvazoPlusLayoutSection, SectionInfos> InitSection(List<ElvazoPlusLayoutSection> elvazoPlusSection, Dictionary<ElvazoPlusLayoutSection, SectionInfos> sectionList, string sectionName)
        {
            // Adds every section whose name matches, so a work area with several record types gets
            // several keys. The value stays null until its header is parsed; adding a key already
            // present throws.
            foreach (var item in elvazoPlusSection.Where(x => x.Name == sectionName))
            {
                sectionList.Add(item, null);
            }
            // Zero means the work area has no layout section; the caller must check this and not
            // proceed.
            if (sectionList.Count == 0)
            {
                logger.DebugFormat("Ungültiges Arbeitsgebiet '{0}'", sectionName);
            }
            return sectionList;
        }

        /// <summary>
        /// Hinzufügen der Kopfsätze und der sectionen in die Liste der für die jeweiligen records/sections
        /// benötigten Informationen.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="sectionList">The section list.</param>
        /// <returns></returns>
        public static ElvazoPlusLayoutSection AddHeader(List<string> list, Dictionary<ElvazoPlusLayoutSection, SectionInfos> sectionList)
        {
            ElvazoPlusLayoutSection section;
            // With several record types the first character of the first cell picks the section;
            // an empty first cell or an unknown type yields null and no header is stored.
            if (sectionList.Count > 1)
            {
                section = list[0].Length > 0 ? sectionList.Keys.FirstOrDefault(x => x.RecordType == list[0][0]) : null;
            }
            else
            {
                section = sectionList.Keys.First();
            }

            if (section != null)
            {
                // With several sections the first cell is the record type, whatever its letter; it
                // is dropped here as FieldMatching drops it from the data.
                var header = ParseSectionInfo(list.ToArray(), sectionList.Count > 1);
                sectionList[section] = header;
                return section;
            }
            return null;
        }

        /// <summary>
        /// Felder werden matchen mit ihren section-Informationen.
        /// current Section wird refereneziert mit dictionary key und current field wird dementsprechend
        /// als Feld in Dictionary's Value angelegt
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="elvazoPlusSection">The elvazo plus section.</param>
        /// <param name="sectionList">The section list.</param>
        /// <param name="currentHeader">The current header.</param>
        /// <param name="work">The work.</param>
        /// <returns></returns>
        public static ElvazoPlusLayoutSection FieldMatching(List<string> list, List<ElvazoPlusLayoutSection> elvazoPlusSection, Dictionary<ElvazoPlusLayoutSection, SectionInfos> sectionList, out SectionInfos currentHeader, out string[] work)
        {
            // With several sections the first cell holds the record type and is dropped from the
            // data; with one section every cell is data.
            ElvazoPlusLayoutSection currentSection;
            if (sectionList.Count > 1)
            {
                if (list[0].Length > 0)
                {
                    currentSection = sectionList.Keys.FirstOrDefault(x => x.RecordType == list[0][0]);
                    // An unknown record type makes currentSection null and this indexer throws.
                    currentHeader = sectionList[currentSection];
                    work = list.Skip(1).ToArray();
                    return currentSection;
                }
                else
                {
                    currentHeader = null;
                    // An empty first cell yields a null section and an empty data array; callers
                    // must handle the null.
                    work = new string[0];
                    return null;
                }
            }
            currentSection = sectionList.Keys.First();
            currentHeader = sectionList[currentSection];
            work = list.ToArray();
            return currentSection;
        }

        /// <summary>
        /// Holt die Daten eines Kopfsatzes ohne selektion des Typs in die HeaderInfos
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <param name="hasRecordId">if set to <c>true</c> [has record identifier].</param>
        /// <returns></returns>
        public static SectionInfos ParseSectionInfo(string[] headers, bool hasRecordId)
        {
            var sectionInfo = new SectionInfos();
            var arr = headers;
            if (hasRecordId)
            {
                arr = headers.Skip(1).ToArray();
            }
            else
            {
                // If any column is named "K" or "P", the first column is dropped as the record
                // identifier. This looks at every column but always drops just the first.
                for (var b = 0; b < arr.Length; b++)
                {
                    if (arr[b] == "K" || arr[b] == "P")
                    {
                        arr = headers.Skip(1).ToArray();
                    }
                }
            }
            for (var h = 0; h < arr.Length; h++)
            {
                var hd = new HeaderInfos();
                hd.Name = arr[h];
                // Pos is the index into the data row after the same first column has been dropped.
                hd.Pos = h;
                sectionInfo.HeaderInfos.Add(hd);
            }
            return sectionInfo;
        }

        /// <summary>
        /// Erstellung der Daten mit ELVAZO+ Spacing
        /// </summary>
        /// <param name="work">The work.</param>
        /// <param name="previousPosition">The previous position.</param>
        /// <param name="position">The position.</param>
        /// <param name="len">The len.</param>
        /// <returns></returns>
        public static string ElvazoPlusline(string work, int previousPosition, int position, int len)
        {

            string plusline;
            // Builds one field: pads from the previous end up to the field start, then pads or
            // cuts the value to the field width. Example: previousPosition 1, position 5, len 8
            // gives 4 spaces and a 4-character value.
            if (previousPosition == position)
            {
                plusline = work.PadExactRight(len - position + 1);
            }
            else
            {
                plusline = string.Empty.PadLeft(position - previousPosition, ' ') + work.PadExactRight(len - position + 1);
            }
            return plusline;
        }
    }
}
