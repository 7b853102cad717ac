/*
 * Windows Forms dialog that works on the single table named by its ItemDefinition. It can write
 * that table's column description or an export to a CSV file in the temp folder and then open it,
 * or read a CSV file and load its rows into the table. Run_Click carries out the checked action.
 * An import builds rows on the schema returned by Get(false), fits each value with FormatDataItem
 * and IsTooLong against GetTableDescription, and hands the table to Put, which writes it in one
 * transaction. Get throws here, so export and import work only through an override of it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Import
{
	public class ItemImport : ImportForm
	{
		protected System.Windows.Forms.Button BrowseForRateFile;
		protected System.Windows.Forms.TextBox RateFile;
		protected System.Windows.Forms.RadioButton FileFormatAndData;
		protected System.Windows.Forms.RadioButton FileFormatOnly;
		protected System.Windows.Forms.RadioButton FileImport;
		protected System.Windows.Forms.GroupBox groupBox2;
		protected System.Windows.Forms.GroupBox groupBox1;
		protected System.Windows.Forms.RadioButton ReplaceData;
		protected System.Windows.Forms.RadioButton AppendData;
		protected System.Windows.Forms.Button CloseForm;
		protected System.Windows.Forms.Button Run;
		/// <summary>
		/// Supplies the table name, export file name, filter and title; the constructor reads it,
		/// so it must not be null there.
		/// </summary>
		protected readonly ItemDefinition definition;
		protected System.Windows.Forms.RadioButton Describe;
		protected System.Collections.Generic.List<Button> toggleItems;

		public ItemImport()
		{
		}

		public ItemImport(string connectionString, ItemDefinition definition) : base(connectionString)
		{
			this.InitializeComponent();
			this.definition = definition;
			// Filter and FilePath belong to the base form and drive its file browse dialog.
			this.Filter = definition.FileFilter;
			this.Text = definition.Title;
			toggleItems = new System.Collections.Generic.List<Button>(new Button[] { CloseForm, Run});
      RateFile.KeyDown += RateFile_KeyDown;
		}

    /// <summary>
    /// The text box is read-only, so pressing Enter in it opens the browse dialog instead of
    /// accepting typed input.
    /// </summary>
    private void RateFile_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyData == Keys.Return)
      {
        BrowseForRateFile_Click(this, new EventArgs());
      }
    }

    /// <summary>
    /// This method is called by the Forms designer. Do not modify its contents in the code editor.
    /// </summary>
    private void InitializeComponent()
    {
	    ComponentResourceManager resources = new ComponentResourceManager(typeof(ItemImport));
	    BrowseForRateFile = new Button();
	    RateFile = new TextBox();
	    FileFormatAndData = new RadioButton();
	    FileFormatOnly = new RadioButton();
	    groupBox1 = new GroupBox();
	    Describe = new RadioButton();
	    FileImport = new RadioButton();
	    groupBox2 = new GroupBox();
	    ReplaceData = new RadioButton();
	    AppendData = new RadioButton();
	    CloseForm = new Button();
	    Run = new Button();
	    groupBox1.SuspendLayout();
	    groupBox2.SuspendLayout();
	    SuspendLayout();
	    // 
	    // BrowseForRateFile
	    // 
	    BrowseForRateFile.Location = new Point(387, 26);
	    BrowseForRateFile.Name = "BrowseForRateFile";
	    BrowseForRateFile.Size = new Size(75, 23);
	    BrowseForRateFile.TabIndex = 31;
	    BrowseForRateFile.Text = "&Browse...";
	    BrowseForRateFile.UseVisualStyleBackColor = true;
	    BrowseForRateFile.Click += BrowseForRateFile_Click;
	    // 
	    // RateFile
	    // 
	    RateFile.BackColor = SystemColors.Control;
	    RateFile.Location = new Point(40, 28);
	    RateFile.Name = "RateFile";
	    RateFile.ReadOnly = true;
	    RateFile.Size = new Size(341, 20);
	    RateFile.TabIndex = 30;
	    // 
	    // FileFormatAndData
	    // 
	    FileFormatAndData.AutoSize = true;
	    FileFormatAndData.Location = new Point(40, 64);
	    FileFormatAndData.Name = "FileFormatAndData";
	    FileFormatAndData.Size = new Size(183, 17);
	    FileFormatAndData.TabIndex = 1;
	    FileFormatAndData.Text = "Get File Format and Existing items";
	    FileFormatAndData.UseVisualStyleBackColor = true;
	    // 
	    // FileFormatOnly
	    // 
	    FileFormatOnly.AutoSize = true;
	    FileFormatOnly.Location = new Point(40, 41);
	    FileFormatOnly.Name = "FileFormatOnly";
	    FileFormatOnly.Size = new Size(120, 17);
	    FileFormatOnly.TabIndex = 0;
	    FileFormatOnly.Text = "Get File Format Only";
	    FileFormatOnly.UseVisualStyleBackColor = true;
	    // 
	    // groupBox1
	    // 
	    groupBox1.Controls.Add(Describe);
	    groupBox1.Controls.Add(FileImport);
	    groupBox1.Controls.Add(FileFormatAndData);
	    groupBox1.Controls.Add(FileFormatOnly);
	    groupBox1.Location = new Point(15, 12);
	    groupBox1.Name = "groupBox1";
	    groupBox1.Size = new Size(488, 118);
	    groupBox1.TabIndex = 36;
	    groupBox1.TabStop = false;
	    groupBox1.Text = "Actions:";
	    // 
	    // Describe
	    // 
	    Describe.AutoSize = true;
	    Describe.Checked = true;
	    Describe.Location = new Point(40, 18);
	    Describe.Name = "Describe";
	    Describe.Size = new Size(97, 17);
	    Describe.TabIndex = 3;
	    Describe.TabStop = true;
	    Describe.Text = "Describe Table";
	    Describe.UseVisualStyleBackColor = true;
	    // 
	    // FileImport
	    // 
	    FileImport.AutoSize = true;
	    FileImport.Location = new Point(40, 86);
	    FileImport.Name = "FileImport";
	    FileImport.Size = new Size(81, 17);
	    FileImport.TabIndex = 2;
	    FileImport.Text = "Import items";
	    FileImport.UseVisualStyleBackColor = true;
	    FileImport.CheckedChanged += FileImport_CheckedChanged;
	    // 
	    // groupBox2
	    // 
	    groupBox2.Controls.Add(ReplaceData);
	    groupBox2.Controls.Add(AppendData);
	    groupBox2.Controls.Add(RateFile);
	    groupBox2.Controls.Add(BrowseForRateFile);
	    groupBox2.Enabled = false;
	    groupBox2.Location = new Point(15, 155);
	    groupBox2.Name = "groupBox2";
	    groupBox2.Size = new Size(488, 148);
	    groupBox2.TabIndex = 37;
	    groupBox2.TabStop = false;
	    groupBox2.Text = "Import options:";
	    // 
	    // ReplaceData
	    // 
	    ReplaceData.AutoSize = true;
	    ReplaceData.Location = new Point(40, 97);
	    ReplaceData.Name = "ReplaceData";
	    ReplaceData.Size = new Size(89, 17);
	    ReplaceData.TabIndex = 33;
	    ReplaceData.Text = "Replace data";
	    ReplaceData.UseVisualStyleBackColor = true;
	    // 
	    // AppendData
	    // 
	    AppendData.AutoSize = true;
	    AppendData.Checked = true;
	    AppendData.Location = new Point(40, 64);
	    AppendData.Name = "AppendData";
	    AppendData.Size = new Size(86, 17);
	    AppendData.TabIndex = 32;
	    AppendData.TabStop = true;
	    AppendData.Text = "Append data";
	    AppendData.UseVisualStyleBackColor = true;
	    // 
	    // CloseForm
	    // 
	    CloseForm.Location = new Point(337, 352);
	    CloseForm.Name = "CloseForm";
	    CloseForm.Size = new Size(75, 23);
	    CloseForm.TabIndex = 39;
	    CloseForm.Text = "&Close";
	    CloseForm.UseVisualStyleBackColor = true;
	    CloseForm.Click += CloseForm_Click;
	    // 
	    // Run
	    // 
	    Run.Location = new Point(256, 352);
	    Run.Name = "Run";
	    Run.Size = new Size(75, 23);
	    Run.TabIndex = 38;
	    Run.Text = "&Run";
	    Run.UseVisualStyleBackColor = true;
	    Run.Click += Run_Click;
	    // 
	    // ItemImport
	    // 
	    ClientSize = new Size(577, 387);
	    Controls.Add(CloseForm);
	    Controls.Add(Run);
	    Controls.Add(groupBox2);
	    Controls.Add(groupBox1);
	    Icon = ((Icon) (resources.GetObject("$this.Icon")));
	    Name = "ItemImport";
	    Text = "Item Import";
	    groupBox1.ResumeLayout(false);
	    groupBox1.PerformLayout();
	    groupBox2.ResumeLayout(false);
	    groupBox2.PerformLayout();
	    ResumeLayout(false);
    }

		/// <summary>
		/// Runs after the base form's browse dialog picks a file, so the chosen path appears in the
		/// read-only text box.
		/// </summary>
		public override void RateFileSelected(string path)
		{
			base.RateFileSelected (path);
			RateFile.Text = path;
		}

		/// <summary>
		/// Attempt to initialize the initial directory path using RateFile, Filepath or Temp Path
		/// </summary>
		/// <returns></returns>
		protected override string InitialDirectoryPath()
		{
			// Tries candidates in order: the text as a directory, then the text's parent
			// directory, then the directory of FilePath, then the temp path.
			if (!String.IsNullOrEmpty(RateFile.Text))
			{
				//try rate file directory
				DirectoryInfo info = new DirectoryInfo(RateFile.Text);
				if (info.Exists)
				{
					return RateFile.Text;
				}
				else
				{
					FileInfo fileInfo = new FileInfo(RateFile.Text);
					if (fileInfo.Directory.Exists)
					{
						return fileInfo.DirectoryName;
					}
				}
			}
			if (!String.IsNullOrEmpty(FilePath))
			{
				FileInfo info = new FileInfo(FilePath);
				return info.DirectoryName;
			}
			return Path.GetTempPath();
		}

		/// <summary>
		/// The four action radio buttons share one group box and are mutually exclusive, so only
		/// one of the branches below runs per click.
		/// </summary>
		protected void Run_Click(Object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				if (Describe.Checked)
				{
					this.DescribeTable();
				}

				if (FileFormatOnly.Checked)
				{
					this.Export(false);
				}
				if (FileFormatAndData.Checked)
				{
					this.Export(true);
				}

				if (FileImport.Checked)
				{
					// The import checks RateFile.Text for the file but passes FilePath to Import.
					if (!File.Exists(RateFile.Text))
					{
						Cursor.Current = Cursors.Default;
						MessageBoxLauncher.Show(this, "File not found", definition.Title);
						return;
					}

					this.Import(FilePath, this.ReplaceData.Checked);
				}

				Cursor.Current = Cursors.Default;

			}
			catch (Exception ex)
			{
				MessageBoxLauncher.Show(this, ex.Message, definition.Title);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Picks a name that does not yet exist in the temp folder. For example, if Items.csv
		/// exists the next name tried is Items_001.csv, then Items_002.csv; the format 00# pads 12
		/// to 012.
		/// </summary>
		protected virtual string GetExportFileName()
		{
			String filename = Path.Combine(Path.GetTempPath(), String.Format("{0}.csv", definition.FriendlyName));
			if (File.Exists(filename))
			{
				int i = 1;
				while (File.Exists(filename))
				{
					filename = Path.Combine(Path.GetTempPath(), String.Format("{0}_{1:00#}.csv", definition.FriendlyName, i));
					i++;
				}
			}
			return filename;
		}

		protected virtual void Export(bool includeData)
		{
			DataTable results = Get(includeData);
			WriteToFlatFile(results, this.GetExportFileName(), FlatFileSeperators.Comma);
		}

		/// <summary>
		/// Reads the file, skipping its header row. It maps each CSV field to a column by position
		/// and adds every row to a table shaped by Get(false). Put then writes all the rows at
		/// once, and a message reports the result only if at least one row was read.
		/// </summary>
		protected virtual void Import(string path, bool replace)
		{
			DataTable description = this.GetTableDescription();
			DataTable dtItems = Get(false);
			bool totalTruncated = false;
			using (StreamReader reader = new StreamReader(File.OpenRead(path)))
			{
				//skip header row 
				CsvReader csvReader = new CsvReader(reader, 1);
				while (!csvReader.EndOfStream)
				{
					String[] lineValues = csvReader.GetNextRow();
					if (lineValues.Length == 0)
					{
						continue;
					}
					// A row with fewer fields than there are columns leaves the trailing entries
					// null. FormatDataItem then turns them into empty strings, or into the maximum
					// date for datetime columns.
					String[] formattedValues = new string[dtItems.Columns.Count];
					Array.Copy(lineValues, formattedValues, lineValues.Length);

					DataRow dr = dtItems.NewRow();

					for (int i = 0; i < dtItems.Columns.Count; i++)
					{
						// Once a truncation is found the flag stays true, and IsTooLong is not
						// called for later values.
						if (!totalTruncated)
						{
							// Description row i must describe column i. The description skips
							// ordinal position 1, so the positions line up only if Get's columns
							// follow the same order.
							totalTruncated = IsTooLong(description.Rows[i], formattedValues[i]);
						}
						dr[i] = FormatDataItem(description.Rows[i], formattedValues[i]);
					}


					dtItems.Rows.Add(dr);
				}

				if (dtItems.Rows.Count > 0)
				{
					this.Put(dtItems, replace);
					if (totalTruncated)
					{
						MessageBoxLauncher.Show(this, "Import complete - one or more data items were truncated", "Import Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						MessageBoxLauncher.Show(this, String.Format("Import complete. {0} successfully imported.", dtItems.Rows.Count), "Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}

			}
		}

		/// <summary>
		/// Only varchar columns are length-checked. For other types MaxLength may be empty, so it
		/// is never converted. varchar(max) reports -1 and is never too long.
		/// </summary>
		protected bool IsTooLong(DataRow description, String value)
		{
			if (value == null)
			{
				return false;
			}

			if (!"varchar".Equals(description["DataType"].ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}
			// MaxLength arrives as text from GetTableDescription. For example, varchar(10) gives
			// "10", so a 12-character value is too long.
			int maxLen = Convert.ToInt32(description["MaxLength"]);
			return maxLen != -1 && value.Length > maxLen;
		}

		protected String FormatDataItem(DataRow description, String value)
		{
			// The datetime check comes before the null check, so a missing date becomes the
			// short-date text of DateTime.MaxValue (31 December 9999). Put later turns that date
			// back into NULL in nullable datetime columns.
			if ("datetime".Equals(description["DataType"].ToString(), StringComparison.InvariantCultureIgnoreCase))
			{

				if (String.IsNullOrEmpty(value))
				{
					return DateTime.MaxValue.ToShortDateString();
				}

				return value;
			}

			if (value == null)
			{
				return String.Empty;
			}
			// Truncates to the column length. For example, "abcdefg" in a varchar(5) column is
			// stored as "abcde".
			if (IsTooLong(description, value))
			{
				int maxLen = Convert.ToInt32(description["MaxLength"]);
				return value.Substring(0, maxLen);
			}
			return value;

		}

		/// <summary>
		/// The import options group is enabled, and the path box looks editable, only while Import
		/// is the checked action.
		/// </summary>
		protected virtual void FileImport_CheckedChanged(object sender, EventArgs e)
		{
			groupBox2.Enabled = FileImport.Checked;
			if (FileImport.Checked)
			{
				RateFile.BackColor = SystemColors.ControlLightLight;
			}
			else
			{
				RateFile.BackColor = SystemColors.Control;
			}
		}

		protected virtual void CloseForm_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		protected virtual void BrowseForRateFile_Click(object sender, EventArgs e)
		{
			this.DoBrowseForRateFile();
		}

		protected virtual void DescribeTable()
		{
			using (DataTable dt = this.GetTableDescription())
			{
				this.WriteToFlatFile(dt, Path.Combine(Path.GetTempPath(), String.Format("{0}.csv", definition.TableName)), FlatFileSeperators.Comma);
			}
		}

		/// <summary>
		/// Returns one row per column after the first, in ordinal order. MaxLength is empty for
		/// types with no character length and -1 for max columns. A CommandTimeout of 0 means no
		/// time limit.
		/// </summary>
		protected virtual DataTable GetTableDescription()
		{
			String sql = @"SELECT 
                                COLUMN_NAME as ColumnName, 
                                DATA_TYPE as DataType, 
                                IsNull(cast(CHARACTER_MAXIMUM_LENGTH as varchar),Space(0)) as MaxLength, 
                                case IS_NULLABLE when 'No' then 'Not Null' else 'Null'end as Nullable  
                            FROM 
                                INFORMATION_SCHEMA.COLUMNS 
                            WHERE 
                                TABLE_NAME = @tableName and 
                                ORDINAL_POSITION > 1
                            ORDER BY ORDINAL_POSITION;
                            ";
			using (SqlConnection cn = new SqlConnection(connectionString))
			{
				cn.Open();

				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = sql;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@tableName", definition.TableName);
				using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
				{
					DataTable dtItems = new DataTable();
					adapter.Fill(dtItems);
					return dtItems;
				}



			}

		}

		/// <summary>
		/// Export and Import both call this; this version always throws.
		/// </summary>
		protected virtual DataTable Get(bool includeData)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Runs three steps in one serializable transaction: an optional delete of existing rows
		/// for each SiteName in the import, a bulk copy that maps columns by identical name, and a
		/// pass that nulls placeholder dates. If any step throws, the transaction is disposed
		/// without a commit, so none of the changes remain.
		/// </summary>
		protected virtual void Put(DataTable items, bool replace)
		{
			using (SqlConnection cn = new SqlConnection(connectionString))
			{
				cn.Open();
				using (SqlTransaction tran = cn.BeginTransaction(IsolationLevel.Serializable))
				{


					if (replace)
					{

						foreach (string siteName in GetSiteNameFromTable(items))
						{
							SqlCommand del = cn.CreateCommand();
							del.Transaction = tran;
							// The table name is inserted into the SQL text because identifiers
							// cannot be parameters; only SiteName is parameterised.
							del.CommandText = String.Format("Delete from {0} where SiteName = @siteName",definition.TableName);
							del.Parameters.AddWithValue("@siteName", siteName);
							del.ExecuteNonQuery();
						}
					}


					using (SqlBulkCopy copy = new SqlBulkCopy(cn, SqlBulkCopyOptions.KeepNulls, tran))
					{
						foreach (DataColumn dc in items.Columns)
						{
							copy.ColumnMappings.Add(new SqlBulkCopyColumnMapping(dc.ColumnName, dc.ColumnName));
						}
						copy.BulkCopyTimeout = 600;
						copy.DestinationTableName = definition.TableName;
						copy.WriteToServer(items);
					}
					using (SqlCommand cmd = cn.CreateCommand())
					{
						cmd.Transaction = tran;
						// Builds one UPDATE statement per nullable datetime column of the table.
						// Each statement sets the column to NULL wherever its date is 12/31/9999,
						// undoing the placeholder written by FormatDataItem.
						cmd.CommandText = @"select 'update ' + TABLE_NAME + ' set ' + COLUMN_NAME + ' = null where datediff(d,' + COLUMN_NAME + ', '+ char(39) + '12/31/9999' + char(39) + ') = 0' from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @tableName and DATA_TYPE = 'datetime' and IS_NULLABLE = 'YES'";
						cmd.Parameters.AddWithValue("@tableName", definition.TableName);
						using (SqlDataAdapter da = new SqlDataAdapter(cmd))
						{
							DataTable t = new DataTable();
							da.Fill(t);
							foreach (DataRow dr in t.Rows)
							{
								using (SqlCommand update = cn.CreateCommand())
								{
									update.Transaction = tran;
									update.CommandText = dr[0].ToString();
									update.ExecuteNonQuery();
								}
							}
						}
					}


					tran.Commit();
				}

			}



		}

		/// <summary>
		/// Returns each distinct SiteName once, in the order first seen. Values are compared as
		/// text, so a DBNull value counts as the empty string. Throws if the table or its SiteName
		/// column is missing.
		/// </summary>
		protected System.Collections.Generic.List<String> GetSiteNameFromTable(DataTable t)
		{
			if (t == null)
			{
				throw new ArgumentNullException("DataTable");
			}
			if (!t.Columns.Contains("SiteName"))
			{
				throw new InvalidOperationException("DataTable does not define SiteName column");
			}
			System.Collections.Generic.List<String> results = new System.Collections.Generic.List<string>();
			System.Collections.Generic.Dictionary<String, String> seen = new System.Collections.Generic.Dictionary<string, string>();
			foreach (DataRow dr in t.Rows)
			{
				if (!seen.ContainsKey(dr["SiteName"].ToString()))
				{
					seen.Add(dr["SiteName"].ToString(), dr["SiteName"].ToString());
					results.Add(dr["SiteName"].ToString());
				}
			}
			return results;
		}

		/// <summary>
		/// A null table writes nothing and opens nothing. Otherwise the file is written and then
		/// opened.
		/// </summary>
		protected virtual void WriteToFlatFile(DataTable items, String path, FlatFileSeperators seperator)
		{
			if (items == null)
			{
				return;
			}
			CsvWriter writer = new CsvWriter();
			writer.WriteToFile(path, items, true, true);
			this.OpenFile(path);
		}

		/// <summary>
		/// UseShellExecute opens the file with whatever program is associated with its extension.
		/// </summary>
		protected virtual void OpenFile(String path)
		{
			if (!File.Exists(path))
			{
				return;
			}

			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo = new System.Diagnostics.ProcessStartInfo(path);
			proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
			proc.StartInfo.UseShellExecute = true;
			proc.EnableRaisingEvents = false;
			proc.Start();
		}

		private String GetSeperator(FlatFileSeperators s)
		{
			switch (s)
			{
				case FlatFileSeperators.Comma:
					return ",";
				case FlatFileSeperators.Tab:
					return "\t";
				case FlatFileSeperators.Pipe:
					return "|";
			}
			return ",";
		}
	}
}
