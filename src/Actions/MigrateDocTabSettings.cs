/*
 * Reads the stored document-tab settings list as JSON from ApplicationObject and converts each
 * workstation's old tab position into a DocTabState format. It then loads the rows into
 * rstDocTabSettings through a staging table, within one DataLoader transaction. The loader creates
 * the staging table, bulk-loads it, inserts from it into the target, drops it and commits, and it
 * rolls back and rethrows on any failure. ScriptActions finds this class by its script number for
 * the After event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using WeltaZo.Setup.Database.Import;

namespace WeltaZo.Setup.Database.Actions
{
    [AfterScriptAction(1316)]
    class MigrateDocTabSettings : IScriptAction
    {
        public void Execute(string connectionString)
        {
            /*
                [Type] [nvarchar](128) NOT NULL CONSTRAINT TYPE_DEFAULT DEFAULT ((''))
                [Key] [nvarchar](128) NOT NULL CONSTRAINT KEY_DEFAULT DEFAULT ((''))
                [Json] [nvarchar](max) NULL
                [Deprecated] [nvarchar](max) NULL
             */
            DocTabSettingsList data = null;

            // read the data from the database
            string sql = @"select Json from ApplicationObject where Type = 'WeltaZo.Plugins.Settings.DocTabSettingsList'";
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();

                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Every matching row is read, but each one overwrites data, so only the
                        // last row's list is migrated. A null Json column reads as JSON null.
                        while (dr.Read())
                        {
                            if (dr.IsDBNull(0))
                            {
                                // Resetting to null means a null Json in the last matching row
                                // discards any list read from earlier rows, and the action then
                                // returns without migrating.
                                data = null;
                                continue;
                            }
                            string json = dr.GetString(0);
                            using (var ms = new System.IO.MemoryStream(Encoding.Unicode.GetBytes(json)))
                            {
                                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(DocTabSettingsList));
                                // A later row's list replaces an earlier one rather than being
                                // merged with it.
                                data = (DocTabSettingsList)serializer.ReadObject(ms);
                            }
                        }
                    }
                }
            }

            // Null here also covers the case where no row matched at all.
            if (data == null)
                return; // nothing to migrate


            // transform the data to a simple table structure to import
            DataTable t = new DataTable("tmp_docTabSettings");
            t.Columns.Add("WorkstationName", typeof(string));
            t.Columns.Add("LabelPrinter", typeof(string));
            // This column holds DocTabState enum values, while the staging column it loads into is
            // varchar(16).
            t.Columns.Add("DocTabFormat", typeof(DocTabState));

            foreach (var item in data)
            {
                // Every branch of the switch assigns format, so this initial value is never the
                // one used.
                DocTabState format = DocTabState.None;
                // The mapping is Top to T01, Bottom to B01, and None to None. A stored position
                // number outside 0 to 2, such as 5, falls to default and also becomes None.
                switch (item.DocTabState)
                {
                    case DocTabPosition.Top:
                        format = DocTabState.T01;
                        break;
                    case DocTabPosition.Bottom:
                        format = DocTabState.B01;
                        break;
                    case DocTabPosition.None:
                        format = DocTabState.None;
                        break;
                    default:
                        format = DocTabState.None;
                        break;
                };

                DataRow dr = t.NewRow();
                // Both columns are not null in the staging table, varchar(80) and varchar(50)
                // respectively.
                dr["WorkstationName"] = item.WorkstationName;
                dr["LabelPrinter"] = item.LabelPrinter;
                dr["DocTabFormat"] = format;
                t.Rows.Add(dr);


            }



            // write the sql insert statement
            string insert = @"
                            insert into rstDocTabSettings
                            (
	                            WorkstationName,
	                            LabelPrinter,
	                            DocTabFormat
                            ) 
                            select [WorkstationName], [LabelPrinter], [DocTabFormat]
                            from tmp_docTabSettings
                            ";


            // write the sql create table 
            string create = @"
                            create table [tmp_docTabSettings]
                            (
                                [WorkstationName] varchar(80) not null,
                                [LabelPrinter] varchar(50) not null,
                                [DocTabFormat] varchar(16) not null
                            );
                            ";


            using (var loader = new WeltaZo.Setup.Database.Import.DataLoader(connectionString))
            {
                // The transaction begins before the create so that the rollback covers the staging
                // table and any inserted rows.
                loader.BeginTransaction();
                try
                {
                    // create the temp table
                    loader.Execute(create);

                    // load the data
                    loader.Load("tmp_docTabSettings", t);

                    // load the data
                    loader.Execute(insert);

                    // delete the temp table
                    loader.Execute("drop table [tmp_docTabSettings]");


                    loader.CommitTransaction();
                }
                catch (Exception ex)
                {
                    loader.RollbackTransaction();
                    // The script number in the message matches this class's attribute, and the
                    // original failure is kept as the InnerException.
                    throw new Exception("Script 1316 failed, contact WeltaZo Support", ex);
                }
            }
        }

        [System.Serializable]
        class DocTabSettingsList : List<DocTabSetting>
        { }

        [System.Serializable]
        class DocTabSetting
        {
            public string WorkstationName { get; set; }
            public string LabelPrinter { get; set; }
            /// <summary>
            /// Despite its name, this property holds the old DocTabPosition value, which is mapped
            /// to a DocTabState above.
            /// </summary>
            public DocTabPosition DocTabState { get; set; }
        }
        /// <summary>
        /// These values are what the stored JSON encodes: None is 0, Top is 1 and Bottom is 2.
        /// </summary>
        enum DocTabPosition
        {
            None = 0,
            Top,
            Bottom
        }

        /// <summary>
        /// The values are fixed explicitly at 0 through 7. Only None, T01 and B01 are produced by
        /// the mapping in Execute.
        /// </summary>
        enum DocTabState
        {
            None = 0,
            T01 = 1,
            T02 = 2,
            T03 = 3,
            B01 = 4,
            B02 = 5,
            B03 = 6,
            B04 = 7
        }
    }
}
