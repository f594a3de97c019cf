using System;
using System.Collections.Generic;
using ELVAZO.NetworkClient.GalsaVan.Entities;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Reads and parses the ELVAZO Plus layout definition (in ELVAZO syntax) into useable
    /// instances of <see cref="ElvazoPlusLayoutSection" /> and
    /// <see cref="ElvazoPlusLayoutField" />.
    /// </summary>
    internal class ElvazoPlusLayoutReader
    {
        /// <summary>
        /// The layout string position of the position value above the end marker.
        /// </summary>
        private const int PositionEnd = 27;

        /// <summary>
        /// The layout position maximum length of the position value
        /// </summary>
        private const int PositionMaxLen = 4;

        /// <summary>
        /// The layout string position of the length value above the end marker.
        /// </summary>
        private const int LenEnd = 34;

        /// <summary>
        /// The maximum length of the field name.
        /// </summary>
        private const int FieldLen = 10;

        /// <summary>
        /// Reads the ELVAZO Plus layout.
        /// </summary>
        /// <param name="elvazoPlusLayout">The ELVAZO Plus layout lines.</param>
        /// <returns></returns>
        public static List<ElvazoPlusLayoutSection> Reader(string[] elvazoPlusLayout)
        {
            // Each "[name]" line opens a section; a later "Dfilerec_" line in the same section
            // starts a sibling section with the same name, one per record type.
            var sections = new List<ElvazoPlusLayoutSection>();
            ElvazoPlusLayoutSection section = null;
            foreach (var str in elvazoPlusLayout)
            {
                // Empty lines and lines starting with '*' are comments in the layout and are
                // skipped.
                if (string.IsNullOrEmpty(str) || str[0] == '*') continue;
                if (str.StartsWith("["))
                {
                    section = new ElvazoPlusLayoutSection();
                    // Length of the name between "[" and "]"; for "[ABC]" IndexOf is 4, so len is
                    // 3 and Substring(1, 3) gives "ABC". A line without "]" gives a negative
                    // length and Substring throws.
                    var len = str.IndexOf(']') - 1;
                    section.Name = str.Substring(1, len);
                    sections.Add(section);
                    continue;
                }
                if (str.StartsWith("Dfilerec_") && section != null)
                {
                    // A second record type under the same section name gets its own section
                    // object, so each record type keeps its own field list.
                    if (section.RecordType != 0)
                    {
                        section = new ElvazoPlusLayoutSection
                        {
                            Name = section.Name
                        };
                        sections.Add(section);
                    }
                    // The character right after "Dfilerec_" (index 9) is the record type; the line
                    // must be at least 10 characters long.
                    section.RecordType = str[9];
                    continue;
                }
                // Field lines start with "D " and are ignored until a section header has been
                // seen.
                if (!str.StartsWith("D ") || section == null) continue;
                var field = new ElvazoPlusLayoutField();
                field.Name = str.Substring(2, FieldLen).Trim();
                // Position is read from the four characters ending at column 27, so from index 23
                // to 26; a blank or non-numeric value makes Convert throw.
                field.Position = Convert.ToInt32(str.Substring(PositionEnd - PositionMaxLen, PositionMaxLen).Trim());
                // Length is read from the four characters ending at column 34, so from index 30 to
                // 33.
                field.Length = Convert.ToInt32(str.Substring(LenEnd - PositionMaxLen, PositionMaxLen).Trim());
                section.Fields.Add(field);
            }
            return sections;
        }

    }
}
