/*
 * Reads the global bill of lading items from rstGlobalBOL as an ItemImport override. It uses the
 * same connection, command and adapter pattern as the address book import.
 */
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class BillOfLadingItemImport: ItemImport
    {
        /// <summary>
        /// Hands the base class the connection string and an ItemDefinition naming rstGlobalBOL, a
        /// short name, a CSV file filter and a caption.
        /// </summary>
        public BillOfLadingItemImport(string connectionString) : base(connectionString, new ItemDefinition("rstGlobalBOL","BillOfLadingItems","Bill Of Lading Items (*.csv) |*.csv","Bill Of Lading Item Import"))
        {
        }

        protected override DataTable Get(bool includeData)
        {
            var cmdText = @"
                            select 
	                            SiteName as SiteName,
                                GBOLItemLookupID as GBOLItemLookupID,
                                IsNull(GBOLShippingUnits,0) as GBOLShippingUnits,
                                GBOLDescriptionOfGoods as GBOLDescriptionOfGoods,
                                GBOLNmfcItem as GBOLNmfcItem,
                                IsNull(GBOLWeight,0) as GBOLWeight,
                                GBOLFreightClass as GBOLFreightClass,
                                GBOLHazmatContact as GBOLHazmatContact,
                                GBOLHazmatPhone as GBOLHazmatPhone,
                                GBOLShippingUnitsUOM as GBOLShippingUnitsUOM,
                                IsNull(GBOLSubUnits,0) as GBOLSubUnits,
                                GBOLSubUnitsUOM as GBOLSubUnitsUOM,
                                GBOLItemReference as GBOLItemReference,
                                IsNull(GBOLHazmatFlag,0) as GBOLHazmatFlag
                            from 
	                            rstGlobalBOL
                            where 
	                            1 = @includeData 
                            order by SiteName, GBOLItemLookupID

            ";
            using (var dbConn = new SqlConnection(connectionString))
            {
                dbConn.Open();
                using (var cmd = dbConn.CreateCommand())
                {
                    cmd.CommandText = cmdText;
                    // Zero removes the command time limit.
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.AddWithValue("@includeData", includeData);

                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        var dt = new DataTable();
                        adapter.Fill(dt);
                        return dt;
                    }
                }
            }
        }
    }
}
