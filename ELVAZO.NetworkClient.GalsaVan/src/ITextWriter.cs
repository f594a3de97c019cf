/*
 * Declares a writer that is initialised with a target and name, then takes lines, then an
 * end-of-file call.
 */
using ELVAZO.NetworkClient.GalsaVan.Entities;


namespace ELVAZO.NetworkClient.GalsaVan
{
    interface ITextWriter
    {
        void InitStreamWriter(string targetFile, string name);
        void WriteLines(string elvazoPlusline);
        void WriteEndOfFile();
    }
}
