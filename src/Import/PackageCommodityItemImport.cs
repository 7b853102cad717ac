/*
 * Moves package commodity items between CSV files and the rstGlobalCommodities table, building on
 * ItemImport. GetTableDescription lists the table's columns for the import layout, Get exports
 * rows, and Put bulk-loads imported rows into a staging table and copies them across inside one
 * transaction. The manufacturer country travels as a name or code instead of the stored
 * GCMfrCountry_ID: the describe and export queries swap it for GCMfrCountryName, and the insert
 * resolves it back to a CountryID. Get with includeData false returns the same columns with no
 * rows, giving an empty template.
 */
using System;

using System.Data;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
	public class PackageCommodityItemImport : ItemImport
	{
		/// <summary>
		/// The definition supplies the target table that is later read back as
		/// definition.TableName, plus the .csv file filter and the dialog title text.
		/// </summary>
		public PackageCommodityItemImport(string connectionString) : 
			base(connectionString,
				 new ItemDefinition( "rstGlobalCommodities",
									 "PackageCommodityItems",
									 "Package Commodity Item (*.csv) |*.csv",
									 "Package Commodity Item Import" ))
		{ }

		protected override DataTable GetTableDescription()
		{
			// Returns one row per column with its name, SQL type, maximum length and nullability,
			// skipping the first column by ordinal position. GCMfrCountry_ID is reported as
			// GCMfrCountryName, varchar 100, to match the staging table. Columns without a
			// character length, such as an int, get an empty MaxLength instead of null, while a
			// varchar(35) column gets '35'.
			string sqlCommandText = @"SELECT 
                                case COLUMN_NAME 
		                            when 'GCMfrCountry_ID' then 'GCMfrCountryName' 
		                            else COLUMN_NAME
	                            end as ColumnName, 
                                case COLUMN_NAME 
		                            when 'GCMfrCountry_ID' then 'varchar' 
		                            else DATA_TYPE
	                            end as DataType, 
                                case COLUMN_NAME 
		                            when 'GCMfrCountry_ID' then '100' 
		                            else IsNull(cast(CHARACTER_MAXIMUM_LENGTH as varchar),Space(0))
	                            end as MaxLength, 
                                case IS_NULLABLE when 'No' then 'Not Null' else 'Null'end as Nullable  
                            FROM 
                                INFORMATION_SCHEMA.COLUMNS
                            WHERE 
                                TABLE_NAME = @tableName and 
                                ORDINAL_POSITION > 1;
                            ";

			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();

				SqlCommand sqlCommand = connection.CreateCommand();
				sqlCommand.CommandText = sqlCommandText;
				// A timeout of 0 lets the command run without a time limit.
				sqlCommand.CommandTimeout = 0;
				sqlCommand.Parameters.AddWithValue("@tableName", definition.TableName);

				using (SqlDataAdapter dataAdapter = new SqlDataAdapter(sqlCommand))
				{
					DataTable dataTable = new DataTable();
					dataAdapter.Fill(dataTable);

					return dataTable;
				}
			}
		}

		protected override DataTable Get(bool includeData)
		{
			// The left join keeps items with no country or an unknown one and shows an empty name
			// for them; nullable numbers and flags export as 0. The where clause compares 1 with
			// the bit parameter, so false returns no rows but still the full column set. The
			// aliases match the staging table's column names and order, so an exported file fits
			// Put.
			string commandText = @"
                            select 
	                            SiteName as SiteName,
                                GCItemLookupID as GCItemLookupID,
                                GCPartNumber as GCPartNumber,
                                IsNull(GCInvoiceLineNumber,0) as GCInvoiceLineNumber,
                                GCCommodityDesc as GCCommodityDesc,
                                IsNull(GCCommodityQuantity,0) as GCCommodityQuantity,
                                GCCommodityUOM as GCCommodityUOM,
                                IsNull(GCCommodityWeight,0) as GCCommodityWeight,
                                GCCommodityValue as GCCommodityValue,
                                GCCommodityRemarks as GCCommodityRemarks,
                                GCCommodityCurrencyType as GCCommodityCurrencyType,
                                GCCommodityCONumber as GCCommodityCONumber,
                                GCCommodityCOType as GCCommodityCOType,
                                IsNull(rstCountries.CountryName,'') as GCMfrCountryName,
                                GCHarmonizedCode as GCHarmonizedCode,
                                GCMarksAndNumbers as GCMarksAndNumbers,
                                IsNull(GCEECAgreement,0) as GCEECAgreement,
                                IsNull(GCEFTAAgreement,0) as GCEFTAAgreement,
                                IsNull(GCNAFTAAgreement,0) as GCNAFTAAgreement,
                                GCLicenseExceptionSymbol as GCLicenseExceptionSymbol,
                                GCLicenseExportNumber as GCLicenseExportNumber,
                                GCLicenseExpirationDate as GCLicenseExpirationDate,
                                GCECCN as GCECCN,
                                IsNull(GCSEDRequired,0) as GCSEDRequired,
                                GCSEDLineAmount as GCSEDLineAmount,
                                GCScheduleBCode as GCScheduleBCode,
                                GCScheduleB1UOM as GCScheduleB1UOM,
                                IsNull(GCScheduleB1Quantity,0) as GCScheduleB1Quantity,
                                GCScheduleB2UOM as GCScheduleB2UOM,
                                IsNull(GCScheduleB2Quantity,0) as GCScheduleB2Quantity,
                                GCNAFTAPrefCriterion as GCNAFTAPrefCriterion,
                                GCNAFTAProducer as GCNAFTAProducer,
                                GCNAFTANetCost as GCNAFTANetCost
                            from 
	                            rstGlobalCommodities
                                left join rstCountries on CountryID = GCMfrCountry_ID
                            where 
	                            1 = @includeData 
                            order by SiteName, GCItemLookupID

            ";

			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();

				using (SqlCommand sqlCommand = connection.CreateCommand())
				{
					sqlCommand.CommandText = commandText;
					sqlCommand.CommandTimeout = 0;

					sqlCommand.Parameters.AddWithValue("@includeData", includeData);

					using (SqlDataAdapter dataAdapter = new SqlDataAdapter(sqlCommand))
					{
						DataTable dataTable = new DataTable();
						dataAdapter.Fill(dataTable);

						return dataTable;
					}
				}
			}
		}

		protected override void Put(DataTable items, bool replace)
		{
			// Drops the foreign key from rstGlobalCommodities to rstCountries when it exists;
			// nothing here adds it back, so the table stays without that constraint after an
			// import.
			string deletePackageItemForeignKeyIfExists =
			@"
                            IF EXISTS (SELECT * from sysconstraints WHERE constid = OBJECT_ID (N'[FK_rstGlobalCommodities_rstCountries]')) BEGIN
                                ALTER TABLE [rstGlobalCommodities] DROP CONSTRAINT [FK_rstGlobalCommodities_rstCountries]
                            END
                            ";

			// The staging table is dropped and recreated on each run, so leftovers from an earlier
			// import never mix in; it is not dropped afterwards.
			string createTemporaryPackageItems =
			@"
 IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'tmp_rstGlobalCommodities') AND type in (N'U'))
    DROP TABLE tmp_rstGlobalCommodities
;
CREATE TABLE [tmp_rstGlobalCommodities](
	[SiteName] [varchar](50) NOT NULL,
	[GCItemLookupID] [varchar](50) NOT NULL,
	[GCPartNumber] [varchar](35) NOT NULL,
	[GCInvoiceLineNumber] [int] NULL,
	[GCCommodityDesc] [varchar](255) NOT NULL,
	[GCCommodityQuantity] [int] NULL,
	[GCCommodityUOM] [varchar](3) NULL,
	[GCCommodityWeight] [real] NULL,
	[GCCommodityValue] [money] NULL,
	[GCCommodityRemarks] [varchar](140) NULL,
	[GCCommodityCurrencyType] [varchar](3) NULL,
	[GCCommodityCONumber] [varchar](10) NULL,
	[GCCommodityCOType] [varchar](1) NULL,
	[GCMfrCountryName] [varchar](100) NULL,
	[GCHarmonizedCode] [varchar](10) NULL,
	[GCMarksAndNumbers] [varchar](15) NULL,
	[GCEECAgreement] [bit] NULL,
	[GCEFTAAgreement] [bit] NULL,
	[GCNAFTAAgreement] [bit] NULL,
	[GCLicenseExceptionSymbol] [varchar](15) NULL,
	[GCLicenseExportNumber] [varchar](35) NULL,
	[GCLicenseExpirationDate] [datetime] NULL,
	[GCECCN] [varchar](15) NULL,
	[GCSEDRequired] [bit] NULL,
	[GCSEDLineAmount] [money] NULL,
	[GCScheduleBCode] [varchar](10) NULL,
	[GCScheduleB1UOM] [varchar](3) NULL,
	[GCScheduleB1Quantity] [int] NULL,
	[GCScheduleB2UOM] [varchar](3) NULL,
	[GCScheduleB2Quantity] [int] NULL,
	[GCNAFTAPrefCriterion] [varchar](2) NULL,
	[GCNAFTAProducer] [varchar](50) NULL,
	[GCNAFTANetCost] [varchar](10) NULL,
)
";
// Replacement works per site: every existing row whose SiteName appears anywhere in the staging
// data is deleted, including items absent from the file. For example, staging rows for sites A and
// B clear all current A and B rows and leave site C alone.
string deleteItems =
@"
delete  r 
from	rstGlobalCommodities r
        inner join tmp_rstGlobalCommodities t on r.SiteName = t.SiteName
";
			// The country join matches GCMfrCountryName against the country name, IsoAlpha2,
			// IsoAlpha3 or IsoNumeric3, so a name or any of those codes resolves to the same
			// CountryID, and a value matching none inserts a null country. A license expiration
			// equal to the literal date in the case expression is stored as null.
			string insertCommand =
			@"
insert into rstGlobalCommodities
(
	SiteName,
	GCItemLookupID,
	GCPartNumber,
	GCInvoiceLineNumber,
	GCCommodityDesc,
	GCCommodityQuantity,
	GCCommodityUOM,
	GCCommodityWeight,
	GCCommodityValue,
	GCCommodityRemarks,
	GCCommodityCurrencyType,
	GCCommodityCONumber,
	GCCommodityCOType,
	GCMfrCountry_ID,
	GCHarmonizedCode,
	GCMarksAndNumbers,
	GCEECAgreement,
	GCEFTAAgreement,
	GCNAFTAAgreement,
	GCLicenseExceptionSymbol,
	GCLicenseExportNumber,
	GCLicenseExpirationDate,
	GCECCN,
	GCSEDRequired,
	GCSEDLineAmount,
	GCScheduleBCode,
	GCScheduleB1UOM,
	GCScheduleB1Quantity,
	GCScheduleB2UOM,
	GCScheduleB2Quantity,
	GCNAFTAPrefCriterion,
	GCNAFTAProducer,
	GCNAFTANetCost
)
select 
	SiteName,
	GCItemLookupID,
	GCPartNumber,
	GCInvoiceLineNumber,
	GCCommodityDesc,
	GCCommodityQuantity,
	GCCommodityUOM,
	GCCommodityWeight,
	GCCommodityValue,
	GCCommodityRemarks,
	GCCommodityCurrencyType,
	GCCommodityCONumber,
	GCCommodityCOType,
	c.CountryID,
	GCHarmonizedCode,
	GCMarksAndNumbers,
	GCEECAgreement,
	GCEFTAAgreement,
	GCNAFTAAgreement,
	GCLicenseExceptionSymbol,
	GCLicenseExportNumber,
	case when GCLicenseExpirationDate = '12/31/9999' then null else GCLicenseExpirationDate end,
	GCECCN,
	GCSEDRequired,
	GCSEDLineAmount,
	GCScheduleBCode,
	GCScheduleB1UOM,
	GCScheduleB1Quantity,
	GCScheduleB2UOM,
	GCScheduleB2Quantity,
	GCNAFTAPrefCriterion,
	GCNAFTAProducer,
	GCNAFTANetCost
from 
    tmp_rstGlobalCommodities
    left outer join 
    (   
		SELECT  
			CountryName as CountryIdentifier, CountryName, CountryID
		FROM    
			rstCountries
        UNION
		SELECT  
			IsoAlpha2, CountryName, CountryID
		FROM    
			rstCountries
		UNION
		SELECT  
			IsoAlpha3, CountryName, CountryID
		FROM    
			rstCountries
		UNION
        SELECT  
			IsoNumeric3, CountryName, CountryID
		FROM    
			rstCountries
	) c on GCMfrCountryName = CountryIdentifier
";
			// Order matters: the staging table must exist before Load fills it, and the delete
			// joins on staging data, so it must follow Load and come before the insert. An
			// exception at any step skips CommitTransaction.
			using (DataLoader loader = new DataLoader(this.connectionString))
			{
				loader.BeginTransaction();

				loader.Execute(deletePackageItemForeignKeyIfExists);
				loader.Execute(createTemporaryPackageItems);

				// Load copies the imported DataTable into the staging table.
				loader.Load("tmp_rstGlobalCommodities", items);

				if (replace)
					loader.Execute(deleteItems);

				loader.Execute(insertCommand);

				loader.CommitTransaction();
			}
		}
	}
}
