/*
 * Command-line converter. It picks a reader from the data file and a writer from the format
 * argument, reads table 0 and writes it into the output folder. It then prints the writer's return
 * value and the row count.
 */
using System;
using System.Data;
using System.IO;
using LorneMex.StructuredDataFileParser.CORE;
using LorneMex.StructuredDataFileParser.SELECTOR;

namespace Example
{
    /// <summary>
    /// Converts a data file: dotnet run --project example -- &lt;data file&gt; &lt;xls|xlsx|db&gt; &lt;output folder&gt;
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 1 means too few arguments, or a null reader or writer. Each of these ends
            // the run before any file is read or any folder is created.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example <data file> <xls|xlsx|db> <output folder>");
                return 1;
            }
            IFileReader reader = ReaderSelector.SelectReader(args[0]);
            if (reader == null)
            {
                Console.WriteLine("No reader for " + args[0]);
                return 1;
            }
            IFileWriter writer = WriterSelector.SelectWriter(args[1]);
            if (writer == null)
            {
                Console.WriteLine("No writer for " + args[1]);
                return 1;
            }
            // Only table 0 is converted. The input's file name without extension serves as both
            // the table name and the output file name, so sales.csv gives sales.
            DataTable table = reader.GetData(0);
            Directory.CreateDirectory(args[2]);
            string name = Path.GetFileNameWithoutExtension(args[0]);
            Console.WriteLine(writer.WriteFile(name, name, table, args[2]));
            Console.WriteLine(table.Rows.Count + " rows");
            return 0;
        }
    }
}
