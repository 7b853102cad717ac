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
GO
CREATE TABLE rstCarriers (
    CarrierID int NOT NULL PRIMARY KEY,
    CarrierAbbreviation varchar(3) NOT NULL,
    CarrierName varchar(50) NULL,
    ServiceIndicator char(1) NULL
)
GO
INSERT INTO rstCarriers (CarrierID, CarrierAbbreviation, CarrierName) VALUES (10, 'EAC', 'EAC')
GO
CREATE TABLE rstCarrierServices (
    CarrierServiceID int IDENTITY(1,1) NOT NULL,
    Carrier_ID int NOT NULL,
    ServiceCode varchar(24) NOT NULL,
    ServiceName varchar(50) NOT NULL,
    ExpirationDate datetime NULL
)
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
