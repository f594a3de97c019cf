using System;
using System.IO;
using ELVAZO.NetworkClient.GalsaVan;

namespace ELVAZO.NetworkClient.Examples
{
    /// <summary>
    /// Wandelt eine CSV-, XLSX-, ACCDB- oder XML-Datei nach dem Layout in ELVAZO Plus Dateien um:
    /// GalsaVanExample LAYOUTFILE SOURCEFILE TARGETDIR
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Aufruf: GalsaVanExample LAYOUTFILE SOURCEFILE TARGETDIR");
                return 1;
            }

            foreach (var arbeitsgebiet in ElvazoPlusFileConverter.ConvertFile(File.ReadAllLines(args[0]), args[1], args[2]))
            {
                Console.WriteLine("Arbeitsgebiet geschrieben: " + Path.Combine(args[2], arbeitsgebiet));
            }
            return 0;
        }
    }
}
