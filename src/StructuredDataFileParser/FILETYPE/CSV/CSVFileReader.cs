using LorneMex.StructuredDataFileParser.FILETYPE.TXT;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LorneMex.StructuredDataFileParser.FILETYPE.CSV
{
    /// <summary>
    /// LineText keeps the raw line. The same instance is reused across reads and overwritten in
    /// place.
    /// </summary>
    public class CsvRow : List<string>
    {
        public string LineText { get; set; }
    }

    /// <summary>
    /// CSV文件读取工具
    /// </summary>
    public class CsvFileReader : StreamReader
    {
        /// <summary>
        /// The encoding is chosen by EncodingType.GetType on the same file before it is opened.
        /// </summary>
        public CsvFileReader(string filename) : base(filename, EncodingType.GetType(filename))
        {

        }
        /// <summary>
        /// One physical line is one record, so a quoted field cannot span lines. Returns false at
        /// end of file and also at an empty line, so all readers stop at the first blank line.
        /// Example: a,"b,""c""",d gives a | b,"c" | d.
        /// </summary>
        public bool ReadRow(CsvRow row)
        {
            row.LineText = ReadLine();
            if (string.IsNullOrEmpty(row.LineText))
                return false;

            int pos = 0;
            int rows = 0;
            while (pos < row.LineText.Length)
            {
                string value;
                // Special handling for quoted field
                if (row.LineText[pos] == '"')
                {
                    // Skip initial quote
                    pos++;

                    // Parse quoted value
                    int start = pos;
                    while (pos < row.LineText.Length)
                    {
                        // Test for quote character
                        if (row.LineText[pos] == '"')
                        {
                            // Found one
                            pos++;

                            // If two quotes together, keep one
                            // Otherwise, indicates end of value
                            if (pos >= row.LineText.Length || row.LineText[pos] != '"')
                            {
                                // Steps back onto the closing quote so Substring excludes it; any
                                // text between it and the next comma is dropped. Without a closing
                                // quote the value runs to the end of the line.
                                pos--;
                                break;
                            }
                        }
                        pos++;
                    }
                    value = row.LineText.Substring(start, pos - start);
                    value = value.Replace("\"\"", "\"");
                }
                else
                {
                    // Parse unquoted value
                    int start = pos;
                    while (pos < row.LineText.Length && row.LineText[pos] != ',')
                        pos++;
                    value = row.LineText.Substring(start, pos - start);
                }

                // Add field to list
                if (rows < row.Count)
                    row[rows] = value;
                else
                    row.Add(value);
                rows++;

                // Eat up to and including next comma
                while (pos < row.LineText.Length && row.LineText[pos] != ',')
                    pos++;
                // Skips the comma. A leading comma gives an empty first field, but a trailing
                // comma adds no empty last field: "a," gives one field.
                if (pos < row.LineText.Length)
                    pos++;
            }
            // Delete any unused items
            while (row.Count > rows)
                row.RemoveAt(rows);

            // Return true if any columns read
            return (row.Count > 0);
        }
    }

    public class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(Stream stream) : base(stream)
        {
        }

        public CsvFileWriter(string filename) : base(filename)
        {
        }

        /// <summary>
        /// Writes a single row to a CSV file.
        /// </summary>
        /// <param name="row">The row to be written</param>
        public void WriteRow(CsvRow row)
        {
            // Only values containing a quote or comma are enclosed, with inner quotes doubled,
            // e.g. a"b is written as "a""b".
            StringBuilder builder = new StringBuilder();
            bool firstColumn = true;
            foreach (string value in row)
            {
                // Add separator if this isn't the first value
                if (!firstColumn)
                    builder.Append(',');
                // Implement special handling for values that contain comma or quote
                // Enclose in quotes and double up any double quotes
                if (value.IndexOfAny(new char[] { '"', ',' }) != -1)
                    builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                else
                    builder.Append(value);
                firstColumn = false;
            }
            // LineText is set to exactly the text written.
            row.LineText = builder.ToString();
            WriteLine(row.LineText);
        }
    }
}
