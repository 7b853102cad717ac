/*
 * Immutable string records for the special-service fee editor: carrier, carrier service and
 * special-service selections, each with a display string, plus the fee values of one special
 * service. SpecialServiceFeeEditData merges a special-service selection and its fee into one flat
 * record. GenericSpecialServiceFeeEditorChild's constructor reads that record. It puts the fields
 * into its labels and text boxes and turns ChargeType into a one-letter code. No value is parsed
 * or checked here.
 */
namespace WeltaZo.Setup.Database.Import
{
    public class CarrierCode
    {
        public readonly string CarrierAbbreviation;
        public readonly string CarrierName;

        public CarrierCode(string carrierAbbreviation, string carrierName)
        {
            CarrierAbbreviation = carrierAbbreviation;
            CarrierName = carrierName;
        }

        /// <summary>
        /// Abbreviation, a spaced double dash, then the name: ("AB", "Alpha Freight") gives "AB --
        /// Alpha Freight".
        /// </summary>
        public string CarriersDisplay => $"{CarrierAbbreviation} -- {CarrierName}";
	}

    public class CarrierServiceCode
    {
        public readonly string CarrierAbbreviation;
        public readonly string ServiceCode;
        public readonly string ServiceName;

        public CarrierServiceCode(string carrierAbbreviation, string serviceCode, string serviceName)
        {
            CarrierAbbreviation = carrierAbbreviation;
            ServiceCode = serviceCode;
            ServiceName = serviceName;
        }

        /// <summary>
        /// CarrierAbbreviation is left out, so equal service codes and names under two carriers
        /// show the same text.
        /// </summary>
        public string ServicesDisplay => $"{ServiceCode} -- {ServiceName}";
	}

	public class CarrierServiceCodeSpecialService
	{
        public readonly string CarrierAbbreviation;
        public readonly string ServiceCode;
        public readonly string SpecialServiceName;

        public CarrierServiceCodeSpecialService(string carrierAbbreviation, string serviceCode, string specialServiceName)
        {
            CarrierAbbreviation = carrierAbbreviation;
            ServiceCode = serviceCode;
            SpecialServiceName = specialServiceName;
        }

        public string SpecialServicesDisplay => SpecialServiceName;
    }

    public class SpecialServiceFeeData
    {
        public readonly string ShipmentPackageFlag;
        public readonly string ChargeFee;
        public readonly string ChargeType;
        public readonly string MinimumCharge;
        public readonly string MaximumCharge;
        /// <summary>
        /// Dates stay text; the editor's Save parses EffectiveDate with Convert.ToDateTime, so a
        /// date that won't parse fails there, not here.
        /// </summary>
        public readonly string EffectiveDate;
        public readonly string ExpirationDate;

        /// <summary>
        /// chargeType comes before chargeFee here, unlike the field order, so positional callers
        /// must follow this parameter order.
        /// </summary>
        public SpecialServiceFeeData(string shipmentPackageFlag, string chargeType, string chargeFee, string minimumCharge, string maximumCharge, string effectiveDate, string expirationDate)
        {
            ShipmentPackageFlag = shipmentPackageFlag;
            ChargeFee = chargeFee;
            ChargeType = chargeType;
            MinimumCharge = minimumCharge;
            MaximumCharge = maximumCharge;
            EffectiveDate = effectiveDate;
            ExpirationDate = expirationDate;
        }
    }

    public class SpecialServiceFeeEditData
    {
        public readonly string CarrierAbbreviation;
        public readonly string ServiceCode;
        public readonly string SpecialServiceName;
        public readonly string ShipmentPackageFlag;
        public readonly string ChargeFee;
        public readonly string ChargeType;
        public readonly string MinimumCharge;
        public readonly string MaximumCharge;
        public readonly string EffectiveDate;
        public readonly string ExpirationDate;

        /// <summary>
        /// Both arguments are dereferenced, so a null for either throws NullReferenceException
        /// before any field is set.
        /// </summary>
        public SpecialServiceFeeEditData(CarrierServiceCodeSpecialService specialServiceSelection, SpecialServiceFeeData selectedFee)
        {
            CarrierAbbreviation = specialServiceSelection.CarrierAbbreviation;
            ServiceCode = specialServiceSelection.ServiceCode;
            SpecialServiceName = specialServiceSelection.SpecialServiceName;
            ShipmentPackageFlag = selectedFee.ShipmentPackageFlag;
            ChargeFee = selectedFee.ChargeFee;
            ChargeType = selectedFee.ChargeType;
            MinimumCharge = selectedFee.MinimumCharge;
            MaximumCharge = selectedFee.MaximumCharge;
            EffectiveDate = selectedFee.EffectiveDate;
            ExpirationDate = selectedFee.ExpirationDate;
        }
    }
}
