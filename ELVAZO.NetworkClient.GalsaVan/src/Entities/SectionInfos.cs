/*
 * Holds the header columns of one section; the list starts empty so callers can add straight away.
 */
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.GalsaVan.Entities
{
    internal class SectionInfos
    {
        public List<HeaderInfos> HeaderInfos { get; set; }

        public SectionInfos()
        {
            HeaderInfos = new List<HeaderInfos>();
        }
    }
}
