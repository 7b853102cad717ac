/*
 * Reads negotiated rate charts from an Excel workbook and appends them to tmp_UpsNegRates. The
 * services dictionary names the sheets to read and, for each, one or more grids: a starting cell
 * on the zone header row, a column shift back to the weight column and an optional skipped row.
 * LoadData takes the destination's column layout, walks every listed sheet through the Jet OLE DB
 * provider, turns each grid cell into a Service/Zone/Weight/Rate row and bulk copies the result.
 * ExcelCoordinate converts "B8"-style names to zero-based column and row indexes.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace WeltaZo.Setup.Database.Import {
    public class UpsNegotiatedRateExcelReader {
        private string fileToLoadField;
        private string connectionStringField;
        /// <summary>
        /// Keys must equal worksheet names without the trailing "$"; unlisted sheets are skipped.
        /// </summary>
        private readonly Dictionary<string, ExcelSpreadSheetSection[]> services 
            = new Dictionary<string, ExcelSpreadSheetSection[]>();
        public UpsNegotiatedRateExcelReader(string filePath, string connectionString) {
            fileToLoadField = filePath;
            connectionStringField = connectionString;
            // "A8" with adjust 0 puts the weight column at A (index 0), with zone headers from
            // column B onward.
            services.Add("Next Day AM Comm Chart", 
                new ExcelSpreadSheetSection[] { 
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("A8"),
                        0)
                });
            // "B8" is column 1, row 7 zero-based. Adjust 1 moves the weight column back to A (1 -
            // 1 = 0), while zone headers are still read from column B onward.
            services.Add("Next Day Comm Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        1)
                });
            services.Add("Next Day Resi Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        1)
                });
            // With adjust 0, the weight column is B itself and zone headers start at column C.
            services.Add("Saver Comm Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        0)
                });
            services.Add("Saver Resi Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        0)
                });
            services.Add("2nd Day AM Comm Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        0)
                });
            services.Add("2nd Day Comm Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        1)
                });
            services.Add("2nd Day Resi Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        1)
                });
            // The true flag sets SkipFirstRow, so weight rows start two rows below the zone header
            // row instead of one.
            services.Add("3 Day Select Comm Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        0,
                        true)
                });
            services.Add("3 Day Select Resi Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        0,
                        true)
                });
            services.Add("Ground Comm Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        0,
                        true)
                });
            services.Add("Ground Resi Chart", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        string.Empty,
                        new ExcelCoordinate("B8"),
                        0,
                        true)
                });
            // Three grids on one sheet. Service becomes "Express Zones.Letters & Documents" or
            // "Express Zones.Packages", and both Packages grids write under the same service name.
            services.Add("Express Zones", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        "Letters & Documents",
                        new ExcelCoordinate("B35"), 0),
                    new ExcelSpreadSheetSection(
                        "Packages",
                        new ExcelCoordinate("B51"), 0),
                    new ExcelSpreadSheetSection(
                        "Packages",
                        new ExcelCoordinate("B98"), 0)
                });
            services.Add("Express Saver Zones", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        "Letters & Documents",
                        new ExcelCoordinate("B35"), 0),
                    new ExcelSpreadSheetSection(
                        "Packages",
                        new ExcelCoordinate("B51"), 0),
                    new ExcelSpreadSheetSection(
                        "Packages",
                        new ExcelCoordinate("B98"), 0)
                });
            services.Add("Expedited Zones", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        "Documents & Packages",
                        new ExcelCoordinate("B32"), 0),
                    new ExcelSpreadSheetSection(
                        "Documents & Packages",
                        new ExcelCoordinate("B82"), 0),
                });
            // Two grids start on row 33, at columns B and J. Each grid's zone span ends at its
            // first empty header cell, so the B grid needs a gap before J.
            services.Add("CA Standard", 
                new ExcelSpreadSheetSection[] {
                    new ExcelSpreadSheetSection(
                        "Packages",
                        new ExcelCoordinate("B33"), 0),
                    new ExcelSpreadSheetSection(
                        "Packages",
                        new ExcelCoordinate("J33"), 0),
                });
        }
        public string FileToLoad {
            get { return fileToLoadField; }
            set { fileToLoadField = value; }
        }
        public string ConnectionString {
            get { return connectionStringField; }
            set { connectionStringField = value; }
        }
        /// <summary>
        /// Order matters: schema first, then fill, then insert. Nothing here clears
        /// tmp_UpsNegRates, so rows are appended to whatever it already holds.
        /// </summary>
        public void LoadData() {
            DataTable dataTable = CreateDataTable();
            LoadTableFromSpreadsheet(dataTable, FileToLoad);
            BulkInsert(dataTable);
        }
        /// <summary>
        /// Reads the columns of the live tmp_UpsNegRates, and none of its rows, so that the
        /// table's column names and types match the destination used by BulkInsert.
        /// </summary>
        private DataTable CreateDataTable() {
            var dataTable = new DataTable("tmp_UpsNegRates");
            using (var connection = new SqlConnection(connectionStringField)) {
                connection.Open();
                var adapter = new SqlDataAdapter(
                    "Select Service,Zone,Weight,Rate from [tmp_UpsNegRates] where 1 = 0",
                    connection);
                adapter.Fill(dataTable);
                return dataTable;
            }
        }
        /// <summary>
        /// HDR=NO makes the first sheet row data row 0, so DataTable row indexes equal Excel row
        /// numbers minus one, matching ExcelCoordinate. IMEX=1 makes the provider read mixed-type
        /// columns as text.
        /// </summary>
        private void LoadTableFromSpreadsheet(DataTable table, string path) {
            using (var conn = new OleDbConnection(String.Format(
                "Provider=Microsoft.Jet.OLEDB.4.0; " +
                "Data Source={0}; " +
                "Extended Properties=\"Excel 8.0;" +
                "HDR=NO;" +
                "IMEX=1;\"", path))) {
                conn.Open();
                var tables = conn.GetSchema("Tables");
                foreach (DataRow dataRow in tables.Rows) {
                    // Column 2 of the Tables schema is TABLE_NAME. Names containing spaces come
                    // back wrapped in single quotes, which are stripped here. Worksheets end with
                    // "$", and other entries are skipped.
                    string tableName = dataRow.ItemArray[2].ToString().Replace("'", string.Empty);
                    if (tableName.EndsWith("$")) {
                        var sheetName = tableName.Replace("$", string.Empty);
                        if (services.ContainsKey(sheetName)) {
                            var adapter = new OleDbDataAdapter(
                                string.Format("Select * FROM [{0}]",
                                tableName), conn);
                            DataSet ds = new DataSet();
                            adapter.Fill(ds);
                            var excelSheetTable = ds.Tables[0];
                            foreach (ExcelSpreadSheetSection usedCells in services[sheetName]) {
                                DataRow zoneRow = excelSheetTable.Rows[usedCells.StartingCell.RowIndex];
                                int columnBorder = zoneRow.ItemArray.Length - 1;
                                // Weight column index: "B8" with adjust 1 gives 1 - 1 = 0, column
                                // A.
                                int startingColumn = usedCells.StartingCell.ColumnIndex - usedCells.ColumnAdjust;
                                // The zone span ends before the first empty header cell to the
                                // right of the weight column. With the weight in B, headers in
                                // C..J and K empty, the loop stops at 10 and columnBorder is 9. If
                                // no header cell is empty, it stays at the sheet's last column.
                                for (int i = startingColumn + 1; i < zoneRow.ItemArray.Length; i++) {
                                    if (string.IsNullOrEmpty(zoneRow.ItemArray[i].ToString())) {
                                        columnBorder = i - 1;
                                        break;
                                    }
                                }
                                int startingRow = usedCells.StartingCell.RowIndex + 1;
                                if(usedCells.SkipFirstRow) {
                                    startingRow++;
                                }
                                // Rows continue until the weight cell is neither "Letter" (any
                                // case) nor only digits. A blank cell, "1.5" or a text footer ends
                                // the grid. The Regex is built anew for each row.
                                for (int i = startingRow; i < excelSheetTable.Rows.Count; i++) {
                                    DataRow weightRow = excelSheetTable.Rows[i];
                                    string weight = weightRow.ItemArray[startingColumn].ToString();
                                    var reMatcher = new Regex(@"^\d+$", RegexOptions.Compiled);
                                    if (!weight.Equals("Letter", StringComparison.CurrentCultureIgnoreCase) &&
                                        !reMatcher.IsMatch(weight))
                                        break;
                                    for (int j = startingColumn + 1; j <= columnBorder; j++) {
                                        if (!string.IsNullOrEmpty(zoneRow[j].ToString()) && 
                                            !string.IsNullOrEmpty(weightRow.ItemArray[startingColumn].ToString())) {
                                            DataRow newRow = table.NewRow();
                                            newRow["Service"] = sheetName;
                                            if (!string.IsNullOrEmpty(usedCells.Name)) {
                                                newRow["Service"] = newRow["Service"] + "." + usedCells.Name;
                                            }
                                            // A header such as "Zone 102" is stored as "102"; only
                                            // the "Zone " prefix is removed.
                                            newRow["Zone"] = zoneRow[j].ToString().Replace("Zone ", string.Empty);
                                            newRow["Weight"] = weight;
                                            // An empty or non-numeric rate cell leaves Rate null,
                                            // but the row is still added. NumberStyles.Currency
                                            // with the current culture reads "$12.34" as 12.34
                                            // under an en-US culture.
                                            if (weightRow.ItemArray[j].ToString() != string.Empty) {
                                                try {
                                                    newRow["Rate"] = decimal.Parse(weightRow.ItemArray[j].ToString(), 
                                                        System.Globalization.NumberStyles.Currency);
                                                } catch(FormatException) {/* skip using non valid number */ }
                                            }
                                            table.Rows.Add(newRow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// All rows go in one WriteToServer call. UseInternalTransaction with the default batch
        /// size of 0 puts them in one transaction, so a failure inserts none. KeepNulls stores null
        /// Rate values instead of column defaults, TableLock locks the table for the copy, and the
        /// timeout is 600 seconds. The destination is "tmp_UpsNegRates", the name CreateDataTable
        /// gives the table.
        /// </summary>
        private void BulkInsert(DataTable dataTable) {
            using (var connection = new SqlConnection(connectionStringField)) {
                connection.Open();
                using (var bulkCopy = new SqlBulkCopy(connection,
                    SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock |
                    SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.UseInternalTransaction,
                    null)) {
                    bulkCopy.BulkCopyTimeout = 600;
                    bulkCopy.DestinationTableName = dataTable.TableName;
                    bulkCopy.WriteToServer(dataTable);
                }
            }
        }
    }
    /// <summary>
    /// One grid on a sheet. A non-empty Name is appended to the sheet name to form the service.
    /// StartingCell gives the zone header row and the column from which ColumnAdjust is subtracted
    /// to find the weight column. SkipFirstRow drops the row under the headers.
    /// </summary>
    internal class ExcelSpreadSheetSection {
        private string nameField;
        private ExcelCoordinate startingCellField;
        private int columnAdjustField;
        private bool skipFirstRowField;
        /// <summary>
        /// The three-argument form leaves SkipFirstRow false.
        /// </summary>
        public ExcelSpreadSheetSection(string name, ExcelCoordinate startingCell, int columnAdjust) {
            Name = name;
            StartingCell = startingCell;
            ColumnAdjust = columnAdjust;
            SkipFirstRow = false;
        }
        public ExcelSpreadSheetSection(string name, ExcelCoordinate startingCell, int columnAdjust, bool skipFirstRow) {
            Name = name;
            StartingCell = startingCell;
            ColumnAdjust = columnAdjust;
            SkipFirstRow = skipFirstRow;
        }
        public string Name {
            get { return nameField; }
            set { nameField = value; }
        }
        public ExcelCoordinate StartingCell {
            get { return startingCellField; }
            set { startingCellField = value; }
        }
        public int ColumnAdjust {
            get { return columnAdjustField; }
            set { columnAdjustField = value; }
        }
        public bool SkipFirstRow {
            get { return skipFirstRowField; }
            set { skipFirstRowField = value; }
        }
    }
    /// <summary>
    /// Zero-based column and row indexes; CellName converts both ways, with A as column 0 and Excel
    /// row 1 as row 0.
    /// </summary>
    internal class ExcelCoordinate {
        private int rowField;
        private int columnField;
        public ExcelCoordinate(string cellName) {
            CellName = cellName;
        }
        /// <summary>
        /// Arguments are column first, then row, both zero-based.
        /// </summary>
        public ExcelCoordinate(int column, int row) {
            columnField = column;
            rowField = row;
        }
        public int RowIndex {
            get { return rowField; }
            set { rowField = value; }
        }
        public int ColumnIndex {
            get { return columnField; }
            set { columnField = value; }
        }
        public string CellName {
            get {
                // Bijective base 26: 0 gives "A", 25 gives "Z" and 26 gives "AA". For 26, 26 % 26
                // = 0 puts "A" and 26 / 26 = 1; the loop then decrements to 0 and prefixes another
                // "A".
                string columnName = string.Empty;
                int index = ColumnIndex;
                columnName = Char.ToString((char)('A' + index % 26));
                index = index / 26;
                while (index > 0) {
                    index--;
                    columnName = Char.ToString((char)('A' + index % 26)) + columnName;
                    index = index / 26;
                }
                // Row index 7 comes back as "8".
                return columnName + (rowField + 1).ToString();
            }
            set {
                // The pattern is not anchored and accepts only upper-case letters. "AB12" gives
                // column (1*26 + 2) - 1 = 27 and row 11, while "b8" has no match and throws
                // ArgumentException.
                var re = new Regex(@"(?<column>[A-Z]+)(?<row>\d+)", RegexOptions.Compiled);
                Match m = re.Match(value);
                if (m.Success) {
                    string column = m.Groups["column"].Value;
                    ColumnIndex = 0;
                    for (int i = 0; i < column.Length; i++) {
                        // Each letter adds its value (A=1 to Z=26) times 26 to the power of its
                        // place from the right; the decrement below then makes the sum zero-based.
                        ColumnIndex += (column[i] - 'A' + 1) * (int)Math.Pow(26, column.Length - i - 1);
                    }
                    ColumnIndex--;
                    string row = m.Groups["row"].Value;
                    RowIndex = Convert.ToInt32(row) - 1;
                } else {
                    throw new ArgumentException("Invalid Cell Name.");
                }
            }
        }
    }
}
