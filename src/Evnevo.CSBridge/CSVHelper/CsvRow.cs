using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Evnevo.CSBridge.CSVHelper
{
    [ComVisible(false)]
    public class CsvRow : List<string>
    {
        /// <summary>
        /// Raw text of the line last written or read for this row.
        /// </summary>
        public string LineText { get; set; }
    }

    [ComVisible(false)]
    public class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(Stream stream) : base(stream) { }
        public CsvFileWriter(string filename) : base(filename) { }

        public void WriteRow(CsvRow row)
        {
            StringBuilder builder = new StringBuilder();
            bool firstColumn = true;
            foreach (string value in row)
            {
                // Each value must be non-null, because IndexOf is called on it.
                string _val = value;
                // Add separator if this isn't the first value
                if (!firstColumn)
                    builder.Append(',');
                // Remove line breaks from the value
                if (_val.IndexOf("\r\n") != -1 || _val.IndexOf("\n") != -1)
                {
                    // Line breaks are removed, not escaped, so each record stays on one line for
                    // ReadRow. "a\r\nb" becomes "ab".
                    _val = Regex.Replace(_val, @"\r\n?|\n", string.Empty);
                }
                // Values that contain comma or quote:
                // Enclose in quotes and double up any double quotes
                if (_val.IndexOfAny(new char[] { '"', ',' }) != -1)
                {
                    // For example, a"b,c is written as "a""b,c".
                    builder.AppendFormat("\"{0}\"", _val.Replace("\"", "\"\""));
                }
                else
                {
                    builder.Append(_val);

                }
                firstColumn = false;
            }

            row.LineText = builder.ToString();

            WriteLine(row.LineText);
        }
    }

    [ComVisible(false)]
    public class CsvFileReader : StreamReader
    {
        public CsvFileReader(Stream stream) : base(stream) { }
        public CsvFileReader(string filename) : base(filename) { }

        /// <summary>
        /// Fills row from one line and reuses its existing entries. Returns false at end of file or
        /// on an empty line, so a blank line stops reading early.
        /// </summary>
        public bool ReadRow(CsvRow row)
        {
            row.LineText = ReadLine();
            if (string.IsNullOrEmpty(row.LineText))
                return false;

            int pos = 0;
            int fields = 0;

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
                    // Scans to the closing quote, stepping over doubled quotes as data. Without a
                    // closing quote the value runs to the end of the line.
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
                                // Steps back onto the closing quote so Substring leaves it out.
                                pos--;
                                break;
                            }
                        }
                        pos++;
                    }
                    value = row.LineText.Substring(start, pos - start);
                    // Turns doubled quotes back into single ones: a""b becomes a"b.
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
                if (fields < row.Count)
                    row[fields] = value;
                else
                    row.Add(value);
                // Counts the fields read on this line.
                fields++;

                // Eat up to and including next comma
                while (pos < row.LineText.Length && row.LineText[pos] != ',')
                    pos++;
                // A trailing comma adds no empty last field, so "a,b," gives two fields, while
                // "a,,b" gives three. Any text between a closing quote and the next comma is
                // dropped.
                if (pos < row.LineText.Length)
                    pos++;
            }
            // Delete any unused items
            while (row.Count > fields)
                row.RemoveAt(fields);

            // Return true if any columns read
            return (row.Count > 0);
        }
    }
}
