/*
 * Runs bulk inserts of DataTables and SQL commands against SQL Server inside one shared
 * transaction, so that all of the loaded data commits or rolls back together. A caller calls
 * BeginTransaction, then any mix of Load and Execute, then CommitTransaction. A failing Load or
 * Execute rolls back before rethrowing, and the complete flag then turns a later commit into a
 * no-op. Batch size and timeouts come from app settings, with the constants as fallbacks. Dispose
 * rolls back any pending transaction and closes the connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class DataLoader : IDisposable
    {
        /// <summary>
        /// Set by Dispose so that a second Dispose call does nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Owned by the loader, including one passed into the constructor, because Dispose closes
        /// and disposes it.
        /// </summary>
        private readonly SqlConnection con;
        /// <summary>
        /// Stays null until BeginTransaction, so Load must not be called before it.
        /// </summary>
        private SqlBulkCopy bulkCopy;
        private SqlTransaction transaction;
        // to load significantly large files, set a BULK_COPY_BATCH_SIZE value.
        // with this, BulkCopy will send data as batch operations rather than sending entire data in one go.
        private const int BULK_COPY_BATCH_SIZE = 1500;

        /// <summary>
        /// Both values are in seconds, so 1200 allows twenty minutes.
        /// </summary>
        private const int BULK_COPY_TIMEOUT = 1200;
        private const int COMMAND_TIMEOUT = 1200;

        // Flag to indicated that a transaction was successfully concluded.
        private bool complete = true;

        /// <summary>
        /// The connection is opened only in BeginTransaction, not here.
        /// </summary>
        public DataLoader(string constr)
        {
            this.con = new SqlConnection(constr);
        }

        /// <summary>
        /// BeginTransaction calls Open, so this connection must be passed in closed;
        /// SqlConnection.Open throws on an already open connection.
        /// </summary>
        public DataLoader(SqlConnection connection)
        {
            this.con = connection;
        }

        public void BeginTransaction()
        {
            // Serializable is the strictest isolation level and is the default for callers that
            // pass none.
            BeginTransaction(IsolationLevel.Serializable);
        }

        public void BeginTransaction(IsolationLevel isolation)
        {
            // The settings properties are read once here, so later changes to the config file do
            // not affect this transaction.
            con.Open();
            transaction = con.BeginTransaction(isolation);
            // Enlisting the bulk copy in the transaction makes loaded rows commit or roll back
            // together with the SQL commands. TableLock locks each destination table for the write.
            this.bulkCopy = new SqlBulkCopy(con, SqlBulkCopyOptions.TableLock, transaction)
            {
                BatchSize = BulkCopyBatchSizeValue,
                BulkCopyTimeout = BulkCopyTimeOutValue,
            };
            // Marks a transaction as pending for the Commit, Rollback and Dispose checks.
            complete = false;
        }

        /// <summary>
        /// The destination name is reset on each call so one bulk copy can fill several tables in
        /// turn. With no column mappings set, SqlBulkCopy matches columns by position.
        /// </summary>
        public void Load(string destinationTable, DataTable data)
        {
            try
            {
                bulkCopy.DestinationTableName = destinationTable;
                bulkCopy.WriteToServer(data);
            }
            catch (Exception)
            {
                RollbackTransaction();
                throw;
            }
        }

        public void Execute(string sql)
        {
            Execute(sql, false);
        }

        /// <summary>
        /// When dba is true the timeout is 0, which SqlCommand treats as no limit.
        /// </summary>
        public void Execute(string sql, bool dba)
        {
            try
            {
                // This command is disposed in the SqlCommand overload's finally block. If it
                // fails, that overload rolls back first, so the rollback here finds complete
                // already true and does nothing.
                var command = con.CreateCommand();
                command.CommandText = sql;
                Execute(command, dba);
            }
            catch (Exception)
            {
                RollbackTransaction();
                throw;
            }
        }

        public void Execute(SqlCommand cmd)
        {
            Execute(cmd, false);
        }

        public void Execute(SqlCommand cmd, bool dba)
        {
            try
            {
                cmd.CommandTimeout = dba ? 0 : CommandTimeOutValue;
                cmd.Connection = con;
                cmd.Transaction = transaction;
                // Runs on the shared connection and transaction, so a caller's own Connection and
                // Transaction values are overwritten.
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                // Runs on success too, so a command passed in cannot be reused after this call.
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Commits only a pending transaction, so repeated calls, or a call after a rollback, do
        /// nothing.
        /// </summary>
        public void CommitTransaction()
        {
            if (!complete)
            {
                transaction.Commit();
                complete = true;
            }
        }

        public void RollbackTransaction()
        {
            if (!complete)
            {
                // Rollback errors are swallowed so the catch blocks that call this rethrow the
                // original exception. The transaction is marked complete even if Rollback fails.
                try { transaction.Rollback(); }
                catch { }
                finally { complete = true; }
            }
        }

        /// <summary>
        /// A setting of "5000" gives 5000, while a missing value or one like "abc" falls back to
        /// 1500.
        /// </summary>
        private int BulkCopyBatchSizeValue
        {
            get
            {
                string configValue = System.Configuration.ConfigurationManager.AppSettings["DataLoaderBulkCopyBatchSize"];
                int outValue;
                if (!string.IsNullOrEmpty(configValue) && int.TryParse(configValue, out outValue))
                {
                    return outValue;
                }
                else
                {
                    return BULK_COPY_BATCH_SIZE;
                }
            }
        }

        private int BulkCopyTimeOutValue
        {
            get
            {
                string configValue = System.Configuration.ConfigurationManager.AppSettings["DataLoaderBulkCopyTimeoutInSeconds"];
                int outValue;
                if (!string.IsNullOrEmpty(configValue) && int.TryParse(configValue, out outValue))
                {
                    return outValue;
                }
                else
                {
                    return BULK_COPY_TIMEOUT;
                }
            }
        }

        private int CommandTimeOutValue
        {
            get
            {
                string configValue = System.Configuration.ConfigurationManager.AppSettings["DataLoaderCommandTimeoutInSeconds"];
                int outValue;
                if (!string.IsNullOrEmpty(configValue) && int.TryParse(configValue, out outValue))
                {
                    return outValue;
                }
                else
                {
                    return COMMAND_TIMEOUT;
                }
            }
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path passes false and touches no managed objects. It only sets the
        /// disposed flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // A pending transaction is rolled back before the connection closes. The using
                    // blocks that follow also dispose null or already disposed objects without
                    // error.
                    if (con != null && con.State == ConnectionState.Open)
                        using (con)
                        {
                            if (!complete)
                            {
                                try { transaction.Rollback(); }
                                catch { }
                            }
                            con.Close();
                        }

                    using (bulkCopy) { }
                    using (transaction) { }
                    using (con) { }
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~DataLoader()
        {
            Dispose(false);
        }

    }
}
