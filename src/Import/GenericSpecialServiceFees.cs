/*
 * Exports and imports generic special service fees for carriers whose id is 9000 or more, leaving
 * out the Fuel Surcharge special service, as tables handled by the ItemImport base. Get reads the
 * current, unexpired fee rows, quoting text fields and showing NA as the minimum and maximum of
 * flat fees, and GetTableDescription lists the columns an import file is expected to have. Put
 * walks the imported rows inside one serializable transaction. For each row it skips blank rows,
 * validates and normalizes the row with ValidateRow, and confirms with SpecialServiceExists that
 * the carrier, service and special service are linked. It then calls ApplyCharges to expire the
 * open rate and insert a new one effective now. A single SqlCommand bound to the transaction is
 * shared by these calls, so each one resets the command text and parameters before running.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace WeltaZo.Setup.Database.Import
{
    public class GenericSpecialServiceFees : ItemImport
    {
        /// <summary>
        /// The constructor only hands the connection string and a fixed ItemDefinition to the base;
        /// the behaviour of this import comes from the overrides below.
        /// </summary>
        public GenericSpecialServiceFees(string connectionString) : 
            base(connectionString, new ItemDefinition("GenericSpecialServiceFees", "GenericSpecialServiceFees", "Generic Special Service Fees (*.csv) |*.csv", "Generic Special Service Fees"))
        {
 
        }

        /// <summary>
        /// Calls the base first and then changes the AppendData and ReplaceData settings. The
        /// replace option is hidden and unchecked, and the append box is relabelled and checked,
        /// because ApplyCharges always closes the open rate and starts a new one effective at
        /// import time.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AppendData.Visible = true;
            AppendData.Text = "Set effective today (replace existing)";
            AppendData.Checked = true;
            ReplaceData.Visible = false;
            ReplaceData.Checked = false;
        }

        protected override DataTable Get(bool includeData)
        {
            // Text columns are wrapped in char(34) double quotes so each text value carries its
            // own quotes. For a flat fee (ChargeType F) the minimum and maximum export as a quoted
            // NA; for other types a null limit exports as 0. The left join with ExpirationDate is
            // null keeps open rates and also links that have no rate at all. ORDER BY 1,4,2,3
            // sorts by carrier abbreviation, shipment/package flag, service code and special
            // service name.
            string strSQL = @"
                            SELECT
                                    char(34) + CarrierAbbreviation + Char(34) as CarrierAbbreviation,
                                    char(34) + ServiceCode + Char(34) as ServiceCode,
                                    char(34) + SpecialServiceName + Char(34) as SpecialServiceName,
                                    char(34) + ShipmentPackageFlag + Char(34) as ShipmentPackageFlag,
                                    ChargeFee,
                                    case when ChargeType = 'F' then char(34) + 'NA' + Char(34)
			                            else IsNull(cast(MinimumCharge as varchar),'0')
			                            end as MinimumCharge,
		                            case when ChargeType = 'F' then char(34) + 'NA' + Char(34)
			                            else IsNull(cast(MaximumCharge as varchar),'0')
			                            end as MaximumCharge,
                                    case ChargeType
										when 'F' then char(34) + 'Flat Fee' + Char(34)
										when 'P' then char(34) + 'Percentage' + Char(34)
										when 'H' then char(34) + 'Per Hundred' + Char(34)
										end as 'ChargeType (Information only-not imported)'
                            FROM 
                                    rstCarriers 
                                    inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_Id
                                    inner join rstCarrierServicesSpecialServices on CarrierServiceId = rstCarrierServicesSpecialServices.CarrierService_Id
                                    inner join rstSpecialServices on SpecialServiceId = rstCarrierServicesSpecialServices.SpecialService_Id
                                    left join rstSpecialServicesPubRates on CarrierServiceSpecialServiceId = rstSpecialServicesPubRates.CarrierServiceSpecialService_Id
                            WHERE 
                                    CarrierId >= 9000 and 
                                    SpecialServiceName <> 'Fuel Surcharge' and
                                    rstSpecialServicesPubRates.ExpirationDate is null and
                                    1 = @includeData
                            ORDER BY 1,4,2,3
            ";

            using(var con = new SqlConnection(connectionString))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = strSQL;
                    // A timeout of 0 lets the query run without any time limit.
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.AddWithValue("@includeData", includeData);

                    var result = new DataTable();
                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(result);
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an in-memory description of the import columns, giving each column's name, SQL
        /// type, maximum length and whether it may be left empty. The first five columns are
        /// required, which matches the positional check in ValidateRow. Put never reads the charge
        /// type column.
        /// </summary>
        protected override DataTable GetTableDescription()
        {
            var dt = new DataTable();
            dt.Columns.Add("ColumnName");
            dt.Columns.Add("DataType");
            dt.Columns.Add("MaxLength");
            dt.Columns.Add("Nullable");

            dt.LoadDataRow(new object[] { "CarrierAbbreviation", "varchar", "3", "Not Null"}, true);
            dt.LoadDataRow(new object[] { "ServiceCode","varchar","20","Not Null"}, true);
            dt.LoadDataRow(new object[] { "SpecialServiceName", "varchar", "50", "Not Null" }, true);
            dt.LoadDataRow(new object[] { "ShipmentPackageFlag", "varchar", "1", "Not Null" }, true);
            dt.LoadDataRow(new object[] { "ChargeFee", "decimal","","Not Null" }, true);
            dt.LoadDataRow(new object[] { "MinimumCharge", "decimal", "", "Null" }, true);
            dt.LoadDataRow(new object[] { "MaximumCharge", "decimal", "", "Null" }, true);
            dt.LoadDataRow(new object[] { "ChargeType(InformationOnlyNotImported)", "", "", "Null" }, true);
            return dt;
        }

        /// <summary>
        /// All rows are applied in one Serializable transaction. A validation error, a missing
        /// special service or a database error on any row throws before Commit, and disposing the
        /// uncommitted transaction rolls back every change made from the file.
        /// </summary>
        protected override void Put(DataTable items,bool replace)
        {
            using (var con = new SqlConnection(connectionString))
            {
                con.Open();
                using (var txn = con.BeginTransaction(IsolationLevel.Serializable))
                {
                    // The command is created once and bound to the transaction.
                    // SpecialServiceExists and ApplyCharges reuse it, each replacing CommandText
                    // and clearing Parameters, so every statement runs inside the same transaction
                    // and sees the earlier rows' writes.
                    var cmd = con.CreateCommand();
                    cmd.Transaction = txn;

                    foreach (DataRow row in items.Rows)
                    {
                        // A row in which every cell is DBNull or empty text is skipped instead of
                        // failing validation.
                        if (RowIsEmpty(row))
                            continue;

                        // ValidateRow must run before the cells are read below. It rewrites an
                        // empty or NA MinimumCharge or MaximumCharge to -1 in the row, and
                        // ApplyCharges parses those cells with decimal.Parse, which would throw on
                        // NA.
                        ValidateRow(row);

                        // The exception names the carrier, service and special service that failed
                        // to match, and throwing here aborts the whole transaction.
                        if (!SpecialServiceExists(cmd, row["CarrierAbbreviation"].ToString(),row["ServiceCode"].ToString(),row["SpecialServiceName"].ToString()))
                        {
                            throw new Exception( String.Format("Special Services does not exist {0}-{1}-{2}", row["CarrierAbbreviation"].ToString(), row["ServiceCode"].ToString(), row["SpecialServiceName"].ToString()));
                        }

                       // Each value is passed as text; ApplyCharges parses the three amounts
                       // itself.
                       ApplyCharges(cmd, row["CarrierAbbreviation"].ToString(),
                            row["ServiceCode"].ToString(), 
                            row["SpecialServiceName"].ToString(),
                            row["ShipmentPackageFlag"].ToString(),
                            row["ChargeFee"].ToString(),
                            row["MinimumCharge"].ToString(),
                            row["MaximumCharge"].ToString());
                    }

                    txn.Commit();
                }
            }
        }

        /// <summary>
        /// Throws on the first problem it finds and rewrites MinimumCharge and MaximumCharge in
        /// place; a null row passes without any check. The first five columns are checked by
        /// position, not by name, so the table must start with CarrierAbbreviation, ServiceCode,
        /// SpecialServiceName, ShipmentPackageFlag and ChargeFee for the required-value checks to
        /// hit the right cells.
        /// </summary>
        protected void ValidateRow(DataRow row)
        {
            if (row == null)
                return;

            for (int i = 0; i < 5; i++)
            {
                if (row[i] == DBNull.Value || row[i].ToString().Length == 0)
                {
                    throw new ArgumentNullException(String.Format("Value is required: {0}",row.Table.Columns[i].ColumnName));
                }
            }

            if (!IsShipmentPackageFlag(row["ShipmentPackageFlag"]))
            {
                throw new FormatException("Shipment Package Flag is not a valid value. Must be S or P");
            }

            if (!IsFee(row["ChargeFee"]))
            {
                throw new FormatException("Charge Fee is not a valid format");
            }

            // An empty minimum, or NA in any letter case as Get exports for flat fees, becomes -1
            // and then passes IsFee. For a flat-fee service ApplyCharges stores -1 whatever value
            // arrives here.
            if (ColumnIsEmpty(row["MinimumCharge"]) || String.Compare(row["MinimumCharge"].ToString(),"NA",true)  == 0)
            {
                row["MinimumCharge"] = "-1";
                
            }

            // Any other text must parse as a decimal under the invariant culture with currency
            // rules. For example, 1,250.50 and (3.00) pass, while 12abc throws here.
            if (!IsFee(row["MinimumCharge"]))
            {
                throw new FormatException("Minimum Charge is not a valid format");
            }



            // Follows the same rule as the minimum: empty or NA becomes -1 before the format
            // check.
            if (ColumnIsEmpty(row["MaximumCharge"]) || (String.Compare(row["MaximumCharge"].ToString(), "NA", true) == 0))
            {
                row["MaximumCharge"] = "-1";
            }

            if (!IsFee(row["MaximumCharge"]))
            {
                throw new FormatException("Maximum Charge is not a valid format");
            }
        }

        /// <summary>
        /// Returns true for a null row or when every cell is DBNull or converts to empty text; one
        /// non-empty cell makes the row count as data. A cell holding only spaces counts as data,
        /// because only Length is tested.
        /// </summary>
        protected bool RowIsEmpty(DataRow row)
        {
            if (row == null)
                return true;

            object[] colArray = row.ItemArray;

            foreach (object value in colArray)
            {
                if (value != DBNull.Value && value.ToString().Length > 0)
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// DBNull and zero-length text count as empty; a value made only of spaces does not.
        /// </summary>
        protected bool ColumnIsEmpty(object value)
        {
            if (value == DBNull.Value)
            {
                return true;
            }

            if (value.ToString().Length > 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Counts the rows where the carrier with this abbreviation has a service with this code,
        /// the same carrier has a special service with this name, and a link row joins that service
        /// to that special service. It returns true when the count is above zero. Because the
        /// special service is matched through the carrier, a name that belongs only to another
        /// carrier does not count.
        /// </summary>
        protected bool SpecialServiceExists(SqlCommand cmd, string carrierAbbreviation, string serviceCode, string specialServiceName)
        {
            string strSQL = @"
                       select 
	                        count(1) 
                        from 
	                        rstCarriers 
	                        inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_Id and CarrierAbbreviation = @CarrierAbbreviation and ServiceCode = @ServiceCode
	                        inner join rstSpecialServices on CarrierId = rstSpecialServices.Carrier_Id and SpecialServiceName = @SpecialServiceName
	                        inner join rstCarrierServicesSpecialServices on CarrierServiceId = rstCarrierServicesSpecialServices.CarrierService_Id and SpecialServiceId = rstCarrierServicesSpecialServices.SpecialService_Id
                            ";

            cmd.CommandText = strSQL;
            // The shared command still holds the parameters of the previous statement, so they are
            // cleared before this query's three are added.
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@CarrierAbbreviation", carrierAbbreviation);
            cmd.Parameters.AddWithValue("@ServiceCode", serviceCode);
            cmd.Parameters.AddWithValue("@SpecialServiceName", specialServiceName);
            object result = cmd.ExecuteScalar();
            if (result != null && result != DBNull.Value)
            {
                // COUNT yields an int, so the unboxing cast matches the returned type.
                return (int)result > 0;
            }

            return false;
        }

        /// <summary>
        /// Replaces the open published rate of one carrier service special service with a new rate
        /// that carries the imported fee and limits. Both statements run as one batch in a single
        /// ExecuteNonQuery on the caller's transaction. The new row always has MinimumAmount and
        /// MaximumAmount set to -1. For a flat-fee ChargeType it stores -1 as the minimum and
        /// maximum charge whatever was imported.
        /// </summary>
        protected void ApplyCharges(SqlCommand cmd, string carrierAbbreviation,
                                                    string serviceCode,
                                                    string specialServiceName,
                                                    string shipmentPackageFlag,
                                                    string chargeFee,
                                                    string minimumCharge,
                                                    string maximumCharge)
        {

            // Step one closes every open rate by setting its expiry 3 ms before the new effective
            // time. 3 ms is the smallest tick of SQL Server datetime, so the old and new periods
            // do not overlap. Example: effective 10:00:00.000 gives an expiry of 09:59:59.997.
            // Step two copies the charge type, unit and field of the latest rate; a link with no
            // rate yet gets its first one with those left null.
            string strSQL = @"
                            update rstSpecialServicesPubRates set ExpirationDate = DATEADD(ms, -3, @EffectiveDate)
                            from    rstSpecialServicesPubRates r
                                    inner join rstCarrierServicesSpecialServices on CarrierServiceSpecialService_ID = CarrierServiceSpecialServiceID
                                    inner join rstCarrierServices on CarrierService_ID = CarrierServiceID
                                    inner join rstCarriers on Carrier_ID = CarrierID
                                    inner join rstSpecialServices on SpecialService_ID = SpecialServiceID
                            where   CarrierAbbreviation = @CarrierAbbreviation
                            and     ServiceCode = @ServiceCode
                            and     SpecialServiceName = @SpecialServiceName
                            and     r.ExpirationDate is null

                            insert into rstSpecialServicesPubRates(CarrierServiceSpecialService_ID,MinimumAmount,MaximumAmount,ChargeType,ChargeFee,ChargeUnit,MinimumCharge,MaximumCharge,CalculationField,EffectiveDate)
                            select  
                                    CarrierServiceSpecialServiceID,
                                    -1,
                                    -1,
                                    ChargeType,
                                    @ChargeFee,
                                    ChargeUnit,
	                                case when ChargeType = 'F' then -1 else @MinimumCharge end,
	                                case when ChargeType = 'F' then -1 else @MaximumCharge end,
                                    CalculationField,
                                    @EffectiveDate
                            from 
                                    rstCarrierServicesSpecialServices
                                    inner join rstSpecialServices on SpecialServiceId = SpecialService_Id
                                    inner join rstCarriers on CarrierId = Carrier_Id
                                    inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_ID and CarrierServiceId = rstCarrierServicesSpecialServices.CarrierService_Id
                                    left join rstSpecialServicesPubRates r on CarrierServiceSpecialServiceID = CarrierServiceSpecialService_ID
                                    inner join (select	MAX(r.EffectiveDate) as PreviousEffectiveDate
                                                from	rstCarrierServicesSpecialServices
                                                        inner join rstSpecialServices on SpecialServiceId = SpecialService_Id
                                                        inner join rstCarriers on CarrierId = Carrier_Id
                                                        inner join rstCarrierServices on CarrierId = rstCarrierServices.Carrier_ID and CarrierServiceId = rstCarrierServicesSpecialServices.CarrierService_Id
                                                        inner join rstSpecialServicesPubRates r on CarrierServiceSpecialServiceID = CarrierServiceSpecialService_ID
                                                where   CarrierAbbreviation = @CarrierAbbreviation
                                                and     ServiceCode = @ServiceCode
                                                and     SpecialServiceName = @SpecialServiceName) e on r.EffectiveDate = PreviousEffectiveDate or PreviousEffectiveDate is null
                            where   CarrierAbbreviation = @CarrierAbbreviation
                            and     ServiceCode = @ServiceCode
                            and     SpecialServiceName = @SpecialServiceName
                            ";
            cmd.CommandText = strSQL;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@CarrierAbbreviation", carrierAbbreviation);
            cmd.Parameters.AddWithValue("@SpecialServiceName", specialServiceName);
            cmd.Parameters.AddWithValue("@ServiceCode", serviceCode);
            cmd.Parameters.AddWithValue("@ShipmentPackageFlag", shipmentPackageFlag);
            // The amounts were already checked by IsFee with the same style and culture, so these
            // parses accept the same text; the -1 set by ValidateRow parses as -1.
            cmd.Parameters.AddWithValue("@ChargeFee", decimal.Parse(chargeFee, NumberStyles.Currency, CultureInfo.InvariantCulture));
            cmd.Parameters.AddWithValue("@MinimumCharge", decimal.Parse(minimumCharge, NumberStyles.Currency, CultureInfo.InvariantCulture));
            cmd.Parameters.AddWithValue("@MaximumCharge", decimal.Parse(maximumCharge, NumberStyles.Currency, CultureInfo.InvariantCulture));
            // One DateTime.Now value feeds both statements, so the old expiry and the new
            // EffectiveDate come from the same instant. The value stored is local time, not UTC.
            cmd.Parameters.AddWithValue("@EffectiveDate", DateTime.Now);

            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Accepts text that decimal parses under the invariant culture with NumberStyles.Currency,
        /// which allows a leading or trailing sign, parentheses for negatives, thousands separators
        /// and a decimal point. For example, (12.50) parses as -12.50, while empty text fails.
        /// </summary>
        protected bool IsFee(object value)
        {
            decimal result;
            return decimal.TryParse(value.ToString(), NumberStyles.Currency, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Accepts S or P in either letter case; any other value, including empty text, returns
        /// false.
        /// </summary>
        protected bool IsShipmentPackageFlag(object value)
        {
            if (value.ToString().Equals("S", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else if (value.ToString().Equals("P", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
