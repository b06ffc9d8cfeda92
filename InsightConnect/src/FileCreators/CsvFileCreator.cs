/*
 * Builds CSV text in memory and returns its bytes: the header and then each row become one
 * comma-separated line, with values quoted only when they contain a quote or comma.
 */
using System.Text;

namespace InsightConnect.FileCreators;

public class CsvFileCreator
{
    public byte[] GetCsvFileBytes(IEnumerable<string> header, IEnumerable<IEnumerable<string>> rowData)
    {
        using var stream = new MemoryStream();
        // The inner using disposes the writer before ToArray, flushing buffered text into the
        // stream.
        using (var writer = new StreamWriter(stream))
        {
            writer.WriteLine(GetCommaAddedString(header));
            foreach (var row in rowData)
            {
                writer.WriteLine(GetCommaAddedString(row));
            }
        }

        return stream.ToArray();
    }

    private string GetCommaAddedString(IEnumerable<string> rowData)
    {
        var stringBuilder = new StringBuilder();
        for (int i = 0; i < rowData.Count(); i++)
        {
            var value = rowData.ElementAt(i);
            if (i != 0) stringBuilder.Append(',');
            
            // A value such as a"b,c is written as "a""b,c".
            if (value.IndexOfAny(new char[] { '"', ',' }) != -1)
                stringBuilder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
            else
                stringBuilder.Append(value);
        }
        return stringBuilder.ToString();
    }
}
