/*
 * Reads, for one carrier abbreviation, the site name, account name and account number of every
 * linked site account, using the connection string supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
	public class NegotiatedRateHelper
	{
		private readonly String connectionString;

		public NegotiatedRateHelper(String connectionString)
		{
			this.connectionString = connectionString;
		}

		public List<SiteAccount> GetCarrierAccounts(String carrierAbbreviation)
		{
			// The joins link sites to accounts, accounts to site carriers and site carriers to
			// carriers, and only the carrier whose abbreviation matches the parameter is kept.
			// Rows are sorted by site name, account name and account number, the first three
			// selected columns.
			String sql = @"
                            select 
                                SiteName,	
	                            AccountName,
	                            AccountNumber 
                            from 
	                            rstSites
	                            inner join rstSiteAccounts on SiteId = Site_Id 
	                            inner join rstSiteCarriers on SiteCarrierId = SiteCarrier_Id 
	                            inner join rstCarriers on CarrierId = Carrier_Id and CarrierAbbreviation = @CarrierAbbreviation
                            order by 1,2,3
            ";
			using (SqlConnection cn = new SqlConnection(this.connectionString))
			{
				cn.Open();

				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandText = sql;
				cmd.CommandTimeout = 0;
				cmd.Parameters.Add(new SqlParameter("@CarrierAbbreviation", carrierAbbreviation));
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					List<SiteAccount> results = new List<SiteAccount>();
					while (reader.Read())
					{
						// Every result carries the requested abbreviation rather than a value read
						// back from the database; NULL columns become empty strings through
						// ToString.
						results.Add(new SiteAccount(carrierAbbreviation, reader["SiteName"].ToString(), reader["AccountName"].ToString(), reader["AccountNumber"].ToString()));
					}
					return results;
				}

			}
		}


	}
}
