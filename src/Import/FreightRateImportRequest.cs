/*
 * Holds the inputs of one freight rate import: connection string, source file, carrier,
 * destination country, effective date and load action.
 */
using System;

namespace WeltaZo.Setup.Database.Import {
	public class FreightRateImportRequest {
		public string ConnectionString { get; set; }
		public string FileToLoad { get; set; }
		public string FreightCompanyName { get; set; }
		public string DestinationCountryName { get; set; }
		public DateTime RateEffectiveDate { get; set; }
		public LoadAction Action { get; set; }
        
    }
}
