/*
 * Applies the scripts found in one folder to a SQL Server database, reading them either as
 * gzip-compressed files or as plain files. Execute picks the path from the format given at
 * construction. Each path opens one connection and gets the ordered work items from GetWorkItems.
 * For each item it runs the script in GO-separated batches, bulk-loads the item's data file if it
 * has one, writes a history row, and may delete the files. The compressed and plain variants of
 * each step differ only in whether the file stream is wrapped in a GZipStream. An exception from
 * any step ends the loop, and items already processed stay applied.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace WeltaZo.Setup.Database.Import
{
    public class CustomScriptDbCommand : DbCommand
    {
        protected readonly DirectoryInfo scriptsFolder;
        protected readonly CustomScriptFormat scriptFormat;
        /// <summary>
        /// When true, each item's script and data files are removed after its history row is
        /// written.
        /// </summary>
        protected readonly bool deleteScriptOnComplete;

        public CustomScriptDbCommand(DirectoryInfo scriptsFolder, CustomScriptFormat format, bool deleteScriptOnComplete, string connectionString) : base(connectionString)
        {
            this.scriptsFolder = scriptsFolder;
            this.scriptFormat = format;
            this.deleteScriptOnComplete = deleteScriptOnComplete;
        }

        public override string CommandDescription
        {
            get { return "Apply custom script for updates and/or data load"; }
        }

        /// <summary>
        /// Any format other than the two known values throws before a connection is opened.
        /// </summary>
        public override void Execute()
        {
            switch (scriptFormat)
            {
                case CustomScriptFormat.Compressed:
                    ProcessScripts(deleteScriptOnComplete);
                    break;

                case CustomScriptFormat.UnCompressed:
                    ProcessUnzippedScripts(deleteScriptOnComplete);
                    break;

                default:
                    throw new Exception("Unknown script format");
            }
        }

        /// <summary>
        /// One connection serves every item. The steps for each item run in a fixed order, so the
        /// history row and the deletion happen only after the script and any data load have
        /// finished without throwing.
        /// </summary>
        private void ProcessScripts(bool deleteScript)
        {
            using (var connection = new SqlConnection(ToString()))
            {
                connection.Open();

                foreach (var item in GetWorkItems(scriptsFolder.FullName, "*.sql.gz"))
                {
                    // Set before any work on the item, so it still names that item if a later step
                    // throws. The format "0#" pads to at least two digits, e.g. item 5 gives "#05"
                    // and item 123 gives "#123".
                    LastAction = $"#{item.Number:0#}";
                    
                    RunScriptFile(connection, item.Script);

                    if (item.HasData)
                    {
                        LoadDataFile(connection, item.Data);
                    }

                    UpdateAdminHistory(connection, item.Script);

                    if (deleteScript)
                    {
                        DeleteScript(item);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the script and then the data file, skipping files that are already gone. An
        /// IOException is swallowed, and if it comes from the script it also skips the data file.
        /// Other exceptions, such as access denied, still propagate and stop the run.
        /// </summary>
        private void DeleteScript(DatabaseWorkItem item)
        {
            try
            {
                if (File.Exists(item.Script))
                {
                    File.Delete(item.Script);
                }

                if (item.HasData && File.Exists(item.Data))
                {
                    File.Delete(item.Data);
                }
            }
            catch (IOException)
            {
                // Do Nothing
            }
        }

        /// <summary>
        /// Same sequence as ProcessScripts, but it matches *.sql and reads script and data files
        /// without decompression.
        /// </summary>
        private void ProcessUnzippedScripts(bool deleteScript)
        {
            using (var connection = new SqlConnection(ToString()))
            {
                connection.Open();

                foreach (var item in GetWorkItems(scriptsFolder.FullName, "*.sql"))
                {
                    LastAction = $"#{item.Number:0#}";

                    RunUnzippedScriptFile(connection, item.Script);

                    if (item.HasData)
                    {
                        LoadUnzippedDataFile(connection, item.Data);
                    }

                    UpdateAdminHistory(connection, item.Script);

                    if (deleteScript)
                    {
                        DeleteScript(item);
                    }
                }
            }
        }


        /// <summary>
        /// Lists only the files in the top folder that match the mask and sorts them by the work
        /// item's own ordering. It returns what DatabaseWorkItemFinder yields when given that
        /// sorted list and 0.
        /// </summary>
        public static List<DatabaseWorkItem> GetWorkItems(string path, string fileMask)
        {
            var workItems = new List<DatabaseWorkItem>();

            foreach (var file in Directory.GetFiles(path, fileMask, SearchOption.TopDirectoryOnly))
            {
                workItems.Add(new DatabaseWorkItem(file));
            }

            workItems.Sort();

            var finder = new DatabaseWorkItemFinder(workItems, 0);

            return finder.GetWorkItems().ToList();
        }

        private static void RunScriptFile(SqlConnection connection, string scriptFile)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            using (Stream fstream = File.OpenRead(scriptFile), gzip = new GZipStream(fstream, CompressionMode.Decompress))
            {
                using (var reader = new StreamReader(gzip))
                {
                    // Each outer pass builds one batch. Lines are appended until a line that,
                    // trimmed and upper-cased, is exactly GO, e.g. "  go " ends a batch but "GO 5"
                    // is kept as text. The GO line itself is never sent.
                    while (!reader.EndOfStream)
                    {
                        var statement = new StringBuilder();
                        using var command = connection.CreateCommand();

                        while (!reader.EndOfStream)
                        {
                            var text = reader.ReadLine();
                            if (text != null && text.ToUpper().Trim().Equals("GO"))
                                break;

                            statement.AppendLine(text);
                        }
                        // Two GO lines in a row leave the builder empty, so no command is sent; a
                        // batch of only blank lines still has length and is executed.
                        if (statement.Length > 0)
                        {
                            // 7200 seconds, two hours per batch.
                            command.CommandTimeout = 7200;
                            command.CommandText = statement.ToString();
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same batching as RunScriptFile, line for line, but it reads the file directly instead of
        /// through a GZipStream.
        /// </summary>
        private static void RunUnzippedScriptFile(SqlConnection connection, string scriptFile)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            using (Stream fstream = File.OpenRead(scriptFile))
            {
                using (var reader = new StreamReader(fstream))
                {
                    while (!reader.EndOfStream)
                    {
                        var statement = new StringBuilder();
                        using var command = connection.CreateCommand();

                        while (!reader.EndOfStream)
                        {
                            var text = reader.ReadLine();
                            if (text != null && text.ToUpper().Trim().Equals("GO"))
                                break;

                            statement.AppendLine(text);
                        }
                        if (statement.Length > 0)
                        {
                            command.CommandTimeout = 7200;
                            command.CommandText = statement.ToString();
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Each DataTable in the data file is copied to the server table named by its TableName.
        /// KeepIdentity keeps the file's identity values, KeepNulls keeps nulls instead of column
        /// defaults, and TableLock takes a bulk update lock. UseInternalTransaction commits each
        /// batch in its own transaction, so a failure part way through leaves earlier tables and
        /// batches written.
        /// </summary>
        private static void LoadDataFile(SqlConnection connection, string dataFile)
        {
            using (var records = ReadBinary(dataFile))
            {
                using (var bulkCopy = new SqlBulkCopy(connection,
                    SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.UseInternalTransaction, null))
                {
                    foreach (DataTable table in records.Tables)
                    {
                        // 600 seconds, ten minutes per table.
                        bulkCopy.BulkCopyTimeout = 600;
                        bulkCopy.DestinationTableName = table.TableName;
                        bulkCopy.WriteToServer(table);
                    }
                }
            }
        }

        /// <summary>
        /// Same bulk copy as LoadDataFile, on a data file that is not compressed.
        /// </summary>
        private static void LoadUnzippedDataFile(SqlConnection connection, string dataFile)
        {
            using (var records = ReadUnzippedBinary(dataFile))
            {
                using (var bulkCopy = new SqlBulkCopy(connection,
                    SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.UseInternalTransaction, null))
                {
                    foreach (DataTable table in records.Tables)
                    {
                        bulkCopy.BulkCopyTimeout = 600;
                        bulkCopy.DestinationTableName = table.TableName;
                        bulkCopy.WriteToServer(table);
                    }
                }
            }
        }


        /// <summary>
        /// Reads the file through a GZipStream and deserializes one DataSet from it with
        /// BinaryFormatter; the caller disposes the result.
        /// </summary>
        private static DataSet ReadBinary(string path)
        {
            var records = new DataSet();
            records.RemotingFormat = SerializationFormat.Binary;

            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            using (Stream fstream = new FileStream(path, FileMode.Open))
            {
                using (Stream gzip = new GZipStream(fstream, CompressionMode.Decompress))
                {
                    records = (DataSet)formatter.Deserialize(gzip);
                }
            }

            return records;
        }

        /// <summary>
        /// Same as ReadBinary, but it deserializes straight from the file stream.
        /// </summary>
        private static DataSet ReadUnzippedBinary(string path)
        {
            var records = new DataSet();
            records.RemotingFormat = SerializationFormat.Binary;

            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            using (Stream fStream = new FileStream(path, FileMode.Open))
            {
                records = (DataSet)formatter.Deserialize(fStream);
            }

            return records;
        }

        /// <summary>
        /// Runs two statements in one command. The first adds the object type 'Custom Script' only
        /// when the left join finds no existing row for it, so repeat calls add no duplicates. The
        /// second adds a history row on every call, stamped with the server's getdate(), event
        /// 'Added' and the script name passed in, which in this class is the item's Script value.
        /// </summary>
        public static void UpdateAdminHistory(SqlConnection connection, string scriptName)
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            using (var cmd = new SqlCommand(
                @"
                            insert into rstAdminHistoryObjectTypes (HistoryObjectType)
                            select 
	                            v.HistoryObjectType
                            from 
	                            (select 'Custom Script' as HistoryObjectType) v
	                            left join rstAdminHistoryObjectTypes t1 on v.HistoryObjectType = t1.HistoryObjectType 
                            where 
	                            t1.HistoryObjectType is null 
                            ;
                            insert into rstAdminHistory 
                            (
	                            [DateTime],ObjectType,ObjectName,EventType,ObjectID, UserName,SiteName
                            ) 
                            select getdate(),'Custom Script',@ScriptName,'Added',null,null,null
                            ;
                            ",
                connection))
            {
                // Passing the name as a parameter keeps quotes in a file path from breaking the
                // SQL text.
                cmd.Parameters.Add(new SqlParameter("@ScriptName", scriptName));
                cmd.ExecuteNonQuery();
            }
        }
    }
}
