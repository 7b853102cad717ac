/*
 * Read-only record of one carrier account at one site, with a combined text form for display.
 */
using System;

namespace WeltaZo.Setup.Database.Import
{
	public class SiteAccount
	{
		public readonly String CarrierAbbreviation;
		public readonly String SiteName;
		public readonly String AccountName;
		public readonly String AccountNumber;
		public SiteAccount(String carrierAbbreviation, String siteName, String accountName, String accountNumber)
		{
			this.CarrierAbbreviation = carrierAbbreviation;
			this.SiteName = siteName;
			this.AccountName = accountName;
			this.AccountNumber = accountNumber;
		}

		/// <summary>
		/// For example, site North, account Main and number 123 give "North -- Main -- 123".
		/// </summary>
		public String Display
		{
			get
			{
				return String.Format("{0} -- {1} -- {2}", SiteName, AccountName, AccountNumber);
			}
		}
	}
}
