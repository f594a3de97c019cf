using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Die Elemente eines Bildschirms in der Reihenfolge, in der der Server sie gesendet hat.
    /// </summary>
    public class ScreenElementList : List<ScreenElement>
    {
        /// <summary>
        /// Liefert das erste Element, auf das <paramref name="match"/> zutrifft, sonst null.
        /// </summary>
        public ScreenElement FindScreenElement(Predicate<ScreenElement> match)
        {
            return Find(match);
        }
    }
}
