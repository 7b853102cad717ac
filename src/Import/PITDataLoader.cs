/*
 * Runs an import as one SQL Server transaction over one connection. BeginTransaction must be
 * called first: it opens the connection, starts a read-uncommitted transaction and ties a
 * SqlBulkCopy to it. Load bulk copies a DataTable, and Execute and ExecuteCommand run SQL, all
 * inside that transaction. Each of them rolls back and rethrows on failure. The complete flag
 * makes sure commit or rollback happens only once, and Dispose rolls back whatever is still open.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class PITDataLoader :IDisposable
    {
        #region Members
        private bool disposed = false;
        /// <summary>
        /// This is true while no transaction is open. Commit or Rollback called before
        /// BeginTransaction, or called again after either one, does nothing.
        /// </summary>
        private bool complete = true;
        private readonly SqlConnection con;
        private SqlBulkCopy bulkCopy;
        private SqlTransaction transaction;

        #endregion

        #region Constructors
        public PITDataLoader() { 

        }
        public PITDataLoader(string constr)
        {            
            this.con = new SqlConnection(constr);
        }
        #endregion

        #region Methods

        public void BeginTransaction()
        {
            con.Open();
            this.transaction = con.BeginTransaction(IsolationLevel.ReadUncommitted);
            // The bulk copy is enlisted in the transaction, so its rows roll back with the commands.
            // TableLock locks each destination table during its copy.
            bulkCopy = new SqlBulkCopy(con, SqlBulkCopyOptions.TableLock, transaction);
            complete = false;
        }

        public void Load(string destinationTable, DataTable data)
        {
            try
            {
                // The same SqlBulkCopy is reused for each table by changing its destination. With
                // no column mappings it maps columns by position. That lines up because each
                // DataTable was built from the destination's own schema.
                bulkCopy.DestinationTableName = destinationTable;
                bulkCopy.WriteToServer(data);
            }
            catch (Exception)
            {
                this.RollbackTransaction();
                throw;
            }
        }

        public void Execute(string sql)
        {
            try
            {
                // Works like ExecuteCommand, but takes raw SQL text and builds the command on this
                // connection.
                SqlCommand cmd = con.CreateCommand();
                cmd.Transaction = this.transaction;
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }

            catch (Exception)
            {
                this.RollbackTransaction();
                throw;
            }
        }

        public void ExecuteCommand(SqlCommand cmd)
        {
            try
            {
                // Commands from PITHelper arrive unbound, and here they get this connection and
                // the open transaction.
                cmd.Connection = this.con;
                cmd.Transaction = this.transaction;
                cmd.ExecuteNonQuery();
            }

            catch (Exception)
            {
                this.RollbackTransaction();
                throw;
            }
        }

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
                transaction.Rollback();
                complete = true;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Closes the bulk copy, rolls back a transaction that was never committed,
                    // then closes and disposes the connection. The rollback and close happen only
                    // while the connection is open.
                    bulkCopy?.Close();
                    if (con != null)
                    {
                        
                        if (con.State == ConnectionState.Open )
                        {
                            using (con)
                            {
                                if (!complete)
                                    transaction.Rollback();
                                con.Close();
                            }
                        }
                    }                    
                }
            }
            disposed = true;
        }

        /// <summary>
        /// The finalizer passes false, which only marks the object disposed and touches no managed
        /// objects.
        /// </summary>
        ~PITDataLoader()
        {
            this.Dispose(false); 
        }
        #endregion
    }
}
