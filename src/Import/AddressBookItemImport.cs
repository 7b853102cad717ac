/*
 * Moves global address book rows between SQL Server and a DataTable as overrides of ItemImport.
 * Get reads every rstGlobalAddressBook row, or only its column layout, into a table. Put stages a
 * table of address rows in tmp_rstGlobalAddressBook, optionally clears the sites it covers, and
 * inserts the staged rows into rstGlobalAddressBook. Both methods work from the inherited
 * connectionString and share no other state. Put runs all of its statements through one DataLoader
 * transaction.
 */
using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class AddressBookItemImport: ItemImport
    {
        /// <summary>
        /// Passes the connection string to the base class together with an ItemDefinition built
        /// from four fixed strings: the table name that the SQL below also uses, a short name, a
        /// CSV file filter in description|pattern form, and a caption.
        /// </summary>
        public AddressBookItemImport(string connectionString) : base(connectionString, new ItemDefinition("rstGlobalAddressBook","AddressBook","Address Book (*.csv)|*.csv","Address Book Item Import"))
        {
        }

        protected override DataTable Get(bool includeData)
        {
            var cmdText = @"
                           select 
	                            SiteName as SiteName,
                                GABLookupID as GABLookupID,
                                GABShipToCustomer as GABShipToCustomer,
                                GABShipToCompany as GABShipToCompany,
                                GABShipToContact as GABShipToContact,
                                GABShipToAddress1 as GABShipToAddress1,
                                GABShipToAddress2 as GABShipToAddress2,
                                GABShipToAddress3 as GABShipToAddress3,
                                GABShipToCity as GABShipToCity,
                                GABShipToState as GABShipToState,
                                GABShipToZip as GABShipToZip,
                                GABShipToCountry as GABShipToCountry,
                                GABShipToPhone as GABShipToPhone,
                                GABShipToEmail as GABShipToEmail,
                                GABShipToIsResidential as GABShipToIsResidential,
                                GABShipToReference as GABShipToReference,
                                GABFromCompany as GABFromCompany,
                                GABFromContact as GABFromContact,
                                GABFromAddress1 as GABFromAddress1,
                                GABFromCity as GABFromCity,
                                GABFromState as GABFromState,
                                GABFromZip as GABFromZip,
                                GABFromPhone as GABFromPhone,
                                GABFromReference as GABFromReference,
                                GABCarrier as GABCarrier,
                                GABService as GABService,
                                GABSiteAccount as GABSiteAccount,
                                GABPreferenceCode as GABPreferenceCode
                            from 
	                            rstGlobalAddressBook
                            where 
	                            1 = @includeData 
                            order by SiteName, GABLookupId

            ";
            using (var dbConn = new SqlConnection(connectionString))
            {
                dbConn.Open();
                using (var cmd = dbConn.CreateCommand())
                {
                    cmd.CommandText = cmdText;
                    // A timeout of 0 lets the query run without a time limit, so a large address
                    // book is not cut off by the default 30 seconds.
                    cmd.CommandTimeout = 0;
                    // The bool is sent as a bit, so 1 = @includeData holds only when includeData
                    // is true.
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

        /// <summary>
        /// Imports the rows of addresses in four steps: create an empty staging table, load the
        /// rows into it, delete existing rows for the staged sites when replace is true, then
        /// insert the staged rows with country names resolved. If any step throws,
        /// CommitTransaction is never reached.
        /// </summary>
        protected override void Put(DataTable addresses, bool replace)
        {
            // Drops any earlier tmp_rstGlobalAddressBook so each import starts from an empty
            // staging table with exactly this layout. It is an ordinary table, not a # temporary
            // one, and nothing below drops it, so it stays in the database until the next import
            // recreates it. SiteName, GABLookupID, GABShipToAddress1, GABShipToCity and
            // GABShipToCountry are NOT NULL, so rows missing any of them cannot be staged.
            // GABShipToIsResidential is wide here because only its first character survives the
            // insert.
            var setupTableCmdText = @"
                                        IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'tmp_rstGlobalAddressBook') AND type in (N'U'))
                                            DROP TABLE tmp_rstGlobalAddressBook
                                        ;

                                        CREATE TABLE tmp_rstGlobalAddressBook(
	                                        [SiteName] [varchar](50) NOT NULL,
	                                        [GABLookupID] [varchar](50) NOT NULL,
	                                        [GABShipToCustomer] [varchar](35) NULL,
	                                        [GABShipToCompany] [varchar](35) NULL,
	                                        [GABShipToContact] [varchar](35) NULL,
	                                        [GABShipToAddress1] [varchar](35) NOT NULL,
	                                        [GABShipToAddress2] [varchar](35) NULL,
	                                        [GABShipToAddress3] [varchar](35) NULL,
	                                        [GABShipToCity] [varchar](35) NOT NULL,
	                                        [GABShipToState] [varchar](15) NULL,
	                                        [GABShipToZip] [varchar](15) NULL,
	                                        [GABShipToCountry] [varchar](100) NOT NULL,
	                                        [GABShipToPhone] [varchar](20) NULL,
                                            [GABShipToEmail] [varchar](255) NULL,
                                            [GABShipToIsResidential] [varchar](255) NULL,
	                                        [GABShipToReference] [varchar](50) NULL,
	                                        [GABFromCompany] [varchar](35) NULL,
	                                        [GABFromContact] [varchar](35) NULL,
	                                        [GABFromAddress1] [varchar](35) NULL,
	                                        [GABFromCity] [varchar](35) NULL,
	                                        [GABFromState] [varchar](10) NULL,
	                                        [GABFromZip] [varchar](10) NULL,
	                                        [GABFromPhone] [varchar](20) NULL,
	                                        [GABFromReference] [varchar](50) NULL,
	                                        [GABCarrier] [varchar](3) NULL,
	                                        [GABService] [varchar](20) NULL,
	                                        [GABSiteAccount] [varchar](50) NULL,
	                                        [GABPreferenceCode] [varchar](50) NULL
                                        )
                                        ";




            // Removes every destination row whose SiteName appears anywhere in the staged data,
            // not only rows with a matching GABLookupID. For example, importing one address for a
            // site first deletes all of that site's existing addresses. Sites absent from the
            // import are left untouched.
            var deleteDestinationCmdText = @"
                                        delete  rstGlobalAddressBook 
                                        from	rstGlobalAddressBook r
		                                        inner join tmp_rstGlobalAddressBook t on r.SiteName = t.SiteName
                                        ";

            // Copies staged rows into rstGlobalAddressBook and changes two columns on the way.
            // GABShipToCountry is matched against CountryName, IsoAlpha2, IsoAlpha3 and
            // IsoNumeric3 in rstCountries and replaced by the matching row's CountryName. A value
            // that matches nothing becomes 'UNITED STATES' through coalesce.
            // GABShipToIsResidential keeps only its first character, and an empty value becomes
            // NULL, so 'Yes' is stored as 'Y' and '' as NULL.
            var updateDestinationCmdText = @"
                                        INSERT INTO rstGlobalAddressBook(
	                                        SiteName,
	                                        GABLookupID,
	                                        GABShipToCustomer,
	                                        GABShipToCompany,
	                                        GABShipToContact,
	                                        GABShipToAddress1,
	                                        GABShipToAddress2,
	                                        GABShipToAddress3,
	                                        GABShipToCity,
	                                        GABShipToState,
	                                        GABShipToZip,
	                                        GABShipToCountry,
	                                        GABShipToPhone,
                                            GABShipToEmail,
                                            GABShipToIsResidential,
	                                        GABShipToReference,
	                                        GABFromCompany,
	                                        GABFromContact,
	                                        GABFromAddress1,
	                                        GABFromCity,
	                                        GABFromState,
	                                        GABFromZip,
	                                        GABFromPhone,
	                                        GABFromReference,
	                                        GABCarrier,
	                                        GABService,
	                                        GABSiteAccount,
	                                        GABPreferenceCode)
                                        SELECT
	                                        SiteName,
	                                        GABLookupID,
	                                        GABShipToCustomer,
	                                        GABShipToCompany,
	                                        GABShipToContact,
	                                        GABShipToAddress1,
	                                        GABShipToAddress2,
	                                        GABShipToAddress3,
	                                        GABShipToCity,
	                                        GABShipToState,
	                                        GABShipToZip,
	                                        coalesce(CountryName, 'UNITED STATES'),
	                                        GABShipToPhone,
                                            GABShipToEmail,
                                            NullIf(LEFT(GABShipToIsResidential,1),''),
	                                        GABShipToReference,
	                                        GABFromCompany,
	                                        GABFromContact,
	                                        GABFromAddress1,
	                                        GABFromCity,
	                                        GABFromState,
	                                        GABFromZip,
	                                        GABFromPhone,
	                                        GABFromReference,
	                                        GABCarrier,
	                                        GABService,
	                                        GABSiteAccount,
	                                        GABPreferenceCode
                                        FROM 
                                            tmp_rstGlobalAddressBook
                                            left outer join (   SELECT  CountryName as CountryIdentifier, CountryName
                                                                FROM    rstCountries
                                                                UNION
                                                                SELECT  IsoAlpha2, CountryName
                                                                FROM    rstCountries
                                                                UNION
                                                                SELECT  IsoAlpha3, CountryName
                                                                FROM    rstCountries
                                                                UNION
                                                                SELECT  IsoNumeric3, CountryName
                                                                FROM    rstCountries) c on GABShipToCountry = CountryIdentifier
                                        ";

            using (var ldr = new DataLoader(connectionString))
            {
                ldr.BeginTransaction();
                ldr.Execute(setupTableCmdText);
                // Load must come after the setup statement, because that statement creates the
                // table it fills.
                ldr.Load("tmp_rstGlobalAddressBook", addresses);
                if (replace)
                {
                    // The delete has to run before the insert. Run afterwards, it would also match
                    // the new rows, which share the staged SiteName values, and remove them.
                    ldr.Execute(deleteDestinationCmdText);
                }
                // When replace is false, staged rows are added alongside whatever the destination
                // already holds for the same sites.
                ldr.Execute(updateDestinationCmdText);
                ldr.CommitTransaction();
            }
        }
    }
}
