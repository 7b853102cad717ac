using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;


namespace WeltaZo.Setup.Database
{
    /// <summary>
    /// For each pending item, the steps run in this order: before action, main script, alt script,
    /// data file, after action, then the version is recorded.
    /// </summary>
    public class PopulateDbCommand : DbCommand
    {
        /// <summary>
        /// Initializes a new instance of the PopulateDbCommand class.
        /// </summary>
        /// <param name="serverName">Name of the server on which the database exists.</param>
        /// <param name="dbName">Name of the database to populate.</param>
        /// <param name="userName">User authentication username.</param>
        /// <param name="password">User authenitcation password.</param>
        public PopulateDbCommand(string serverName, string dbName, DbAuthMethod authMethod, string userName, string password)
			: base(serverName, dbName, authMethod, userName, password)
        {
        }

        /// <summary>
        /// Gets a textual description of the command which may be used to give some feedback to the user.
        /// </summary>
        public override string CommandDescription
        {
            get { return "Update database schema and load metadata"; }
        }

        /// <summary>
        /// Implements command pattern semantics and is called to execute the command.
        /// </summary>
        public override void Execute()
        {
            using (SqlConnection connection = new SqlConnection(this.ToString()))
            {
                connection.Open();

                int startingVersion = DbHelper.GetCurrentVersionNumber(connection);

                // Starting versions 1002 through 2183 stop the run before any script is applied.
                // Versions 0, 2, up to 1001, and 2184 or above continue.
                if (startingVersion > 1001 && startingVersion < 2184)
                {
                    DbLogFileHelper.Append("1000", "Installation requires version WeltaZo 5.9.6 be applied to continue");
                    throw new System.Exception("Installation requires version WeltaZo 5.9.6 be applied to continue");
                }

                // Scripts are read from the Resources folder beside the executable.
                var path = Path.Combine(Application.StartupPath, "Resources");

                var items = DatabaseWorkItemHelper.GetWorkItems(path, startingVersion);

                foreach (var item in items)
                {
                    // Also skips any item already recorded in rstAdminHistory, even when rstSystem
                    // holds a lower version.
                    if (IsScriptNeeded(connection, item.Number))
                    {
                        // Execute BEFORE action
                        try
                        {
                            // A failed before action aborts the whole run, and the main script is
                            // not attempted.
                            var scriptAction = Actions.ScriptActions.Instance.Find(item.Number, Actions.ScriptActions.ScriptActionEvent.Before);
                            if (scriptAction != null)
                            {
                                scriptAction.Execute(this.ToString());
                                DbLogFileHelper.Append(item.Script, "Before Script Action Success");
                            }
                        }
                        catch (Exception ex)
                        {
                            DbLogFileHelper.Append(item.Script, "Before Script Action Failed", ex);
                            throw;
                        }

                        try
                        {
                            // Set before running, so after a failure it names the failing item,
                            // e.g. "#1500".
                            this.LastAction = string.Format("#{0}", item.Number);

                            RunScriptFile(connection, item.Script);

                            DbLogFileHelper.Append(item.Script, "Success");
                        }
                        catch (Exception ex)
                        {
                            DbLogFileHelper.Append(item.Script, "Failed", ex);

                            // Only the numbers listed in ContinueOnError survive a failed main
                            // script. Their alt, data and after steps still run, and their version
                            // is still recorded.
                            if (!ContinueOnError(item.Number))
                            {
                                throw;
                            }
                        }

                        if (item.HasAltScript)
                        {
                            try
							{
								RunScriptFile(connection, item.AltScript);
								DbLogFileHelper.Append(item.AltScript, "Success");
							}
                            catch (Exception ex)
                            {
                                // A failed alt script is logged and never stops the run.
                                DbLogFileHelper.Append(item.AltScript, "Failed", ex);
                            }
                        }

                        if (item.HasData)
                        {
                            try
							{
								LoadDataFile(connection, item.Data);
								DbLogFileHelper.Append(item.Data, "Success");
							}
                            catch (Exception ex)
                            {
                                DbLogFileHelper.Append(item.Data, "Failed", ex);
                                // A failed data load aborts before the version is recorded, so the
                                // item runs again next time.
                                throw;
                            }
                        }

                        // Execute AFTER action
                        try
						{
							var scriptAction = Actions.ScriptActions.Instance.Find(item.Number, Actions.ScriptActions.ScriptActionEvent.After);
							if (scriptAction != null)
							{
								scriptAction.Execute(this.ToString());
								DbLogFileHelper.Append(item.Script, "After Script Action Success");
							}
						}
                        catch (Exception ex)
						{
							DbLogFileHelper.Append(item.Script, "After Script Action Failed", ex);
							throw;
						}

                        // Items numbered 1000 or below are never recorded, so they run again
                        // whenever the stored version is below them.
                        if (item.Number > 1000)
                        {
                            DbHelper.SetCurrentVersionNumber(connection, item.Number);
                        }
                    }
                }

                // Run maintenance after the script as it is a best effort thing and some scripts could rebuild the index
                // which could cause a deadlock.
                try
                {
                    RunPostUpdateMaintenance(connection);
                }
                catch (Exception ex)
                {
                    // Logged only. A maintenance failure does not fail the upgrade.
                    DbLogFileHelper.Append("RunPostUpdateMaintenance", "Failed", ex);
                }
            }
        }

        private static void RunPostUpdateMaintenance(SqlConnection connection)
        {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }

            using (SqlCommand command = new SqlCommand("dse_CloseSubsetMaintenance", connection))
            {
                // 0 removes the time limit.
                command.CommandTimeout = 0;
                command.CommandType = CommandType.StoredProcedure;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Determines if we need to continue running the subsequent build application
        /// if this next build script returns an error.
        /// </summary>
        /// <param name="version">Version number to check for</param>
        /// <returns>True if we can continue after an error, false otherwise.</returns>
        private static bool ContinueOnError(int version)
        {
            // Only these three item numbers may fail their main script without stopping the run.
            switch (version)
            {
                case 1721:
                case 1968:
                case 1993:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines if this build unit needs to be applied to the database.
        /// </summary>
        /// <param name="connection">SQL Connection</param>
        /// <param name="version">Version Number of the build unit</param>            
        /// <returns>True if the unit needs to be applied, False otherwise.</returns>
        private static bool IsScriptNeeded(SqlConnection connection, int version)
        {
            return !DbHelper.IsScriptApplied(connection, version);
        }

		/// <summary>
		/// Splits the script into batches at lines holding only GO, in any case and ignoring
		/// surrounding whitespace. "GO 5" or GO followed by a comment is sent as SQL. Each batch
		/// runs separately, so batches before a failure stay applied.
		/// </summary>
		private static void RunScriptFile(SqlConnection connection, string scriptFile)
		{
			if (connection.State != ConnectionState.Open)
			{
				connection.Open();
			}
        
			using(Stream s = File.OpenRead(scriptFile))
			using(GZipStream gz = new GZipStream(s, CompressionMode.Decompress))
			using (StreamReader sr = new StreamReader(gz))
			{
				while (!sr.EndOfStream)
				{
					StringBuilder builder = new StringBuilder();
					using SqlCommand command = connection.CreateCommand();

					while (!sr.EndOfStream)
					{
						// Read in a line and check to see if its go
						string line = sr.ReadLine();
						if (line != null && line.ToUpper().Trim().Equals("GO"))
						{
							break;
						}

						// Add the current line to the command
						builder.AppendLine(line);
					}

					// Run it since builder has text
					if (builder.Length > 0)
					{
						// A fixed 7200 seconds, independent of the configured command timeout.
						command.CommandTimeout = 7200; // 2 hours
						command.CommandText = builder.ToString();
						command.ExecuteNonQuery();
					}
				}
			}
		}

		private static void LoadDataFile(SqlConnection connection, string dataFile)
		{
			// KeepIdentity writes identity values from the file, and KeepNulls stores nulls
			// instead of column defaults. With the default batch size, each table loads in its own
			// internal transaction, so tables loaded before a failure stay loaded.
			using (DataSet ds = ReadBinary(dataFile))
			using (SqlBulkCopy bc = new SqlBulkCopy(
				connection,
				SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.UseInternalTransaction,
				null))
			{
				foreach (DataTable dt in ds.Tables)
				{
					bc.BulkCopyTimeout = 600; // 10 minutes
					// The target table is the DataTable name. With no column mappings, columns are
					// matched by position.
					bc.DestinationTableName = dt.TableName;
					bc.WriteToServer(dt);
				}
			}
		}

		/// <summary>
		/// Expects a gzip-compressed, binary-serialized DataSet. Any other content throws on
		/// deserialization or on the cast.
		/// </summary>
		private static DataSet ReadBinary(string path)
		{
			DataSet ds = new DataSet();
			ds.RemotingFormat = SerializationFormat.Binary;
			System.Runtime.Serialization.IFormatter bf = new BinaryFormatter();

			using (Stream s = new FileStream(path, FileMode.Open))
			using (GZipStream gz = new GZipStream(s, CompressionMode.Decompress))
			{
				ds = (DataSet)bf.Deserialize(gz);
			}

			return ds;
		}
    }
}
