/*
 * Exports the rows of rstGlobalHazmat, the global hazmat item records, as a table ordered by site
 * name and item lookup id. Reading the data is the only override here. The constructor hands a
 * fixed ItemDefinition naming rstGlobalHazmat to the ItemImport base.
 */
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class HazmatItemImport : ItemImport
    {
        /// <summary>
        /// This class overrides neither OnLoad nor GetTableDescription nor Put, so everything
        /// besides reading the data is inherited from ItemImport.
        /// </summary>
        public HazmatItemImport(string connectionString) : 
            base(connectionString, new ItemDefinition("rstGlobalHazmat", "HazmatItems", "Hazmat Items (*.csv) |*.csv", "Hazmat Item Import"))
        {
        }

        protected override DataTable Get(bool includeData)
        {
            // Each column is aliased to its own name, so the result headers equal the table's
            // column names. IsNULL turns missing quantities, flags, counts, package dimensions,
            // activity, transport index and Q value into 0, and a missing emergency phone contact
            // into empty text, so those columns never come back null. Every other column keeps its
            // nulls; for example, a row whose GHQuantity is null exports a GHQuantity of 0.
            string strSQL = @"
                           select 
	                            SiteName as SiteName,
                                GHItemLookupID as GHItemLookupID,
                                GHRegulationIndicator as GHRegulationIndicator,
                                GHProperShippingName as GHProperShippingName,
                                GHTechnicalName as GHTechnicalName,
                                GHClassDivisionNumber as GHClassDivisionNumber,
                                GHSubriskClass as GHSubriskClass,
                                GHUNIDNumber as GHUNIDNumber,
                                GHADRItemNumber as GHADRItemNumber,
                                IsNULL(GHQuantity,0) as GHQuantity,
                                GHUnitOfMeasure as GHUnitOfMeasure,
                                GHReportableQuantity as GHReportableQuantity,
                                GHPackingType as GHPackingType,
                                GHPackingGroup as GHPackingGroup,
                                GHPackingInstructions as GHPackingInstructions,
                                GHPackagingType as GHPackagingType,
                                GHLabelsRequired as GHLabelsRequired,
                                GHTransportationMode as GHTransportationMode,
                                GHHandlingInformation as GHHandlingInformation,
                                GHAuthorizedContactName as GHAuthorizedContactName,
                                GHAuthorizedContactTitle as GHAuthorizedContactTitle,
                                GHEmergencyPhone as GHEmergencyPhone,
                                GHPlaceOfSignature as GHPlaceOfSignature,
                                IsNULL(GHDGPackagesInShipment,0) as GHDGPackagesInShipment,
                                IsNULL(GHCargoAircraftOnlyFlag,0) as GHCargoAircraftOnlyFlag,
                                IsNULL(GHConcentrationPercent,0) as GHConcentrationPercent,
                                IsNULL(GHAllPackedInOneFlag,0) as GHAllPackedInOneFlag,
                                IsNULL(GHOverpackFlag,0) as GHOverpackFlag,
                                IsNULL(GHNumberOfOverpacks,0) as GHNumberOfOverpacks,
                                GHConsignOfOverpacks as GHConsignOfOverpacks,
                                GHOuterContPackingType as GHOuterContPackingType,
                                GHDGAuthorization as GHDGAuthorization,
                                GHRARadionuclideName as GHRARadionuclideName,
                                IsNULL(GHRAActivity,0) as GHRAActivity,
                                GHRAActivityMeasurement as GHRAActivityMeasurement,
                                IsNULL(GHTransportIndex,0) as GHTransportIndex,
                                GHSurfaceReading as GHSurfaceReading,
                                GHDimUnits as GHDimUnits,
                                GHPhysicalForm as GHPhysicalForm,
                                GHChemicalFormFormula as GHChemicalFormFormula,
                                GHRAMaterialsIndicator as GHRAMaterialsIndicator,
                                GHResponsibleParty as GHResponsibleParty,
                                GHInfectiousPhone as GHInfectiousPhone,
                                IsNULL(GHA81Flag,0) as GHA81Flag,
                                IsNULL(GHDGPackageLength,0) as GHDGPackageLength,
                                IsNULL(GHDGPackageWidth,0) as GHDGPackageWidth,
                                IsNULL(GHDGPackageHeight,0) as GHDGPackageHeight,
                                IsNULL(GHEmergencyPhoneContact,'') as GHEmergencyPhoneContact,
	                            IsNULL(GHQValue,0) as GHQValue
                            from 
	                            rstGlobalHazmat
                            where 
	                            1 = @includeData 
                            order by SiteName, GHItemLookupID

            ";

            using (var con = new SqlConnection(connectionString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = strSQL;
                    // A timeout of 0 removes the command time limit, so reading a large table
                    // cannot time out.
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.AddWithValue("@includeData", includeData);

                    var result = new DataTable();
                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        // The DataTable is returned after the adapter, command and connection are
                        // disposed; a filled DataTable stays usable after its connection has
                        // closed.
                        adapter.Fill(result);
                        return result;
                    }
                }
            }
        }
    }
}
