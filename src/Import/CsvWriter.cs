using System;
using System.Data;
using System.IO;
using System.Linq;

namespace WeltaZo.Setup.Database.Import
{
	/// <summary>
	/// Writes a DataTable as comma separated lines and DBNull as an empty field. A value holding a
	/// comma, a double quote or a line break is written in double quotes, its quotes doubled, unless
	/// its query has already wrapped it in double quotes: that value is written as it is.
	/// </summary>
	public class CsvWriter
	{
		/// <summary>
		/// With includeHeader the first line holds the column names; with overwrite false the lines
		/// are appended to an existing file.
		/// </summary>
		public void WriteToFile(string path, DataTable table, bool includeHeader, bool overwrite)
		{
			using (StreamWriter writer = new StreamWriter(path, !overwrite))
			{
				if (includeHeader)
				{
					writer.WriteLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
				}
				foreach (DataRow row in table.Rows)
				{
					writer.WriteLine(string.Join(",", row.ItemArray.Select(v => Field(Convert.ToString(v)))));
				}
			}
		}

		private static string Field(string value)
		{
			return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 || value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"' ? value
				: "\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}
}
