/*
 * Writes one output text file. InitStreamWriter must come first: it creates or overwrites the file
 * and writes its name as the first line. WriteLines then adds lines, and WriteEndOfFile flushes
 * and closes the file.
 */
using System;
using System.IO;
using System.Text;

namespace ELVAZO.NetworkClient.GalsaVan
{
    internal class ElvazoPlusWriter : ITextWriter, IDisposable
    {
        private TextWriter _writer;

        public void InitStreamWriter(string targetDir, string fileName)
        {
            try
            {
                // The path joins folder and name with a backslash. Encoding.Default is the system
                // ANSI code page on .NET Framework.
                _writer = new StreamWriter($@"{targetDir}\{fileName}", false, Encoding.Default);
                // First line is the file name
                _writer.WriteLine(fileName);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        public void WriteLines(string elvazoPlusline)
        {
            try
            {
                _writer.WriteLine(elvazoPlusline);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        public void WriteEndOfFile()
        {
            _writer.Flush();
            _writer.Close();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Nulling the writer makes later Dispose calls return early.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (_writer == null) return;
            _writer.Dispose();
            _writer = null;
        }
        
    }
}
