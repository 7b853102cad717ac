/*
 * Static lookups against the rating database, each of which opens its own SqlConnection from the
 * connection string it is given and closes it before returning. They map names to ids for the
 * carrier services and special services of carrier id 10, resolve site accounts and carrier
 * service special service links, check that a carrier service exists, find a rating origin ZIP,
 * and list account numbers and carrier abbreviations. No state is shared between calls, so the
 * methods can be used in any order. A missing origin ZIP or site account throws, while the
 * existence check returns false and the link lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
    public class Helper
    {
        /// <summary>
        /// Fills the caller's dictionary with service names mapped to CarrierServiceID for carrier
        /// id 10, clearing any earlier entries first so that repeated calls give a fresh map.
        /// Dictionary.Add throws ArgumentException if two of that carrier's services share a name.
        /// </summary>
        public static void FillCarrierServiceMap(Dictionary<string, int> items,string constr)
        {
            if (items == null)
                items = new Dictionary<string, int>();

            if (items.Count > 0)
                items.Clear();

            using (var conn = new SqlConnection(constr))
            {
                conn.Open();
                using (var cmd = new SqlCommand("select CarrierServiceID, ServiceName from rstCarrierServices where Carrier_ID = 10", conn))
                {
                    using (var result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            items.Add(result.GetString(1),result.GetInt32(0));
                        }
                    }                        
                }
            }
        }

        /// <summary>
        /// Returns the ZIP to rate from for the site that owns the account. NullIf turns an empty
        /// RatingOriginZip into null, so coalesce falls back to SiteZip; for example, a
        /// RatingOriginZip of '' and a SiteZip of 12345 give 12345. The method throws when no site
        /// account matches or both values are null, and if several rows match, ExecuteScalar
        /// returns the first one's value.
        /// </summary>
        public static string GetOriginZip(string accountNumber, string constr)
        {
            string strSQL = @"select 
	                            coalesce(NullIf(RatingOriginZip ,''),SiteZip) as OriginZip
                            from 
	                            rstSites	
	                            inner join rstSiteAccounts on SiteId = Site_Id
                            where AccountNumber = @accountNumber
                            ";

            using (var conn = new SqlConnection(constr))
            {
                conn.Open();

                using (var cmd = new SqlCommand(strSQL,conn))
                {
                    cmd.Parameters.AddWithValue("@accountNumber", accountNumber);

                    var result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        throw new Exception("OriginZip not found");
                    }
                    return result.ToString();
                }
            }
        }

        /// <summary>
        /// Returns true when at least one service with this code belongs to the carrier with this
        /// abbreviation, and false when none does.
        /// </summary>
        public static bool CarrierServiceExists(string carrierAbbreviation, string serviceCode, string constr)
        {
            string strSQL = @"select 
	                            count(1)
                            from 
	                            rstCarriers	
	                            inner join rstCarrierServices on CarrierId = Carrier_Id and CarrierAbbreviation = @carrierAbbreviation and ServiceCode = @serviceCode
                            ";

            using (var conn = new SqlConnection(constr))
            {
                conn.Open();

                using (var cmd = new SqlCommand(strSQL, conn))
                {
                    cmd.Parameters.AddWithValue("@carrierAbbreviation", carrierAbbreviation);
                    cmd.Parameters.AddWithValue("@serviceCode", serviceCode);
                    var result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        return false;
                    }
                    return (int)result > 0;
                }
            }
        }
       
        /// <summary>
        /// Finds the SiteAccountId for the account number held with that carrier at the named site.
        /// The site carrier row must join both the site and the account. The method throws when
        /// nothing matches, and when several rows match the first one returned wins.
        /// </summary>
        public static int GetSiteAccountId(string siteName, string carrierAbbreviation, string accountNumber, string connectionString)
        {
            string strSQL = @" select 
	                            SiteAccountId 
                            from 
	                            rstSites 
	                            inner join rstSiteAccounts on SiteId = rstSiteAccounts.Site_Id and SiteName = @siteName
	                            inner join rstSiteCarriers on SiteId = rstSiteCarriers.Site_Id and SiteCarrierId = rstSiteAccounts.SiteCarrier_Id and AccountNumber = @accountNumber
	                            inner join rstCarriers on CarrierId = rstSiteCarriers.Carrier_ID and CarrierAbbreviation = @carrierAbbreviation

                            ";
            using (var con = new SqlConnection(connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand(strSQL, con))
                {
                    cmd.Parameters.AddWithValue("@siteName", siteName);
                    cmd.Parameters.AddWithValue("@accountNumber", accountNumber);
                    cmd.Parameters.AddWithValue("@carrierAbbreviation", carrierAbbreviation);

                    var result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        throw new Exception("Site Account not found");
                    }

                    return (int)result;
                }
            }
        }

        /// <summary>
        /// Returns the id of the link between a carrier service and a special service as a string,
        /// or null when they are not linked, so the caller decides whether a missing link is an
        /// error.
        /// </summary>
        public static string GetCSSSID(int carrierServiceId,int specialServiceId,string constr)
        {
            const string strSQL = @"SELECT    
                                CarrierServiceSpecialServiceID 
                            FROM         
                                rstCarrierServicesSpecialServices 
                            where 
                                CarrierService_ID = @carrierServiceId and SpecialService_ID = @specialServiceId";

            using (var conn = new SqlConnection(constr))
            {
                conn.Open();
                using (var cmd = new SqlCommand(strSQL, conn))
                {
                    cmd.Parameters.AddWithValue("@carrierServiceId", carrierServiceId);
                    cmd.Parameters.AddWithValue("@specialServiceId", specialServiceId);
                    var result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        return null;
                    }

                    return result.ToString();
                }
            }
        }

        /// <summary>
        /// Builds a map from special service name to SpecialServiceID for carrier id 10; a repeated
        /// name makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string,int> SSList(string constr)
        {
            Dictionary<string,int> list = new Dictionary<string,int>();

            const string strSQL = @"SELECT     SpecialServiceID, SpecialServiceName FROM         rstSpecialServices WHERE     (Carrier_ID = 10)";

            using (var conn = new SqlConnection(constr))
            {
                conn.Open();
                using (var cmd = new SqlCommand(strSQL, conn))
                {
                    using (var result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            list.Add(result.GetString(1), result.GetInt32(0));
                        }

                        return list;
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetSiteAccountId, but the carrier is fixed to EAC and the query is filtered
        /// only by account number, not by site. ExecuteScalar takes the first row of the join, and
        /// the method throws when no row matches.
        /// </summary>
        public static int GetSiteAccountIdEAC(string accountNumber, string constr)
        {
            string strSQL = @" select 
	                            SiteAccountId 
                            from 
	                            rstSites 
	                            inner join rstSiteAccounts on SiteId = rstSiteAccounts.Site_Id 
	                            inner join rstSiteCarriers on SiteId = rstSiteCarriers.Site_Id and AccountNumber = @accountNumber
	                            inner join rstCarriers on CarrierId = rstSiteCarriers.Carrier_ID and CarrierAbbreviation = 'EAC'

                            ";
            using (var conn = new SqlConnection(constr))
            {
                conn.Open();
                using (var cmd = new SqlCommand(strSQL, conn))
                {
                    cmd.Parameters.AddWithValue("@accountNumber", accountNumber);

                    var result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        throw new Exception("Site Account not found");
                    }

                    return (int)result;
                }
            }
        }

        /// <summary>
        /// Lists the account number of each site account under a site carrier row for carrier id
        /// 10. Duplicates are kept, and the order is not set because the query has no ORDER BY.
        /// </summary>
        public static List<string> GetAccountsEAC(string constr)
        {
            const string strSQL = @"SELECT    
                                AccountNumber 
                            FROM
                                rstSites  
                                INNER JOIN rstSiteCarriers ON rstSiteCarriers.Site_ID = rstSites.SiteID and Carrier_ID = 10 
                                INNER JOIN rstSiteAccounts ON rstSiteCarriers.SiteCarrierID = rstSiteAccounts.SiteCarrier_ID
                            ";

            using (var conn = new SqlConnection(constr))
            {
                conn.Open();
                using (var cmd = new SqlCommand(strSQL, conn))
                {
                    var result = cmd.ExecuteReader();
                    var accountList = new List<string>();
                    while (result.Read())
                    {
                        accountList.Add(result["AccountNumber"].ToString());
                    }
                    return accountList;
                }
            }
        }

		/// <summary>
		/// Returns every carrier abbreviation, sorted by the database.
		/// </summary>
		public static List<string> GetCarriers(string connectionString)
		{
			string strSQL = @"SELECT    
                                CarrierAbbreviation 
                            FROM
                                rstCarriers
                            ORDER BY 
                                CarrierAbbreviation
                            ";
			
			
			using (var conn = new SqlConnection(connectionString))
			{
				conn.Open();
				using (var cmd = new SqlCommand(strSQL, conn))
				{
					var result = cmd.ExecuteReader();
					var carrierList = new List<string>();
					while (result.Read())
					{
						carrierList.Add(result["CarrierAbbreviation"].ToString());
					}
					return carrierList;
				}
			}
		}
	}
}
