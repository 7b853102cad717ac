/*
 * Reads carrier, service and special-service fee data from SQL Server tables and writes changed
 * charges back. Callers narrow a selection step by step: GetCarriers gives abbreviations,
 * GetServices takes one, GetSpecialServices takes the chosen CarrierServiceCode, and
 * GetCurrentAndFutureSpecialServiceData takes the chosen CarrierServiceCodeSpecialService.
 * ApplyCharges and UpdateCharges take the same key values, plus an EffectiveDate string as
 * produced by FormatDateToString, and change a single rate row. Every call opens and disposes its
 * own connection, so the connection string is the only shared state. The static helpers convert
 * between one-letter charge type codes and their display text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WeltaZo.Setup.Database.Import
{
	public class GenericSpecialServiceFeeEditorHelper
	{
		/// <summary>
		/// Used only to open a fresh connection inside each query or update method.
		/// </summary>
		private readonly string connectionString;

		public GenericSpecialServiceFeeEditorHelper(string connectionString)
		{
			this.connectionString = connectionString;
		}

    /// <summary>
    /// Maps a stored ChargeType letter to display text, ignoring case, so "p" and "P" both give
    /// "Percentage"; null, empty or any other code gives "unknown".
    /// </summary>
    public static string GetChargeTypeDescription(string code)
    {
      if (!string.IsNullOrEmpty(code))
      {
        if (string.Compare(code, "F", true) == 0)
          return "Flat Fee";
        if (string.Compare(code, "P", true) == 0)
          return "Percentage";
        if (string.Compare(code, "H", true) == 0)
          return "Per Hundred";
        if (string.Compare(code, "A", true) == 0)
          return "Alternate Minimum";
      }

      return "unknown";
    }

    /// <summary>
    /// Reverse of GetChargeTypeDescription, also case-insensitive, so "per hundred" gives "H";
    /// unmatched text, including "unknown", gives "x".
    /// </summary>
    public static string GetChargeTypeCode(string description)
    {
      if (!string.IsNullOrEmpty(description))
      {
        if (string.Compare(description, "Flat Fee", true) == 0)
          return "F";
        if (string.Compare(description, "Percentage", true) == 0)
          return "P";
        if (string.Compare(description, "Per Hundred", true) == 0)
          return "H";
        if (string.Compare(description, "Alternate Minimum", true) == 0)
          return "A";
      }
      return "x";
    }



    public List<CarrierCode> GetCarriers()
    {
      // Only carriers whose CarrierId is 9000 or higher are listed, sorted by abbreviation.
      string sql = "select CarrierAbbreviation, CarrierName from rstCarriers where CarrierId >= 9000 order by CarrierAbbreviation";
      using (var connection = new SqlConnection(connectionString))
      {
        connection.Open();

        var command = connection.CreateCommand();
        command.CommandText = sql;
        // A timeout of 0 makes SqlCommand wait without limit.
        command.CommandTimeout = 0;

        using (var reader = command.ExecuteReader())
        {
          // When no rows match, the result is an empty list, never null.
          var carriers = new List<CarrierCode>();
          while (reader.Read())
          {
            // A NULL column arrives as DBNull, whose ToString is an empty string, so null names
            // become "" instead of throwing.
            carriers.Add(new CarrierCode(reader["CarrierAbbreviation"].ToString(), reader["CarrierName"].ToString()));
          }

          return carriers;
        }
      }
    }

    /// <summary>
    /// Returns the service code and name pairs for one carrier, ordered by ServiceCode. The
    /// abbreviation passed in is copied into each result rather than read back. An unknown
    /// abbreviation yields an empty list.
    /// </summary>
    public List<CarrierServiceCode> GetServices(string carrierAbbreviation)
    {
      string sql = @"
                            select	ServiceCode, 
		                            ServiceName
                            from	rstCarrierServices
		                            inner join rstCarriers on Carrier_ID = CarrierID
                            where	CarrierAbbreviation = @CarrierAbbreviation
                            order by ServiceCode
            ";

      using (var connection = new SqlConnection(connectionString))
      {
        connection.Open();

        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = 0;
        command.Parameters.Add(new SqlParameter("@CarrierAbbreviation", carrierAbbreviation));

        using (var reader = command.ExecuteReader())
        {
          var services = new List<CarrierServiceCode>();
          while (reader.Read())
          {
            services.Add(new CarrierServiceCode(carrierAbbreviation, reader["ServiceCode"].ToString(), reader["ServiceName"].ToString()));
          }

          return services;
        }
      }
    }



    /// <summary>
    /// Lists the special service names offered for one carrier and service pair, sorted by name.
    /// Rows named 'Fuel Surcharge' are excluded in SQL, so they never reach the caller.
    /// </summary>
    public List<CarrierServiceCodeSpecialService> GetSpecialServices(CarrierServiceCode carrierServiceCode)
    {
      string sql = @"
                            select	SpecialServiceName
                            from	rstCarrierServicesSpecialServices
		                            inner join rstCarrierServices on CarrierService_ID = CarrierServiceID
		                            inner join rstCarriers on Carrier_ID = CarrierID
		                            inner join rstSpecialServices on SpecialService_ID = SpecialServiceID
                            where	CarrierAbbreviation = @CarrierAbbreviation
                            and		ServiceCode = @ServiceCode
                            and     SpecialServiceName <> 'Fuel Surcharge'
                            order by SpecialServiceName
            ";

      using (var connection = new SqlConnection(connectionString))
      {
        connection.Open();

        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = 0;
        command.Parameters.Add(new SqlParameter("@CarrierAbbreviation", carrierServiceCode.CarrierAbbreviation));
        command.Parameters.Add(new SqlParameter("@ServiceCode", carrierServiceCode.ServiceCode));

        using (var reader = command.ExecuteReader())
        {
          var services = new List<CarrierServiceCodeSpecialService>();
          while (reader.Read())
          {
            services.Add(new CarrierServiceCodeSpecialService(carrierServiceCode.CarrierAbbreviation,
                                                              carrierServiceCode.ServiceCode,
                                                              reader["SpecialServiceName"].ToString()));
          }

          return services;
        }
      }
    }



    /// <summary>
    /// Returns the rate rows that are still in force or start in the future: the expiration is
    /// later than the database server's current time (GETDATE), or there is no expiration. There is
    /// no ORDER BY, so row order is whatever the server returns. Numeric columns come back as text.
    /// Dates pass through FormatDateToString, so a missing expiration becomes "" and EffectiveDate
    /// keeps its milliseconds for later exact matching.
    /// </summary>
    public List<SpecialServiceFeeData> GetCurrentAndFutureSpecialServiceData(CarrierServiceCodeSpecialService carrierServiceSpecialService)
    {
      string sql = @"
                            select
                                    ShipmentPackageFlag,
                                    ChargeType,
                                    ChargeFee,
			                        MinimumCharge,
		                            MaximumCharge,
		                            r.EffectiveDate,
		                            r.ExpirationDate						
                            from    rstSpecialServicesPubRates r
                                    inner join rstCarrierServicesSpecialServices on CarrierServiceSpecialService_ID = CarrierServiceSpecialServiceID
                                    inner join rstCarrierServices on CarrierService_ID = CarrierServiceID
                                    inner join rstCarriers on Carrier_ID = CarrierID
                                    inner join rstSpecialServices on SpecialService_ID = SpecialServiceID
                            where   CarrierAbbreviation = @CarrierAbbreviation
                            and     ServiceCode = @ServiceCode
                            and     SpecialServiceName = @SpecialServiceName
                            and     (r.ExpirationDate > GETDATE() or r.ExpirationDate is null)
                            ";

      using (var connection = new SqlConnection(connectionString))
      {
        connection.Open();

        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = 0;
        command.Parameters.Add(new SqlParameter("@CarrierAbbreviation", carrierServiceSpecialService.CarrierAbbreviation));
        command.Parameters.Add(new SqlParameter("@ServiceCode", carrierServiceSpecialService.ServiceCode));
        command.Parameters.Add(new SqlParameter("@SpecialServiceName", carrierServiceSpecialService.SpecialServiceName));

        using (var reader = command.ExecuteReader())
        {
          var services = new List<SpecialServiceFeeData>();
          while (reader.Read())
          {
            services.Add(new SpecialServiceFeeData(reader["ShipmentPackageFlag"].ToString(),
                                                    reader["ChargeType"].ToString(),
                                                    reader["ChargeFee"].ToString(),
                                                   reader["MinimumCharge"].ToString(),
                                                   reader["MaximumCharge"].ToString(),
                                                   FormatDateToString(reader["EffectiveDate"]),
                                                   FormatDateToString(reader["ExpirationDate"])));
          }

          return services;
        }
      }
    }



    /// <summary>
    /// Supersedes one rate row in a single two-statement batch. The UPDATE ends the row whose
    /// EffectiveDate equals the caller's effectiveDate at 3 ms before the new start time. The
    /// INSERT then adds a row starting now, with the new fees, copying ChargeUnit and
    /// CalculationField from that same old row. The INSERT still finds the old row because the
    /// UPDATE changes only ExpirationDate. If no row has that EffectiveDate, nothing is updated or
    /// inserted. If several rows match, one new row is inserted per match.
    /// </summary>
    public void ApplyCharges(string carrierAbbreviation, string serviceCode, string specialServiceName,
                            string chargeType, string chargeFee,
                            string minimumCharge, string maximumCharge,
                            string effectiveDate, string expirationDate)
    {
      // Subtracting 3 ms makes the old row end just before the new one begins, e.g. a new start of
      // 10:00:00.000 gives an old expiration of 09:59:59.997.
      string sql = @"
                            update rstSpecialServicesPubRates set ExpirationDate = DATEADD(ms, -3, @EffectiveDate)
                            from    rstSpecialServicesPubRates r
                                    inner join rstCarrierServicesSpecialServices on CarrierServiceSpecialService_ID = CarrierServiceSpecialServiceID
                                    inner join rstCarrierServices on CarrierService_ID = CarrierServiceID
                                    inner join rstCarriers on Carrier_ID = CarrierID
                                    inner join rstSpecialServices on SpecialService_ID = SpecialServiceID
                            where   CarrierAbbreviation = @CarrierAbbreviation
                            and     ServiceCode = @ServiceCode
                            and     SpecialServiceName = @SpecialServiceName
                            and     r.EffectiveDate = @PreviousEffectiveDate

                            insert into rstSpecialServicesPubRates(CarrierServiceSpecialService_ID,MinimumAmount,MaximumAmount,ChargeType,ChargeFee,ChargeUnit,MinimumCharge,MaximumCharge,CalculationField,EffectiveDate,ExpirationDate)
                            select  
                                    CarrierServiceSpecialServiceID,
                                    -1,
                                    -1,
                                    @ChargeType,
                                    @ChargeFee,
                                    ChargeUnit,
                                    @MinimumCharge,
                                    @MaximumCharge,
                                    CalculationField,
                                    @EffectiveDate,
                                    case when @ExpirationDate = '' then null else @ExpirationDate end
                            from 
                                    rstCarrierServicesSpecialServices
                                    inner join rstSpecialServices on SpecialServiceId = SpecialService_Id
                                    inner join rstCarriers on CarrierId = Carrier_Id
                                    inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_ID and CarrierServiceId = rstCarrierServicesSpecialServices.CarrierService_Id
                                    inner join rstSpecialServicesPubRates r on CarrierServiceSpecialServiceID = CarrierServiceSpecialService_ID
                            where   CarrierAbbreviation = @CarrierAbbreviation
                            and     ServiceCode = @ServiceCode
                            and     SpecialServiceName = @SpecialServiceName
                            and		r.EffectiveDate = @PreviousEffectiveDate
                            ";

      using (var connection = new SqlConnection(connectionString))
      {
        connection.Open();

        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.Clear();
        command.Parameters.AddWithValue("@CarrierAbbreviation", carrierAbbreviation);
        command.Parameters.AddWithValue("@SpecialServiceName", specialServiceName);
        command.Parameters.AddWithValue("@ServiceCode", serviceCode);
        command.Parameters.AddWithValue("@ChargeType", chargeType);
        // Parsing uses invariant culture with Currency style, so "1,250.50" gives 1250.50 and
        // "(5)" gives -5. Unparseable text throws before any SQL runs.
        command.Parameters.AddWithValue("@ChargeFee", decimal.Parse(chargeFee, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture));
        // For a flat fee ("F", compared case-sensitively) the minimum and maximum become -1 and
        // their input strings are never parsed, so they may be empty. For any other type, both
        // must parse.
        command.Parameters.AddWithValue("@MinimumCharge", chargeType == "F" ? -1 : decimal.Parse(minimumCharge, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("@MaximumCharge", chargeType == "F" ? -1 : decimal.Parse(maximumCharge, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture));
        // The caller's effectiveDate identifies the row being replaced. It has to match the stored
        // EffectiveDate exactly, hence the millisecond text from FormatDateToString.
        command.Parameters.AddWithValue("@PreviousEffectiveDate", effectiveDate);
        // The new row starts at this client's local clock time, not the server's GETDATE.
        command.Parameters.AddWithValue("@EffectiveDate", DateTime.Now);
        // An empty expirationDate becomes NULL through the CASE in the INSERT, giving an
        // open-ended row, which GetCurrentAndFutureSpecialServiceData then treats as current.
        command.Parameters.AddWithValue("@ExpirationDate", expirationDate);

        command.ExecuteNonQuery();
      }
    }



    /// <summary>
    /// Changes the fees of an existing rate row in place, found by carrier, service, special
    /// service name and exact EffectiveDate. Dates are untouched and no new row is created. Parsing
    /// and the flat-fee -1 rule match ApplyCharges. If no row matches, nothing changes and no error
    /// is raised.
    /// </summary>
    public void UpdateCharges(  string  carrierAbbreviation
                              , string  serviceCode
                              , string  specialServiceName
                              , string  chargeType
                              , string  chargeFee
                              , string  minimumCharge
                              , string  maximumCharge
                              , string  effectiveDate
                             )
    {
					string  sql =

						@"
							update	rstSpecialServicesPubRates set     
                                    ChargeType = @ChargeType,
                                    ChargeFee = @ChargeFee,
									MinimumCharge = @MinimumCharge,
									MaximumCharge = @MaximumCharge
                            from    rstSpecialServicesPubRates r
                                    inner join rstCarrierServicesSpecialServices on CarrierServiceSpecialService_ID = CarrierServiceSpecialServiceID
                                    inner join rstCarrierServices on CarrierService_ID = CarrierServiceID
                                    inner join rstCarriers on Carrier_ID = CarrierID
                                    inner join rstSpecialServices on SpecialService_ID = SpecialServiceID
                            where   CarrierAbbreviation = @CarrierAbbreviation
                            and     ServiceCode = @ServiceCode
                            and     SpecialServiceName = @SpecialServiceName
                            and     r.EffectiveDate = @EffectiveDate
                            ";

					using( SqlConnection  connection = new SqlConnection( connectionString ) )
					{
						connection.Open();

						SqlCommand  command = connection.CreateCommand();
						command.CommandText = sql;

						command.Parameters.Clear();
						command.Parameters.AddWithValue( "@CarrierAbbreviation", carrierAbbreviation      );
						command.Parameters.AddWithValue( "@SpecialServiceName" , specialServiceName       );
						command.Parameters.AddWithValue( "@ServiceCode"        , serviceCode              );
						command.Parameters.AddWithValue( "@ChargeType"         , chargeType               );
						command.Parameters.AddWithValue( "@ChargeFee"          , decimal.Parse( chargeFee, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture ));
						command.Parameters.AddWithValue( "@MinimumCharge"      , chargeType == "F" ? -1 : decimal.Parse( minimumCharge, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture ));
						command.Parameters.AddWithValue( "@MaximumCharge"      , chargeType == "F" ? -1 : decimal.Parse( maximumCharge, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.InvariantCulture ));
						command.Parameters.AddWithValue( "@EffectiveDate"      , effectiveDate            );

						command.ExecuteNonQuery();
					}
    }



    /// <summary>
    /// Turns a date column into text with milliseconds, so the text can later select the same row
    /// by exact EffectiveDate. DBNull, or a value whose text is empty, gives "". The "/" in the
    /// format is replaced by the current culture's date separator.
    /// </summary>
    private string FormatDateToString(object date)
    {
      if (date == DBNull.Value || date.ToString() == string.Empty)
      {
        return string.Empty;
      }

      // A non-null value that is not a date makes Convert.ToDateTime throw.
      return Convert.ToDateTime(date).ToString("MM/dd/yyyy HH:mm:ss.fff");
    }
	}
}
