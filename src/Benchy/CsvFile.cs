/*
 * Writes and reads rows of strings as comma-separated lines, one line per row. The writer quotes a
 * value only when it holds a comma or a quote, doubling any inner quotes, and the reader undoes
 * this by toggling a quoted state as it walks each character.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public class CsvRow : List<string>
{
}

public class CsvFileWriter : StreamWriter
{
    public CsvFileWriter(string filename) : base(filename)
    {
    }

    public void WriteRow(CsvRow row)
    {
        // For example, a"b is written as "a""b", 1,2 as "1,2", and x as it stands.
        WriteLine(string.Join(",", row.Select(value =>
            value.IndexOfAny(new[] { ',', '"' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"")));
    }
}

public class CsvFileReader : StreamReader
{
    public CsvFileReader(string filename) : base(filename)
    {
    }

    public bool ReadRow(CsvRow row)
    {
        // The row is cleared first, so callers can reuse one CsvRow; at end of stream it stays
        // empty and false is returned.
        row.Clear();
        string line = ReadLine();
        if (line == null)
        {
            return false;
        }
        var value = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            // Inside quotes, a doubled quote yields one literal quote and skips its partner, so
            // "a""b" reads back as a"b.
            if (quoted && line[i] == '"' && i + 1 < line.Length && line[i + 1] == '"')
            {
                value.Append('"');
                i++;
            }
            else if (line[i] == '"')
            {
                quoted = !quoted;
            }
            else if (line[i] == ',' && !quoted)
            {
                row.Add(value.ToString());
                value.Clear();
            }
            else
            {
                value.Append(line[i]);
            }
        }
        // The final field is added after the loop, so an empty line gives one empty value and a
        // trailing comma gives a trailing empty value.
        row.Add(value.ToString());
        return true;
    }
}
