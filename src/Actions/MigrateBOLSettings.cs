/*
 * Reads the bill-of-lading settings list stored as JSON in ApplicationObject and copies each entry
 * into rstSiteBOLSettings. The data passes from one query row through DataContractJsonSerializer
 * into a three-column DataTable. A DataLoader then writes it inside one transaction: it creates a
 * staging table, loads the rows, runs an insert-select into the target table, and drops the
 * staging table. ScriptActions finds this class by its script number for the After event.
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
    /// <summary>
    /// ScriptActions uses this number as its key for the After event, so another type with the same
    /// number would never be chosen alongside this one.
    /// </summary>
    [AfterScriptAction(1311)]
    class MigrateBOLSettings : IScriptAction
    {
        /// <summary>
        /// Returns without writing anything when no row matches or the stored JSON is null;
        /// otherwise every list entry becomes one target row.
        /// </summary>
        public void Execute(string connectionString)
        {
            /*
                [Type] [nvarchar](128) NOT NULL CONSTRAINT TYPE_DEFAULT DEFAULT ((''))
                [Key] [nvarchar](128) NOT NULL CONSTRAINT KEY_DEFAULT DEFAULT ((''))
                [Json] [nvarchar](max) NULL
                [Deprecated] [nvarchar](max) NULL
             */
            BillOfLadingSettingsList data = null;

            // read the data from the database
            string sql = @"select Json from ApplicationObject where Type = 'WeltaZo.Plugins.Settings.BillOfLadingSettingsList'";
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();

                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {                       
                        // Unlike the doc-tab action, only the first matching row is read; any
                        // others are ignored. A null Json column leaves nothing to migrate.
                        if (dr.Read() && !dr.IsDBNull(0))
                        {
                            // GetString is safe here because the IsDBNull check above has already
                            // excluded a null column.
                            string json = dr.GetString(0);
                            // Encoding.Unicode produces UTF-16 little-endian bytes from the
                            // string, and the JSON serializer reads the settings from that stream.
                            using (var ms = new System.IO.MemoryStream(Encoding.Unicode.GetBytes(json)))
                            {
                                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(BillOfLadingSettingsList));
                                // Malformed JSON throws here, before the transaction is opened, so
                                // nothing has been written to the database at that point.
                                data = (BillOfLadingSettingsList)serializer.ReadObject(ms);
                            }
                        }
                    }
                }
            }

            // Null here means no row matched, the Json column was null, or the stored JSON was the
            // literal null.
            if (data == null)
                return; // nothing to migrate

            
            // transform the data to a simple table structure to import
            DataTable t = new DataTable("tmp_bolSettings");
            // These column names match the staging table's columns and the insert's select list,
            // which read the loaded rows back by name.
            t.Columns.Add("SiteName", typeof(string));
            t.Columns.Add("ShippersReference", typeof(string));
            t.Columns.Add("ConsigneesReference", typeof(string));

            // An empty list still runs the create, load, insert and drop steps, with zero rows
            // inserted.
            foreach (var item in data)
            {
                DataRow dr = t.NewRow();
                dr["SiteName"] = item.Site;
                dr["ShippersReference"] = item.ShippersReference;
                dr["ConsigneesReference"] = item.ConsigneesReference;
                t.Rows.Add(dr);
            }

            // write the sql insert statement
            string insert = @"
                            insert into rstSiteBOLSettings
                            (
	                            SiteName,
	                            ShippersReference,
	                            ConsigneesReference
                            ) 
                            select [SiteName], [ShippersReference], [ConsigneesReference]
                            from tmp_bolSettings
                            ";


            // write the sql create table 
            string create = @"
                            create table [tmp_bolSettings]
                            (
                                [SiteName] varchar(80) not null,
                                [ShippersReference] varchar(64),
                                [ConsigneesReference] varchar(64)
                            );
                            ";


            // The staging columns are varchar(80) for SiteName and varchar(64) for both
            // references, and SiteName is declared not null.
            using (var loader = new DataLoader(connectionString))
            {
                // The transaction starts before the first step so that the rollback in the catch
                // covers every step that follows it.
                loader.BeginTransaction();
                try
                {
                    // create the temp table
                    loader.Execute(create);

                    // load the data
                    loader.Load("tmp_bolSettings", t);

                    // load the data
                    loader.Execute(insert);

                    // delete the temp table
                    loader.Execute("drop table [tmp_bolSettings]");


                    // Commit comes only after the staging table is dropped, so a failed drop also
                    // rolls back the inserted rows.
                    loader.CommitTransaction();
                }
                catch (Exception ex)
                {
                    loader.RollbackTransaction();
                    // The rollback runs before the rethrow, and the original failure is kept as
                    // the InnerException.
                    throw new Exception("Script 1311 failed, contact WeltaZo Support", ex);
                }
            }
        }

        /// <summary>
        /// The JSON root array deserializes directly into this list type.
        /// </summary>
        [System.Serializable]
        class BillOfLadingSettingsList : List<BillOfLadingSetting> { }


        /// <summary>
        /// Holds one site's shipper and consignee references, and maps one to one onto a staging
        /// row.
        /// </summary>
        [System.Serializable]
        class BillOfLadingSetting
        {
            public string Site { get; set; }
            public string ShippersReference { get; set; }
            public string ConsigneesReference { get; set; }
        }
    }
}
