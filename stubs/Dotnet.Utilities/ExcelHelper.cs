// Stand-in for the Dotnet.Utilities Excel helper, which can't be had here: reads the sheet through ExcelDataReader.
using System.Data;
using System.IO;
using System.Web;
using ExcelDataReader;

namespace Dotnet.Utilities
{
    public static class ExcelHelper
    {
        /// <summary>The first sheet of an .xls or .xlsx file (path relative to the page); the first row names the columns.</summary>
        public static DataTable ExcelToTable(string path)
        {
            var table = new DataTable();
            using (var stream = File.OpenRead(HttpContext.Current.Server.MapPath(path)))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                if (!reader.Read()) return table;
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetValue(i)?.ToString() ?? "Column" + i);
                while (reader.Read())
                {
                    var row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[i] = reader.GetValue(i)?.ToString() ?? "";
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }
}
