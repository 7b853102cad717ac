/*
 * Registers an After action under script number 1250 whose Execute performs no work.
 * WriteUpdateScript turns each user row into an SQL update statement written to a recovery file.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WeltaZo.Setup.Database.Import;

namespace WeltaZo.Setup.Database.Actions
{
    [AfterScriptAction(1250)]
    class MigrateUserPasswords : IScriptAction
    {

        public void Execute(string connectionString)
        {
            
        }

        /// <summary>
        /// The table must have UserID and Password columns. The Recovery folder is created first,
        /// and the file recover_1250.sql is overwritten on each call.
        /// </summary>
        void WriteUpdateScript(DataTable users)
        {
            string filepath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Recovery/recover_1250.sql");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filepath));
            using (var sw = new System.IO.StreamWriter(filepath, false))
            {
                foreach (DataRow row in users.Rows)
                {
                    var userId = row["UserID"];
                    var pass = row["Password"];
                    // The password value is quoted as an SQL string literal, while the UserID is
                    // written unquoted.
                    sw.WriteLine( "update rstUsers set [Password] = '{0}' where [UserID] = {1};", pass, userId);
                }
            }
        }
    }
}
