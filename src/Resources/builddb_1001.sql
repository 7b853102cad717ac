-- WeltaZo base schema: the tables, keys and procedures that the setup tool's jobs read and write,
-- and the reference rows that its code names by a fixed id or code.
CREATE TABLE rstSystem (
    DBVersion int NULL
)
GO
INSERT INTO rstSystem (DBVersion) VALUES (0)
GO
CREATE TABLE rstAdminHistoryObjectTypes (
    HistoryObjectType varchar(50) NOT NULL PRIMARY KEY
)
GO
CREATE TABLE rstAdminHistory (
    AdminHistoryID int IDENTITY(1,1) NOT NULL,
    [DateTime] datetime NOT NULL,
    ObjectType varchar(50) NOT NULL,
    ObjectName varchar(255) NOT NULL,
    EventType varchar(50) NOT NULL,
    ObjectID int NULL,
    UserName varchar(50) NULL,
    SiteName varchar(50) NULL
)
GO
CREATE TABLE rstUsers (
    UserID int IDENTITY(1,1) NOT NULL,
    UserName varchar(50) NOT NULL,
    [Password] varchar(128) NOT NULL,
    Active bit NOT NULL DEFAULT ((1))
)
GO
CREATE TABLE ApplicationObject (
    [Type] nvarchar(128) NOT NULL DEFAULT (''),
    [Key] nvarchar(128) NOT NULL DEFAULT (''),
    [Json] nvarchar(max) NULL,
    [Deprecated] nvarchar(max) NULL
)
GO
CREATE TABLE rstCountries (
    CountryID int NOT NULL PRIMARY KEY,
    CountryName varchar(50) NOT NULL,
    IsoAlpha2 char(2) NULL,
    IsoAlpha3 char(3) NULL,
    IsoNumeric3 char(3) NULL
)
GO
INSERT INTO rstCountries (CountryID, CountryName, IsoAlpha2, IsoAlpha3, IsoNumeric3) VALUES (223, 'UNITED STATES', 'US', 'USA', '840')
INSERT INTO rstCountries (CountryID, CountryName, IsoAlpha2, IsoAlpha3, IsoNumeric3) VALUES (172, 'PUERTO RICO', 'PR', 'PRI', '630')
INSERT INTO rstCountries (CountryID, CountryName, IsoAlpha2, IsoAlpha3, IsoNumeric3) VALUES (38, 'CANADA', 'CA', 'CAN', '124')
GO
CREATE TABLE rstCarriers (
    CarrierID int NOT NULL PRIMARY KEY,
    CarrierAbbreviation varchar(3) NOT NULL,
    CarrierName varchar(50) NULL,
    ServiceIndicator char(1) NULL
)
GO
INSERT INTO rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) VALUES (10, 'EAC', 'EAC')
INSERT INTO rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) VALUES (1, 'UPS', 'UPS')
INSERT INTO rstCarriers (CarrierID, CarrierAbbreviation, CarrierName, ServiceIndicator) VALUES (2, 'FDX', 'FedEx', 'I')
INSERT INTO rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) VALUES (11, 'PIT', 'PIT')
INSERT INTO rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) VALUES (12, 'CAL', 'OnTrac')
GO
CREATE TABLE rstCarrierServices (
    CarrierServiceID int IDENTITY(1,1) NOT NULL,
    Carrier_ID int NOT NULL,
    ServiceCode varchar(24) NOT NULL,
    ServiceName varchar(50) NOT NULL,
    ExpirationDate datetime NULL
)
GO
INSERT INTO rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) VALUES (1, 'UPSG', 'UPS Ground')
INSERT INTO rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) VALUES (12, 'CAL1', 'CAL1')
INSERT INTO rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) VALUES (12, 'CAL1L', 'CAL1L')
INSERT INTO rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) VALUES (12, 'CAL1A', 'CAL1A')
INSERT INTO rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) VALUES (12, 'CAL1AL', 'CAL1AL')
INSERT INTO rstCarrierServices (Carrier_ID, ServiceCode, ServiceName) VALUES (12, 'CALG', 'CALG')
GO
CREATE TABLE rstSpecialServices (
    SpecialServiceID int IDENTITY(1,1) NOT NULL,
    SpecialServiceName varchar(50) NOT NULL,
    Carrier_ID int NOT NULL,
    ShipmentPackageFlag char(1) NULL
)
GO
CREATE TABLE rstCarrierServicesSpecialServices (
    CarrierServiceSpecialServiceID int IDENTITY(1,1) NOT NULL,
    CarrierService_ID int NOT NULL,
    SpecialService_ID int NOT NULL
)
GO
CREATE TABLE rstSites (
    SiteID int IDENTITY(1,1) NOT NULL,
    SiteName varchar(80) NOT NULL,
    SiteZip varchar(10) NULL,
    RatingOriginZip varchar(10) NULL
)
GO
CREATE TABLE rstSiteCarriers (
    SiteCarrierID int IDENTITY(1,1) NOT NULL,
    Site_ID int NOT NULL,
    Carrier_ID int NOT NULL
)
GO
CREATE TABLE rstSiteAccounts (
    SiteAccountID int IDENTITY(1,1) NOT NULL,
    Site_ID int NOT NULL,
    SiteCarrier_ID int NOT NULL,
    AccountNumber varchar(50) NOT NULL,
    AccountName varchar(50) NULL
)
GO
CREATE TABLE rstRateGroups (
    RateGroupID int NOT NULL,
    Carrier_ID int NOT NULL,
    OriginCountry_ID int NOT NULL,
    ShipToCountry_ID int NOT NULL,
    RatingType char(1) NULL
)
GO
CREATE TABLE rstNegRates (
    SiteAccount_ID int NOT NULL,
    CarrierService_ID int NOT NULL,
    RateGroup_ID int NOT NULL,
    Zone_ID int NOT NULL,
    ShipWeight real NOT NULL,
    NegRate money NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstNegResRates (
    SiteAccount_ID int NOT NULL,
    CarrierService_ID int NOT NULL,
    RateGroup_ID int NOT NULL,
    Zone_ID int NOT NULL,
    ShipWeight real NOT NULL,
    NegRate money NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstCwtNegRates (
    SiteAccount_ID int NOT NULL,
    CarrierService_ID int NOT NULL,
    RateGroup_ID int NOT NULL,
    Tier int NULL,
    Zone_ID int NOT NULL,
    ShipWeightFrom real NULL,
    ShipWeightTo real NULL,
    CWTNegRate money NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL,
    MinimumCharge money NULL
)
GO
CREATE TABLE rstPubRates (
    CarrierService_ID int NOT NULL,
    RateGroup_ID int NOT NULL,
    Zone_ID int NOT NULL,
    ShipWeight real NOT NULL,
    PubRate money NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstCorpRates (
    CarrierService_ID int NOT NULL,
    RateGroup_ID int NOT NULL,
    Zone_ID int NOT NULL,
    ShipWeight real NOT NULL,
    CorpRate money NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstCorpResRates (
    CarrierService_ID int NOT NULL,
    RateGroup_ID int NOT NULL,
    Zone_ID int NOT NULL,
    ShipWeight real NOT NULL,
    CorpRate money NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstSpecialServicesPubRates (
    CarrierServiceSpecialService_ID int NOT NULL,
    MinimumAmount money NULL,
    MaximumAmount money NULL,
    ChargeType char(1) NULL,
    ChargeFee money NULL,
    ChargeUnit money NULL,
    MinimumCharge money NULL,
    MaximumCharge money NULL,
    CalculationField varchar(50) NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstSpecialServicesNegRates (
    SiteAccount_ID int NOT NULL,
    CarrierServiceSpecialService_ID int NOT NULL,
    MinimumAmount money NULL,
    MaximumAmount money NULL,
    ChargeType char(1) NULL,
    ChargeFee money NULL,
    ChargeUnit money NULL,
    MinimumCharge money NULL,
    MaximumCharge money NULL,
    CalculationField varchar(50) NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstSpecialServicesCorpRates (
    CarrierServiceSpecialService_ID int NOT NULL,
    MinimumAmount money NULL,
    MaximumAmount money NULL,
    ChargeType char(1) NULL,
    ChargeFee money NULL,
    ChargeUnit money NULL,
    MinimumCharge money NULL,
    MaximumCharge money NULL,
    CalculationField varchar(50) NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstFreightPubRates (
    FreightCompany varchar(50) NOT NULL,
    OriginCountry_ID int NOT NULL,
    OriginZipStart varchar(10) NOT NULL,
    OriginZipEnd varchar(10) NOT NULL,
    ShipToCountry_ID int NOT NULL,
    ShipToZipStart varchar(10) NOT NULL,
    ShipToZipEnd varchar(10) NOT NULL,
    FreightClass varchar(5) NOT NULL,
    ShipWeightFrom int NOT NULL,
    ShipWeightTo int NOT NULL,
    FreightPubRate money NULL,
    MinimumCharge money NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL,
    CONSTRAINT PK_rstFreightPubRates PRIMARY KEY CLUSTERED (OriginCountry_ID, OriginZipStart, ShipToCountry_ID, ShipToZipStart, FreightClass, ShipWeightFrom, EffectiveDate, FreightCompany)
)
GO
CREATE INDEX IX_rstFreightPubRates ON rstFreightPubRates (FreightCompany, OriginZipStart, ShipToZipStart)
GO
CREATE TABLE rstZones (
    ZoneID int NOT NULL,
    CarrierService_ID int NOT NULL,
    OriginCountry_ID int NOT NULL,
    OriginZipStart varchar(10) NULL,
    OriginZipEnd varchar(10) NULL,
    ShipToCountry_ID int NOT NULL,
    ShipToZipStart varchar(10) NULL,
    ShipToZipEnd varchar(10) NULL
)
GO
CREATE TABLE rstZonesRegion (
    ZoneRegionID int NOT NULL,
    CarrierService_ID int NOT NULL,
    OriginCountry_ID int NOT NULL,
    ShipToCountry_ID int NOT NULL
)
GO
CREATE TABLE rstRoutes (
    CarrierService_ID int NOT NULL,
    BeginZip varchar(10) NOT NULL,
    EndZip varchar(10) NOT NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL,
    RouteCode varchar(24) NULL,
    SaturdayDelivery bit NULL
)
GO
CREATE TABLE rstRouteEAC (
    BeginZip varchar(10) NOT NULL,
    EndZip varchar(10) NOT NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL,
    SaturdayDelivery bit NULL,
    City varchar(50) NULL,
    [State] varchar(2) NULL,
    SortCode varchar(24) NULL,
    SiteAccount_ID int NULL
)
GO
CREATE TABLE rstRoutePIT (
    BeginZip varchar(10) NOT NULL,
    EndZip varchar(10) NOT NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL,
    RouteCode varchar(24) NULL,
    Days int NULL
)
GO
CREATE TABLE rstRouteDHLeC (
    Location varchar(50) NULL,
    Product varchar(50) NULL,
    MailType varchar(50) NULL,
    ZipCode varchar(10) NULL,
    E1 varchar(50) NULL,
    E2 varchar(50) NULL,
    E3 varchar(50) NULL,
    E4 varchar(50) NULL,
    E5 varchar(50) NULL,
    E6 varchar(50) NULL,
    E7 varchar(50) NULL
)
GO
CREATE TABLE rstTransitDays (
    CarrierService_ID int NOT NULL,
    OriginCountry_ID int NOT NULL,
    OriginZipStart varchar(10) NULL,
    OriginZipEnd varchar(10) NULL,
    ShipToCountry_ID int NOT NULL,
    ShipToZipStart varchar(10) NULL,
    ShipToZipEnd varchar(10) NULL,
    TransitDays int NULL
)
GO
CREATE TABLE rstAreaSurcharge (
    AreaSurchargeID int IDENTITY(1,1) NOT NULL,
    CarrierService_ID int NOT NULL,
    ShipToZip varchar(10) NOT NULL,
    SpecialService_ID int NOT NULL,
    EffectiveDateBegin datetime NOT NULL,
    EffectiveDateEnd datetime NULL,
    SurchargeDescription varchar(50) NULL
)
GO
CREATE TABLE rstUpsBasicDDU (
    ShipToZIP varchar(5) NOT NULL,
    Address varchar(60) NULL,
    City varchar(30) NULL,
    [State] varchar(2) NULL,
    DDUZIP varchar(5) NULL,
    DDUZIP4 varchar(4) NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstUpsBasicPoBoxDDU (
    ShipToZIP varchar(5) NOT NULL,
    Address varchar(60) NULL,
    City varchar(30) NULL,
    [State] varchar(2) NULL,
    DDUZIP varchar(5) NULL,
    DDUZIP4 varchar(4) NULL,
    EffectiveDate datetime NOT NULL,
    ExpirationDate datetime NULL
)
GO
CREATE TABLE rstFimsAirwayBill (
    AirwayBillNumber varchar(50) NOT NULL
)
GO
CREATE TABLE tmp_UpsNegRates (
    Service varchar(80) NULL,
    Zone varchar(10) NULL,
    Weight varchar(10) NULL,
    Rate money NULL
)
GO
CREATE TABLE rstGlobalBOL (
    GBOLID int IDENTITY(1,1) NOT NULL,
    SiteName varchar(50) NOT NULL,
    GBOLItemLookupID varchar(50) NOT NULL,
    GBOLShippingUnits int NULL,
    GBOLDescriptionOfGoods varchar(100) NULL,
    GBOLNmfcItem varchar(20) NULL,
    GBOLWeight decimal(9,2) NULL,
    GBOLFreightClass varchar(10) NULL,
    GBOLHazmatContact varchar(50) NULL,
    GBOLHazmatPhone varchar(20) NULL,
    GBOLShippingUnitsUOM varchar(10) NULL,
    GBOLSubUnits int NULL,
    GBOLSubUnitsUOM varchar(10) NULL,
    GBOLItemReference varchar(50) NULL,
    GBOLHazmatFlag bit NULL
)
GO
CREATE TABLE rstGlobalHazmat (
    GHID int IDENTITY(1,1) NOT NULL,
    SiteName varchar(50) NOT NULL,
    GHItemLookupID varchar(50) NOT NULL,
    GHRegulationIndicator varchar(50) NULL,
    GHProperShippingName varchar(100) NULL,
    GHTechnicalName varchar(100) NULL,
    GHClassDivisionNumber varchar(50) NULL,
    GHSubriskClass varchar(50) NULL,
    GHUNIDNumber varchar(50) NULL,
    GHADRItemNumber varchar(50) NULL,
    GHQuantity decimal(9,2) NULL,
    GHUnitOfMeasure varchar(50) NULL,
    GHReportableQuantity varchar(50) NULL,
    GHPackingType varchar(50) NULL,
    GHPackingGroup varchar(50) NULL,
    GHPackingInstructions varchar(50) NULL,
    GHPackagingType varchar(50) NULL,
    GHLabelsRequired varchar(50) NULL,
    GHTransportationMode varchar(50) NULL,
    GHHandlingInformation varchar(100) NULL,
    GHAuthorizedContactName varchar(50) NULL,
    GHAuthorizedContactTitle varchar(50) NULL,
    GHEmergencyPhone varchar(50) NULL,
    GHPlaceOfSignature varchar(50) NULL,
    GHDGPackagesInShipment int NULL,
    GHCargoAircraftOnlyFlag bit NULL,
    GHConcentrationPercent decimal(9,2) NULL,
    GHAllPackedInOneFlag bit NULL,
    GHOverpackFlag bit NULL,
    GHNumberOfOverpacks int NULL,
    GHConsignOfOverpacks varchar(50) NULL,
    GHOuterContPackingType varchar(50) NULL,
    GHDGAuthorization varchar(50) NULL,
    GHRARadionuclideName varchar(50) NULL,
    GHRAActivity decimal(9,2) NULL,
    GHRAActivityMeasurement varchar(50) NULL,
    GHTransportIndex decimal(9,2) NULL,
    GHSurfaceReading varchar(50) NULL,
    GHDimUnits varchar(50) NULL,
    GHPhysicalForm varchar(50) NULL,
    GHChemicalFormFormula varchar(50) NULL,
    GHRAMaterialsIndicator varchar(50) NULL,
    GHResponsibleParty varchar(50) NULL,
    GHInfectiousPhone varchar(50) NULL,
    GHA81Flag bit NULL,
    GHDGPackageLength decimal(9,2) NULL,
    GHDGPackageWidth decimal(9,2) NULL,
    GHDGPackageHeight decimal(9,2) NULL,
    GHEmergencyPhoneContact varchar(50) NULL,
    GHQValue decimal(9,2) NULL
)
GO
CREATE TABLE rstGlobalAddressBook (
    GABID int IDENTITY(1,1) NOT NULL,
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
    [GABShipToIsResidential] [varchar](1) NULL,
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
GO
CREATE TABLE rstGlobalCommodities (
    GCID int IDENTITY(1,1) NOT NULL,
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
    [GCMfrCountry_ID] [int] NULL,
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
    [GCNAFTANetCost] [varchar](10) NULL
)
GO
