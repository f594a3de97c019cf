using System.Collections.Generic;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Was ProtocolParser.ParseLine von einer Zeile zur nächsten behält.
    /// </summary>
    internal class ProtocolParserData
    {
        /// <summary>
        /// Die offenen Container (CON bis CEND); der oberste nimmt REC und POP auf.
        /// </summary>
        public Stack<ScreenElement> ElementStack { get; set; }
    }
}
