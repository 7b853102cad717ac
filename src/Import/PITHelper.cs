/*
 * Stages PIT route and zone data and builds the commands that move it into the live rate tables,
 * using state kept in static fields. ConStr must be set before any call, because each method opens
 * its own connection with it. SetCarrierInfo fills CarrierID and CarrierServiceID. GetOriginZip,
 * UpdateTable, GetSpecialServicesList, GetAccounts and the two rate-expiry builders then read
 * those fields, along with AccountNumber and EffectiveDate. CreateTmpTable recreates the staging
 * tables tmp_RoutePIT and tmp_Zones. UpdateTable returns a command that copies one of those
 * staging tables into its live table.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
public class PITHelper 
{
	public static string CarrierID;  
	public static string CarrierServiceID;  
	/// <summary>
	/// Picks the site account whose origin zip GetOriginZip returns, and whose rates the expiry
	/// commands close.
	/// </summary>
	public static string AccountNumber;        
    public static string SiteAccountID;  
	/// <summary>
	/// Boundary for the expiry commands: rows still open at this moment get an expiration one
	/// second before it.
	/// </summary>
	public static DateTime EffectiveDate;        
	/// <summary>
	/// Each method opens a new SqlConnection from this string, so it must be set before any other
	/// call.
	/// </summary>
	public static string ConStr;

    /// <summary>
    /// Returns the origin zip for AccountNumber, taken from the joined site row.
    /// </summary>
    public static string GetOriginZip()
    {
        // NullIf turns an empty RatingOriginZip into NULL, so coalesce falls back to SiteZip for
        // both a NULL and an empty rating zip.
        string query = $@"select 
	                            coalesce(NullIf(RatingOriginZip ,''),SiteZip) as OriginZip
                            from 
	                            rstSites	
	                            inner join rstSiteAccounts on SiteId = Site_Id
                            where AccountNumber = @accountNumber
                            ";
        using (var con = new SqlConnection(PITHelper.ConStr))
        {
            con.Open();
            using (var cmd = new SqlCommand(query, con))
            {
                cmd.Parameters.AddWithValue("@accountNumber", PITHelper.AccountNumber);
                // ExecuteScalar gives the first column of the first row, so if several sites match
                // the account number, only one zip is used.
                var returnValue = cmd.ExecuteScalar();
                // A null result means no row matched, and DBNull means both zip columns were NULL;
                // either case stops the caller with an exception.
                if (returnValue == null || returnValue == DBNull.Value)
                {
                    throw new Exception("OriginZip not found");
                }

                return returnValue.ToString();
            }
        }
    }

    /// <summary>
    /// Dropping an existing table before CREATE means every run starts with an empty tmp_RoutePIT,
    /// and earlier staged rows are lost.
    /// </summary>
    private static string routeSql = @"
                                if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_RoutePIT') begin
	                                drop table [tmp_RoutePIT]
                                end; 
                                CREATE TABLE [tmp_RoutePIT](
	                                [BeginZip] [varchar](5) NOT NULL,
	                                [EndZip] [varchar](5) NOT NULL,
	                                [EffectiveDate] [datetime] NOT NULL,
	                                [ExpirationDate] [datetime] NULL,
	                                [RouteCode] [varchar](3) NOT NULL,
	                                [Days] [int] NULL
                                )
                            ";

    /// <summary>
    /// The zone columns match the rstZones insert in UpdateTable one for one, which that
    /// insert-select needs.
    /// </summary>
    private static string zoneSql = @"
                                if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_Zones') begin
	                                drop table [tmp_Zones]
                                end; 
                                CREATE TABLE [tmp_Zones](
	                                [ZoneID] [int] NOT NULL,
	                                [CarrierService_ID] [int] NOT NULL,
	                                [OriginCountry_ID] [int] NOT NULL,
	                                [OriginZipStart] [varchar](10) NOT NULL,
	                                [OriginZipEnd] [varchar](10) NOT NULL,
	                                [ShipToCountry_ID] [int] NOT NULL,
	                                [ShipToZipStart] [varchar](10) NOT NULL,
	                                [ShipToZipEnd] [varchar](10) NOT NULL
                                )
                            ";


    /// <summary>
    /// Builds the command that moves a staging table into its live table. An unrecognised table
    /// name gives an empty command text. For routes, every rstRoutePIT row is deleted before the
    /// insert. For zones, only rows for this carrier service and origin zip are replaced. GROUP BY
    /// over every column collapses duplicate staging rows into one.
    /// </summary>
    public static SqlCommand UpdateTable(string tableName)
    {
        string sql = string.Empty;
        // The command is built without a connection, so the caller must set Connection (and any
        // transaction) before executing it.
        SqlCommand cmd = new SqlCommand();
        if(tableName.Equals("tmp_RoutePIT"))
        {
            // The route table is replaced wholesale: the delete has no filter, so any route not
            // present in tmp_RoutePIT is gone after the command runs.
            sql = @"delete from rstRoutePIT ; insert into rstRoutePIT(BeginZip, EndZip, EffectiveDate, ExpirationDate, RouteCode, Days) select BeginZip, EndZip, EffectiveDate, ExpirationDate, RouteCode, Days from tmp_RoutePIT group by BeginZip, EndZip, EffectiveDate, ExpirationDate, RouteCode, Days";   
        }

        if (tableName.Equals("tmp_Zones"))
        {
            // The delete only reaches rstZones rows whose service is @carrierServiceID, whose
            // carrier has abbreviation 'PIT', and whose OriginZipStart equals the account's origin
            // zip. Zones for other origins stay in place.
            sql = @"
                        delete rstZones 
                        from rstZones 
                        inner join rstCarrierServices on CarrierService_ID = CarrierServiceID and CarrierService_ID = @carrierServiceID
                        inner join rstCarriers on CarrierID = Carrier_ID and CarrierAbbreviation = 'PIT'
                        where  OriginZipStart = @originZip   ;
                        insert into rstZones(ZoneID, CarrierService_ID, OriginCountry_ID, OriginZipStart, OriginZipEnd, ShipToCountry_ID, ShipToZipStart, ShipToZipEnd) select ZoneID, CarrierService_ID, OriginCountry_ID, OriginZipStart, OriginZipEnd, ShipToCountry_ID, ShipToZipStart, ShipToZipEnd from tmp_Zones group by ZoneID, CarrierService_ID, OriginCountry_ID, OriginZipStart, OriginZipEnd, ShipToCountry_ID, ShipToZipStart, ShipToZipEnd";

            // GetOriginZip runs a query here and throws if no origin zip is found, so
            // CarrierServiceID and AccountNumber must already be set.
            cmd.Parameters.AddWithValue("@carrierServiceID", CarrierServiceID);
            cmd.Parameters.AddWithValue("@originZip", GetOriginZip());
        }

        cmd.CommandText = sql;
        return cmd;
    }

    /// <summary>
    /// Returns one AccessorialInfo for each link between a service and a special service of
    /// CarrierID, or an empty list when none exist.
    /// </summary>
    public static List<AccessorialInfo> GetSpecialServicesList()
    {
        List<AccessorialInfo> accessorials = new List<AccessorialInfo>();

        string query = @"select CarrierServiceSpecialServiceID, SpecialServiceID, CarrierServiceID, SpecialServiceName, ServiceName
                                from    rstCarriers inner join 
                                        rstCarrierServices on	CarrierID = Carrier_ID
                                        inner join rstSpecialServices on CarrierID = rstSpecialServices.Carrier_ID
                                        inner join rstCarrierServicesSpecialServices on CarrierServiceID = CarrierService_ID and SpecialServiceID = SpecialService_ID
                                        where CarrierID = @CarrierID";

        using (var con = new SqlConnection(PITHelper.ConStr))
        {
            con.Open();

            using (var cmd = new SqlCommand(query, con))
            {
                cmd.Parameters.AddWithValue("@CarrierID", PITHelper.CarrierID);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position: constructor arguments are
                        // SpecialServiceName (3), CarrierServiceID (2), SpecialServiceID (1),
                        // CarrierServiceSpecialServiceID (0) and ServiceName (4). Reordering the
                        // select list changes what each argument receives, and a NULL name makes
                        // GetString throw.
                        accessorials.Add(new AccessorialInfo(reader.GetString(3), reader.GetInt32(2), reader.GetInt32(1), reader.GetInt32(0), reader.GetString(4)));
                    }

                    return accessorials;
                }
            }
        }
    }

    /// <summary>
    /// Builds an update that closes the open negotiated rates of the PIT carrier for the site
    /// account with AccountNumber.
    /// </summary>
    public static SqlCommand UpdateNegRates()
    {
        // Rows that are unexpired, or that expire at or after @effectiveDate, get ExpirationDate =
        // @effectiveDate minus one second. For example, an effective date at midnight gives an
        // expiration of 23:59:59 the day before. Rows that expired earlier are left alone.
        string expireSql = @"update rstNegRates set ExpirationDate = @expirationDate
                            from 
                                rstNegRates r
                                inner join rstCarrierServices cs on cs.CarrierServiceID = r.CarrierService_ID 
                                inner join rstCarriers c on c.CarrierId = cs.Carrier_Id and c.CarrierAbbreviation = 'PIT'  
                                inner join rstSiteCarriers sc on c.CarrierId = sc.Carrier_Id
                                inner join rstSiteAccounts sa on sc.SiteCarrierId = sa.SiteCarrier_Id and sa.SiteAccountID = r.SiteAccount_ID and AccountNumber = @accountNumber
                             where 
		                        (r.ExpirationDate is null or r.expirationDate >= @effectiveDate)
                            ";

        using (SqlConnection con = new SqlConnection(PITHelper.ConStr))
        {
            con.Open();
            using (SqlCommand cmd = new SqlCommand(expireSql))
            {
                cmd.Parameters.AddWithValue("@expirationDate", PITHelper.EffectiveDate.AddSeconds(-1));
                cmd.Parameters.AddWithValue("@accountNumber", AccountNumber);
                cmd.Parameters.AddWithValue("@effectiveDate", PITHelper.EffectiveDate);

                return cmd;
            }
        }
    }
 
    public static SqlCommand UpdateSpecialServiceRates()
    {
        // Two updates in one batch. In the first, the site-account join is not tied to the rate
        // row, so every open PIT published rate is expired as long as @accountNumber matches some
        // PIT site account. The second update is limited to negotiated rows of that account.
        string expireSql = @"update rstSpecialServicesPubRates set ExpirationDate = @expirationDate
                            from 
                                rstSpecialServicesPubRates r
                                inner join rstCarrierServicesSpecialServices csss on csss.CarrierServiceSpecialServiceID = r.CarrierServiceSpecialService_ID
                                inner join rstCarrierServices cs on cs.CarrierServiceID = csss.CarrierService_ID 
                                inner join rstCarriers c on c.CarrierId = cs.Carrier_Id and c.CarrierAbbreviation = 'PIT'  
                                inner join rstSiteCarriers sc on c.CarrierId = sc.Carrier_Id
                                inner join rstSiteAccounts sa on sc.SiteCarrierId = sa.SiteCarrier_Id and AccountNumber = @accountNumber
                                where 
		                        (r.ExpirationDate is null or r.expirationDate >= @effectiveDate)
                            ;
                            update rstSpecialServicesNegRates set ExpirationDate = @expirationDateNeg
                            from 
                                rstSpecialServicesNegRates r
                                inner join rstCarrierServicesSpecialServices csss on csss.CarrierServiceSpecialServiceID = r.CarrierServiceSpecialService_ID
                                inner join rstCarrierServices cs on cs.CarrierServiceID = csss.CarrierService_ID 
                                inner join rstCarriers c on c.CarrierId = cs.Carrier_Id and c.CarrierAbbreviation = 'PIT'  
                                inner join rstSiteCarriers sc on c.CarrierId = sc.Carrier_Id
                                inner join rstSiteAccounts sa on sc.SiteCarrierId = sa.SiteCarrier_Id and sa.SiteAccountID = r.SiteAccount_ID and AccountNumber = @accountNumberNeg
                                where 
		                        (r.ExpirationDate is null or r.expirationDate >= @effectiveDateNeg)
                            ";

        using (SqlConnection con = new SqlConnection(PITHelper.ConStr))
        {
            con.Open();
            using (SqlCommand cmd = new SqlCommand(expireSql))
            {
                cmd.Parameters.AddWithValue("@expirationDate", PITHelper.EffectiveDate.AddSeconds(-1));
                cmd.Parameters.AddWithValue("@accountNumber", AccountNumber);
                cmd.Parameters.AddWithValue("@effectiveDate", PITHelper.EffectiveDate);
                // The Neg parameters carry the same values as the first three, so both statements
                // share one expiry boundary and account.
                cmd.Parameters.AddWithValue("@expirationDateNeg", PITHelper.EffectiveDate.AddSeconds(-1));
                cmd.Parameters.AddWithValue("@accountNumberNeg", AccountNumber);
                cmd.Parameters.AddWithValue("@effectiveDateNeg", PITHelper.EffectiveDate);

                return cmd;
            }
        }
    }

    /// <summary>
    /// Maps each account number at a site that uses CarrierID to its SiteAccountID as text, or
    /// returns an empty dictionary when there are none.
    /// </summary>
    public static Dictionary<string, string> GetAccounts()
    {
        string query = $@"SELECT    
                                AccountNumber, SiteAccountID
                            FROM
                                rstSites  
                                INNER JOIN rstSiteCarriers ON rstSiteCarriers.Site_ID = rstSites.SiteID and Carrier_ID = @CarrierID 
                                INNER JOIN rstSiteAccounts ON rstSiteCarriers.SiteCarrierID = rstSiteAccounts.SiteCarrier_ID
                            ";
        using (SqlConnection con = new SqlConnection(PITHelper.ConStr))
        {
            con.Open();
            using (SqlCommand cmd = new SqlCommand(query, con))
            {
                cmd.Parameters.AddWithValue("@CarrierID", PITHelper.CarrierID);
                SqlDataReader reader = cmd.ExecuteReader();

                Dictionary<string, string> accounts = new Dictionary<string, string>();

                while (reader.Read())
                {
                    // Dictionary.Add throws ArgumentException if the same account number appears
                    // on two rows.
                    accounts.Add(reader["AccountNumber"].ToString(), reader["SiteAccountID"].ToString());
                }

                return accounts;
            }
        }
    }

    /// <summary>
    /// Runs both staging DDL batches on one connection, route first and then zone. Each batch drops
    /// its table if present, so any staged data is discarded.
    /// </summary>
    public static void CreateTmpTable()
    {       
        using (SqlConnection con = new SqlConnection(PITHelper.ConStr))
        {
            con.Open();
            using (SqlCommand cmd = new SqlCommand(PITHelper.routeSql, con))
            {
                cmd.ExecuteNonQuery();                
            }

            using (SqlCommand cmd = new SqlCommand(PITHelper.zoneSql, con))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
 
    /// <summary>
    /// Only the first returned row is used, and with no ORDER BY the query does not fix which
    /// service that is when PIT has several. If no row comes back, both fields keep their previous
    /// values.
    /// </summary>
    public static void SetCarrierInfo()
    {
        string query = $@"select CarrierID, CarrierServiceID from rstCarriers Inner join rstCarrierServices on CarrierID = Carrier_ID where CarrierAbbreviation = 'PIT'";
        using (SqlConnection con = new SqlConnection(PITHelper.ConStr))
        {
            con.Open();
            using (SqlCommand cmd = new SqlCommand(query, con))
            {                
                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.Read())
                {
                    PITHelper.CarrierServiceID = reader["CarrierServiceID"].ToString();
                    PITHelper.CarrierID = reader["CarrierID"].ToString();
                }
            }
        }
    }

    /// <summary>
    /// Exposes the staging DDL text so callers can run it themselves.
    /// </summary>
    public static string RouteQuery => routeSql;
    public static string ZoneQuery => zoneSql;
}
}
