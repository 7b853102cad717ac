/*
 * Imports negotiated rate, route, zone and surcharge files for one EAC account from a chosen
 * folder into the rating database. The form collects an account, a folder and an effective date,
 * and LoadRates runs Run when clicked. Run rebuilds the known-prefix lists and the carrier service
 * map, then sorts the folder's .csv files into the Zones, Routes and Rates dictionaries by the
 * parts of their names. It then stages and merges each file inside one DataLoader transaction. An
 * exception inside that transaction rolls back what the loader has written and shows the message.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace WeltaZo.Setup.Database.Import
{
    /// <summary>
    /// Keeps per-run state in instance fields. The dictionaries and lists are rebuilt at the start
    /// of each Run, while AccountNumber and Path carry the user's choices into it.
    /// </summary>
    public class EacDataLoader : ImportForm
    {
        #region Variables

        #region Dictionary of Zone, Route and Rate Files


        /// <summary>
        /// Maps a file's name without its extension to its leading type part. For
        /// ServGuide_12345_ABC.csv the entry is ServGuide_12345_ABC → ServGuide. Run turns the key
        /// back into a file name with MakeFileName and reads the service from its third part.
        /// </summary>
        private Dictionary<string, string> zonesField = new Dictionary<string, string>();

        public Dictionary<string, string> Zones
        {
            get { return zonesField; }
            set { zonesField = value; }
        }

        /// <summary>
        /// Same shape as Zones. ServGuide is both a known zone prefix and a known route prefix, so
        /// one ServGuide file goes into both dictionaries and is read twice, once as routes and
        /// once as zones.
        /// </summary>
        private Dictionary<string, string> routesField = new Dictionary<string, string>();

        public Dictionary<string, string> Routes
        {
            get { return routesField; }
            set { routesField = value; }
        }

        /// <summary>
        /// Same key shape as Zones. The value, such as WgtRate, CWTRate or Das, picks the target
        /// table and the DBHelper reader in Run.
        /// </summary>
        private Dictionary<string, string> ratesField = new Dictionary<string, string>();

        public Dictionary<string, string> Rates
        {
            get { return ratesField; }
            set { ratesField = value; }
        }

        /// <summary>
        /// Static, so every instance of the form shares it. LoadLists assigns a new dictionary
        /// before LoadSpecialServices adds its fixed codes, which keeps a second Run from throwing
        /// on duplicate keys.
        /// </summary>
        private static Dictionary<string, string> specialServicesField = new Dictionary<string, string>();

        public static Dictionary<string, string> SpecialServices
        {
            get { return specialServicesField; }
            set { specialServicesField = value; }
        }

        #endregion


        /// <summary>
        /// Prefixes accepted as zone files; the route and rate lists below follow the same rule.
        /// GetFiles tests them with List.Contains, an exact, case-sensitive match against the text
        /// before the first underscore.
        /// </summary>
        private List<string> knownZonesFileNameField = new List<string>();

        public List<string> KnownZonesFileName
        {
            get { return knownZonesFileNameField; }
            set { knownZonesFileNameField = value; }
        }

        private List<string> knownRoutesFileNameField = new List<string>();

        public List<string> KnownRoutesFileName
        {
            get { return knownRoutesFileNameField; }
            set { knownRoutesFileNameField = value; }
        }

        private List<string> knownRatesFileNameField = new List<string>();

        public List<string> KnownRatesFileName
        {
            get { return knownRatesFileNameField; }
            set { knownRatesFileNameField = value; }
        }

        /// <summary>
        /// Carrier service names mapped to IDs, filled from the database by
        /// Helper.FillCarrierServiceMap during LoadLists. GetServiceID searches its keys, so the
        /// map must be filled before any file is loaded.
        /// </summary>
        private Dictionary<string, int> carrierIDField = new Dictionary<string, int>();

        public Dictionary<string, int> CarrierID
        {
            get { return carrierIDField; }
            set { carrierIDField = value; }
        }

        /// <summary>
        /// Set from the trimmed AccountList text at the start of Run. GetFiles keeps only files
        /// whose second name part equals it, and the site account and origin zip lookups use it.
        /// </summary>
        private string accountNumberField;

        public string AccountNumber
        {
            get { return accountNumberField; }
            set { accountNumberField = value; }
        }

        /// <summary>
        /// Folder chosen in the browse dialog. Run rejects a null or empty value and builds each
        /// file path as Path, a backslash and the file name.
        /// </summary>
        private string pathField;

        public string Path
        {
            get { return pathField; }
            set { pathField = value; }
        }




        #endregion

        List<Button> toggleItems;
        protected Button b;
        #region Constructor

        public EacDataLoader()
        {
        }

        /// <summary>
        /// The base constructor receives the connection string first. Then the controls are built,
        /// which must exist before toggleItems takes CloseForm.
        /// </summary>
        public EacDataLoader(string connectionString)
            : base(connectionString)
        {
            InitializeComponent();

            toggleItems = new List<Button>(new Button[] { this.CloseForm, b });
        }
        #endregion

        #region Methods

        /// <summary>
        /// Validates the form, gathers the files, then writes inside one loader transaction in a
        /// fixed order. Routes are staged and merged, rate files are loaded by type, zone files are
        /// merged per service, and older open rates are expired last. The expiry pass takes its
        /// cut-off from the rate rows loaded before it, so it has to stay at the end.
        /// </summary>
        private void Run()
        {
            // Both checks show a message and return before any lookup, file access or transaction.
            if (!IsDate(this.EffectiveDate.Text))
            {
                MessageBoxLauncher.Show(this, "Effective date is required", "Negotiated rates import");
                return;
            }

            if (string.IsNullOrEmpty(Path))
            {
                MessageBoxLauncher.Show(this, "Import path is required", "Negotiated rates import");
                return;
            }

            // Parse runs only after IsDate has accepted the text. The same date becomes the
            // effective date of each route, rate, special service and surcharge file; zone files
            // do not receive it.
            DateTime date = DateTime.Parse(this.EffectiveDate.Text);
            AccountNumber = this.AccountList.Text.Trim();

            //initialization
            LoadLists();

            // LoadLists has to come first, because GetFiles filters on the known-prefix lists it
            // fills and the file loops need the CarrierID map it loads. These calls run before the
            // transaction opens, outside its try block.
            GetFiles(Path);

            Helper.SSList(ConnectionString);

            //build the file paths
            var pathToList = Path + "\\";
            // Reused by all three file loops for the service part of the current file name.
            var service = String.Empty;

            // Both values are looked up for the selected account before the transaction opens. The
            // site account ID is written into route, rate and special service rows, and the origin
            // zip goes to zone loading and to the zone delete filter.
            int siteAccountID = Helper.GetSiteAccountIdEAC(AccountNumber, ConnectionString);
            string originZip = Helper.GetOriginZip(AccountNumber, ConnectionString);


            // The using block disposes the loader after either the commit or the rollback.
            using (DataLoader loader = new DataLoader(ConnectionString))
            {
                // Each Execute and Load below runs in this transaction, so nothing is committed
                // until CommitTransaction near the end.
                loader.BeginTransaction();

                try
                {

                    // The staging table is created once, empty, so it holds the rows of every
                    // route file of this load.
                    const string routeTempTable = @"
                                if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_RouteEAC') begin
	                                drop table [tmp_RouteEAC]
                                end; 
                                CREATE TABLE [tmp_RouteEAC](
	                                [BeginZip] [varchar](5)  NOT NULL,
	                                [EndZip] [varchar](5)  NOT NULL,
	                                [EffectiveDate] [datetime] NOT NULL,
	                                [ExpirationDate] [datetime] NULL,
	                                [SaturdayDelivery] [bit] NOT NULL  DEFAULT ((0)),
	                                [City] [varchar](35)  NOT NULL,
	                                [State] [varchar](50) NOT NULL,
	                                [SortCode] [varchar](3)  NOT NULL,
	                                [SiteAccountID] int  NOT NULL
                                )
                            ";
                    loader.Execute(routeTempTable);

                    // A route file is loaded only if its name has a third, service part. Otherwise
                    // GetKnownServiceName returns "" and the file is skipped.
                    foreach (string s in Routes.Keys)
                    {
                        // For ServGuide_12345_ABC the key splits into three underscore parts and
                        // the service is ABC. A key with only two parts gives an empty service.
                        service = GetKnownServiceName(s);

                        if (service != "")
                        {
                            // Rows from each route file go into the same staging table, tagged
                            // with the run's effective date and site account. They are merged
                            // later in a single pass by routeFinalTable.
                            loader.Load("tmp_RouteEAC", DBHelper.RouteTable(GetServiceID(service), pathToList + MakeFileName(s), date, siteAccountID));
                        }
                    }

                    // Merges staged routes into rstRouteEAC in four steps. It drops rows whose
                    // expiration day is before today, drops rows of the same site account that
                    // start on the same day as staged rows, closes older open rows one second
                    // before the latest staged date, then inserts. Example: an open row from day
                    // D-30 with a staged date of midnight on day D ends at 23:59:59 on D-1. The
                    // insert groups identical rows and keeps the max Saturday flag, so two rows
                    // differing only in that flag become one row with flag 1.
                    const string routeFinalTable = @"
                                        delete rstRouteEAC 
                                        where 
	                                        ExpirationDate is not null and 
	                                        datediff(d,getdate(),ExpirationDate) < 0
                                        ;
                                        delete rstRouteEAC 
                                        from 
	                                        rstRouteEAC t1 
	                                        inner join tmp_RouteEAC t2 on datediff(d,t1.EffectiveDate,t2.EffectiveDate) = 0 and t1.SiteAccount_id = t2.SiteAccountID
                                        ;
                                        update rstRouteEAC set 
	                                        ExpirationDate = DateAdd(s,-1,v.ex)
                                        from 
	                                        (
		                                        select 
			                                        SiteAccountID,
			                                        Max(EffectiveDate) ex 
		                                        from 
			                                        tmp_RouteEAC
		                                        group by 
			                                        SiteAccountID
	                                        ) v 
	                                        inner join rstRouteEAC t1 on t1.SiteAccount_id =  v.SiteAccountID and  t1.EffectiveDate < v.ex and ExpirationDate is null 
                                        ;
                                        insert into rstRouteEAC 
                                        (    
                                            BeginZip, 
                                            EndZip, 
                                            EffectiveDate,
                                            ExpirationDate, 
                                            SaturdayDelivery,
                                            City,
                                            [State],
                                            SortCode,
                                            SiteAccount_ID
                                        )
                                        select
                                            BeginZip, 
                                            EndZip, 
                                            EffectiveDate,
                                            ExpirationDate, 
                                            Max(cast(SaturdayDelivery as int)) as SaturdayDelivery,
                                            City,
                                            [State],
                                            SortCode,
                                            SiteAccountID 
                                        from 
                                            tmp_RouteEAC
                                        group by 
                                            BeginZip, 
                                            EndZip, 
                                            EffectiveDate,
                                            ExpirationDate,
                                            City,
                                            [State],
                                            SortCode,
                                            SiteAccountID
                                        ";
                    // Dropped and recreated before each Das file, so it holds only that file's
                    // rows. The Eas script creates the same table under the same name.
                    const string dasTempTable = @"
                                     if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_AreaSurcharge') begin
	                                   drop table [tmp_AreaSurcharge]
                                     end; 
                                    CREATE TABLE [tmp_AreaSurcharge](
	                                [AreaSurchargeId] [int] IDENTITY(1,1) NOT NULL,
	                                [CarrierService_Id] [int] NOT NULL,
	                                [ShipToZip] [varchar](15) NOT NULL,
	                                [SpecialService_Id] [int] NOT NULL,
	                                [EffectiveDateBegin] [datetime] NOT NULL,
	                                [EffectiveDateEnd] [datetime] NULL,
	                                [SurchargeDescription] [varchar](50) NULL
                                    )
                                    ";
                    // Deletes each EAC row described as Delivery Area Surcharge, whatever its
                    // service. It then inserts each staged zip once per open EAC carrier service
                    // through the cross join. Example: 3 open EAC services and 100 staged zips
                    // give 300 rows. The delete is not limited to one file, so each Das file
                    // replaces the rows left by an earlier Das file in the same run.
                    const string dasFinalTable = @"
                                    delete rstAreaSurcharge
                                    from 
                                        rstAreaSurcharge a 
                                        inner join rstCarrierServices t on t.CarrierServiceId = a.CarrierService_Id and a.SurchargeDescription = 'Delivery Area Surcharge'
                                        inner join rstCarriers c on c.CarrierID = t.Carrier_ID and c.CarrierAbbreviation = 'EAC'
                                    ;
                                    insert into rstAreaSurcharge 
                                    (                                                
                                        CarrierService_Id, 
                                        ShipToZip,
                                        SpecialService_Id, 
                                        EffectiveDateBegin,
                                        EffectiveDateEnd,
                                        SurchargeDescription
                                    )
                                    select
                                        v.CarrierServiceId, 
                                        t.ShipToZip,
                                        t.SpecialService_Id, 
                                        t.EffectiveDateBegin,
                                        t.EffectiveDateEnd,
                                        t.SurchargeDescription
                                    from 
                                        tmp_AreaSurcharge t 
                                        cross join 
	                                    (
		                                    select 
			                                    CarrierServiceId
		                                    from 
			                                    rstCarriers 
			                                    inner join rstCarrierServices on CarrierID = Carrier_ID and CarrierAbbreviation = 'EAC' and rstCarrierServices.ExpirationDate is null 
	                                    ) v
                                    where 
                                        t.SurchargeDescription = 'Delivery Area Surcharge'
                                    group by 
	                                    v.CarrierServiceId,
	                                    t.ShipToZip,
                                        t.CarrierService_Id,                                            
                                        t.SpecialService_Id, 
                                        t.EffectiveDateBegin,
                                        t.EffectiveDateEnd,
                                        t.SurchargeDescription
                                    ;
                                    ";
                    // Same definition as dasTempTable. Because it is dropped and recreated, rows
                    // from a Das file processed earlier are gone before Eas rows are staged.
                    const string easTempTable = @"
                                     if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_AreaSurcharge') begin
	                                   drop table [tmp_AreaSurcharge]
                                     end; 
                                    CREATE TABLE [tmp_AreaSurcharge](
	                                [AreaSurchargeId] [int] IDENTITY(1,1) NOT NULL,
	                                [CarrierService_Id] [int] NOT NULL,
	                                [ShipToZip] [varchar](15) NOT NULL,
	                                [SpecialService_Id] [int] NOT NULL,
	                                [EffectiveDateBegin] [datetime] NOT NULL,
	                                [EffectiveDateEnd] [datetime] NULL,
	                                [SurchargeDescription] [varchar](50) NULL
                                    )
                                    ";
                    // Mirrors dasFinalTable for rows described as Extended Area Surcharge. The
                    // description filters in the delete and the insert keep the two surcharge
                    // kinds from removing or copying each other's rows.
                    const string easFinalTable = @"
                                    delete rstAreaSurcharge
                                    from 
                                        rstAreaSurcharge a 
                                        inner join rstCarrierServices t on t.CarrierServiceId = a.CarrierService_Id and a.SurchargeDescription = 'Extended Area Surcharge'
                                        inner join rstCarriers c on c.CarrierID = t.Carrier_ID and c.CarrierAbbreviation = 'EAC'
                                    ;
                                    insert into rstAreaSurcharge 
                                    (                                                
                                        CarrierService_Id, 
                                        ShipToZip,
                                        SpecialService_Id, 
                                        EffectiveDateBegin,
                                        EffectiveDateEnd,
                                        SurchargeDescription
                                    )
                                    select
                                        v.CarrierServiceId, 
                                        t.ShipToZip,
                                        t.SpecialService_Id, 
                                        t.EffectiveDateBegin,
                                        t.EffectiveDateEnd,
                                        t.SurchargeDescription
                                    from 
                                        tmp_AreaSurcharge t 
                                        cross join 
	                                    (
		                                    select 
			                                    CarrierServiceId
		                                    from 
			                                    rstCarriers 
			                                    inner join rstCarrierServices on CarrierID = Carrier_ID and CarrierAbbreviation = 'EAC' and rstCarrierServices.ExpirationDate is null 
	                                    ) v
                                    where 
                                        t.SurchargeDescription = 'Extended Area Surcharge'
                                    group by 
	                                    v.CarrierServiceId,
	                                    t.ShipToZip,
                                        t.CarrierService_Id,                                            
                                        t.SpecialService_Id, 
                                        t.EffectiveDateBegin,
                                        t.EffectiveDateEnd,
                                        t.SurchargeDescription
                                    ;
                                    ";

                    // The route merge runs once, after all route files are staged and before any
                    // rate file is read.
                    loader.Execute(routeFinalTable);

                    // Each rate file is routed by its type part. The names tested are distinct, so
                    // a file enters at most one branch. The comparisons ignore case, but GetFiles
                    // has already required the exact known spelling.
                    foreach (KeyValuePair<string, string> p in Rates)
                    {
                        service = GetKnownServiceName(p.Key);
                        // As for routes and zones, a file without a service part is skipped.
                        if (service == "") continue;
                        // Weight and piece rate files share rstNegRates and the same RateTable
                        // reader.
                        if (p.Value.Equals("WgtRate", StringComparison.CurrentCultureIgnoreCase) || p.Value.Equals("PcRate", StringComparison.CurrentCultureIgnoreCase))
                        {
                            loader.Load("rstNegRates", DBHelper.RateTable(GetServiceID(service), pathToList + MakeFileName(p.Key), siteAccountID, date));
                        }
                        if (p.Value.Equals("CWTRate", StringComparison.CurrentCultureIgnoreCase))
                        {
                            loader.Load("rstCwtNegRates", DBHelper.CwtRateTable(GetServiceID(service), pathToList + MakeFileName(p.Key), siteAccountID, date));
                        }

                        // Accessorial and fuel files both go to the special service table, and
                        // SSTable also receives the connection string.
                        if (p.Value.Equals("Accessorial", StringComparison.CurrentCultureIgnoreCase) || p.Value.Equals("Fuel", StringComparison.CurrentCultureIgnoreCase))
                        {
                            loader.Load("rstSpecialServicesNegRates", DBHelper.SSTable(GetServiceID(service), pathToList + MakeFileName(p.Key), siteAccountID, ConnectionString, date));
                        }

                        // The order matters: recreate the staging table, load this file into it,
                        // then merge, all before the next rate file, because Eas files reuse the
                        // same staging table.
                        if (p.Value.Equals("Das", StringComparison.CurrentCultureIgnoreCase))
                        {
                            loader.Execute(dasTempTable);

                            loader.Load("tmp_AreaSurcharge", DBHelper.DASTable(GetServiceID(service), pathToList + MakeFileName(p.Key), date));

                            loader.Execute(dasFinalTable);
                        }

                        if (p.Value.Equals("Eas", StringComparison.CurrentCultureIgnoreCase))
                        {

                            loader.Execute(easTempTable);

                            loader.Load("tmp_AreaSurcharge", DBHelper.EASTable(GetServiceID(service), pathToList + MakeFileName(p.Key), date));

                            loader.Execute(easFinalTable);
                        }                        
                    }
                   
                    // The primary key covers the service, both countries and both zip ranges but
                    // not ZoneID. The staging table therefore rejects two rows with the same
                    // ranges even when their ZoneIDs differ.
                    const string zoneTempTable = @"
                                if exists (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tmp_rstZones') begin
	                                drop table [tmp_rstZones]
                                end; 
                                CREATE TABLE [tmp_rstZones](
	                            [ZoneID] [int] NOT NULL,
	                            [CarrierService_ID] [int] NOT NULL,
	                            [OriginCountry_ID] [int] NOT NULL,
	                            [OriginZipStart] [varchar](10) NOT NULL,
	                            [OriginZipEnd] [varchar](10) NOT NULL,
	                            [ShipToCountry_ID] [int] NOT NULL,
	                            [ShipToZipStart] [varchar](10) NOT NULL,
	                            [ShipToZipEnd] [varchar](10) NOT NULL,
                             CONSTRAINT [PK_tmp_rstZones] PRIMARY KEY CLUSTERED 
                            (
	                            [CarrierService_ID] ASC,
	                            [OriginCountry_ID] ASC,
	                            [OriginZipStart] ASC,
	                            [OriginZipEnd] ASC,
	                            [ShipToCountry_ID] ASC,
	                            [ShipToZipStart] ASC,
	                            [ShipToZipEnd] ASC
                            )) ON [PRIMARY]
                            ";

                    foreach (KeyValuePair<string, string> p in Zones)
                    {
                        // A template for String.Format, where {0} becomes the service ID and {1}
                        // the origin zip, so any literal brace added to this SQL would need
                        // doubling. The delete touches only EAC zones of that service whose
                        // OriginZipStart equals the origin zip, and zones of other services or
                        // origins remain.
                        string zoneTable = @"
                               delete rstZones 
                                from rstZones 
                                inner join rstCarrierServices on CarrierService_ID = CarrierServiceID and CarrierService_ID = {0}
                                inner join rstCarriers on CarrierID = Carrier_ID and CarrierAbbreviation = 'EAC'
                                where  OriginZipStart = '{1}'   ;

                               insert into rstZones
                                (
                                ZoneId,
                                CarrierService_ID,
                                OriginCountry_ID,
                                OriginZipStart,
                                OriginZipEnd,
                                ShipToCountry_ID,
                                ShipToZipStart,
                                ShipToZipEnd
                                )
                            select 
                                ZoneId,
                                CarrierService_ID,
                                OriginCountry_ID,
                                OriginZipStart,
                                OriginZipEnd,
                                ShipToCountry_ID,
                                ShipToZipStart,
                                ShipToZipEnd
                            from
                                tmp_rstZones;
                        ";
                        service = GetKnownServiceName(p.Key);

                        if (service != "")
                        {
                            // Recreated for each zone file, so the insert that follows copies only
                            // this file's rows.
                            loader.Execute(zoneTempTable);

                            // ZoneTable receives the account's origin zip along with the service
                            // ID and the file path.
                            loader.Load("tmp_rstZones", DBHelper.ZoneTable(GetServiceID(service), pathToList + MakeFileName(p.Key), originZip));


                            // Single quotes in the origin zip are doubled so the value stays one
                            // SQL string literal; for example, 12'3 becomes 12''3. A null origin
                            // zip is written as an empty string.
                            zoneTable = String.Format(zoneTable, GetServiceID(service), (originZip ?? String.Empty).Replace("'", "''"));
                            if (Zones.Count > 0)
                            {
                                loader.Execute(zoneTable);
                            }
                        }
                    }                    

                    // Expiry pass, run after all rate files are loaded so the new rows set the
                    // cut-off. For each EAC service code and account, the latest EffectiveDate
                    // among open rows becomes the cut-off. Older open rows of that code and account
                    // get ExpirationDate one second earlier, in the special service, negotiated and
                    // hundredweight rate tables. Example: if the newest open row starts at midnight
                    // on day D, older open rows now expire at 23:59:59 on day D-1. The helper tables
                    // are dropped at the end.
                    const string expireOlderRates = @"
if exists(select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'tmp_EAC_SS') begin 
	drop table tmp_EAC_SS
end
create table tmp_EAC_SS 
(
	Id int identity not null,
	ServiceCode varchar(24) not null,
	SiteAccount_ID int not null,
	CurrentEffectiveDate datetime null
)
if exists(select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'tmp_EAC_Neg') begin 
	drop table tmp_EAC_Neg
end
create table tmp_EAC_Neg 
(
	Id int identity not null,
	ServiceCode varchar(24) not null,
	SiteAccount_ID int not null,
	CurrentEffectiveDate datetime null
)
if exists(select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'tmp_EAC_CwtNeg') begin 
	drop table tmp_EAC_CwtNeg
end
create table tmp_EAC_CwtNeg 
(
	Id int identity not null,
	ServiceCode varchar(24) not null,
	SiteAccount_ID int not null,
	CurrentEffectiveDate datetime null
)
insert into tmp_EAC_SS(ServiceCode, SiteAccount_ID, CurrentEffectiveDate)
select 
	ServiceCode,
	r.SiteAccount_ID,
	MAX(r.EffectiveDate)
from 
	rstSpecialServicesNegRates r 
	inner join rstCarrierServicesSpecialServices csss on r.CarrierServiceSpecialService_ID = csss.CarrierServiceSpecialServiceID
	inner join rstCarrierServices cs on csss.CarrierService_ID = cs.CarrierServiceID 
	inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'EAC' 
	inner join rstSpecialServices ss on csss.SpecialService_ID = ss.SpecialServiceID and c.CarrierID = ss.Carrier_ID 
where 
	r.ExpirationDate is null
group by 
	ServiceCode,
	r.SiteAccount_ID
;
update rstSpecialServicesNegRates set ExpirationDate = DATEADD(s,-1,t.CurrentEffectiveDate)
from 
	rstSpecialServicesNegRates r 
	inner join rstCarrierServicesSpecialServices csss on r.CarrierServiceSpecialService_ID = csss.CarrierServiceSpecialServiceID
	inner join rstCarrierServices cs on csss.CarrierService_ID = cs.CarrierServiceID 
	inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'EAC' 
	inner join rstSpecialServices ss on csss.SpecialService_ID = ss.SpecialServiceID and c.CarrierID = ss.Carrier_ID 
	inner join tmp_EAC_SS t on t.ServiceCode = cs.ServiceCode and t.SiteAccount_ID = r.SiteAccount_ID and (r.ExpirationDate is null and r.EffectiveDate < t.CurrentEffectiveDate)
where 
	r.ExpirationDate is null 
;
insert into tmp_EAC_Neg(ServiceCode, SiteAccount_ID, CurrentEffectiveDate)
select 
	ServiceCode,
	r.SiteAccount_ID,
	MAX(r.EffectiveDate)
from 
	rstNegRates r 
	inner join rstCarrierServices cs on r.CarrierService_ID = cs.CarrierServiceID 
	inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'EAC' 
where 
	r.ExpirationDate is null
group by 
	ServiceCode,
	r.SiteAccount_ID
;
update rstNegRates set ExpirationDate = DATEADD(s,-1,t.CurrentEffectiveDate)
from 
	rstNegRates r 
	inner join rstCarrierServices cs on r.CarrierService_ID = cs.CarrierServiceID 
	inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'EAC' 
	inner join tmp_EAC_Neg t on t.ServiceCode = cs.ServiceCode and t.SiteAccount_ID = r.SiteAccount_ID and (r.ExpirationDate is null and r.EffectiveDate < t.CurrentEffectiveDate)
where 
	r.ExpirationDate is null 
;
insert into tmp_EAC_CwtNeg(ServiceCode, SiteAccount_ID, CurrentEffectiveDate)
select 
	ServiceCode,
	r.SiteAccount_ID,
	MAX(r.EffectiveDate)
from 
	rstCwtNegRates r 
	inner join rstCarrierServices cs on r.CarrierService_ID = cs.CarrierServiceID 
	inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'EAC' 
where 
	r.ExpirationDate is null
group by 
	ServiceCode,
	r.SiteAccount_ID
;
update rstCwtNegRates set ExpirationDate = DATEADD(s,-1,t.CurrentEffectiveDate)
from 
	rstCwtNegRates r 
	inner join rstCarrierServices cs on r.CarrierService_ID = cs.CarrierServiceID 
	inner join rstCarriers c on c.CarrierID = cs.Carrier_ID and c.CarrierAbbreviation = 'EAC' 
	inner join tmp_EAC_CwtNeg t on t.ServiceCode = cs.ServiceCode and t.SiteAccount_ID = r.SiteAccount_ID and (r.ExpirationDate is null and r.EffectiveDate < t.CurrentEffectiveDate)
where 
	r.ExpirationDate is null 
;
if exists(select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'tmp_EAC_Neg') begin 
	drop table tmp_EAC_Neg
end
if exists(select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'tmp_EAC_SS') begin 
	drop table tmp_EAC_SS
end
if exists(select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'tmp_EAC_CwtNeg') begin 
	drop table tmp_EAC_CwtNeg
end
";

                    loader.Execute(expireOlderRates);

                    // The commit comes only after the expiry pass. An exception from any load,
                    // script or GetServiceID before this line goes to the catch block instead.
                    loader.CommitTransaction();

                    MessageBoxLauncher.Show(this, "Import Completed Successfully", "Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // Rolls back what the loader wrote in this run and shows the exception
                    // message. The form stays open, so the user can change the inputs and retry.
                    loader.RollbackTransaction();
                    MessageBoxLauncher.Show(this, "Import aborted: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Replaces the known lists, CarrierID and SpecialServices with new empty collections
        /// before LoadKnownFiles refills them. Each Run therefore starts from a fresh set instead
        /// of adding to the previous one.
        /// </summary>
        private void LoadLists()
        {
            KnownZonesFileName = new List<string>();
            KnownRoutesFileName = new List<string>();
            KnownRatesFileName = new List<string>();
            CarrierID = new Dictionary<string, int>();
            SpecialServices = new Dictionary<string, string>();

            LoadKnownFiles();
        }

        /// <summary>
        /// Rebuilds the three dictionaries from the .csv files directly in the folder; subfolders
        /// are not searched. A file is kept only if its second underscore part matches the account.
        /// It is then added to each dictionary whose known list holds its first part, and the three
        /// tests are independent, so one file can land in several dictionaries.
        /// </summary>
        private void GetFiles(string path)
        {
            Zones = new Dictionary<string, string>();
            Routes = new Dictionary<string, string>();
            Rates = new Dictionary<string, string>();

            var dir = new DirectoryInfo(path);

            var fileArray = dir.GetFiles("*.csv");

            foreach (var fileInfo in fileArray)
            {
                // An exact, case-sensitive comparison. With account 12345, WgtRate_12345_ABC.csv
                // is kept and WgtRate_99999_ABC.csv is skipped.
                if (AccountNumber.Equals(GetAccountNumber(fileInfo.Name).Trim()))
                {
                    if (KnownZonesFileName.Contains(GetKnownFileName(fileInfo.Name)))
                    {
                        Zones.Add(GetKnownServiceFileName(fileInfo.Name), GetKnownFileName(fileInfo.Name));
                    }
                    if (KnownRatesFileName.Contains(GetKnownFileName(fileInfo.Name)))
                    {
                        Rates.Add(GetKnownServiceFileName(fileInfo.Name), GetKnownFileName(fileInfo.Name));
                    }
                    if (KnownRoutesFileName.Contains(GetKnownFileName(fileInfo.Name)))
                    {
                        Routes.Add(GetKnownServiceFileName(fileInfo.Name), GetKnownFileName(fileInfo.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Reverses GetKnownServiceFileName for names with a single dot: ServGuide_12345_ABC
        /// becomes ServGuide_12345_ABC.csv.
        /// </summary>
        private string MakeFileName(string key)
        {
            return key + ".csv";
        }

        /// <summary>
        /// ServGuide is registered both as a zone prefix and as a route prefix. A rate prefix
        /// reaches the database only if Run has a branch for its name. Special services and the
        /// carrier service map are loaded last, through LoadSpecialServices.
        /// </summary>
        private void LoadKnownFiles()
        {
            KnownZonesFileName.Add("ServGuide");

            KnownRoutesFileName.Add("ServGuide");

            KnownRatesFileName.Add("Accessorial");
            KnownRatesFileName.Add("Das");
            KnownRatesFileName.Add("Eas");
            KnownRatesFileName.Add("Fuel");
            KnownRatesFileName.Add("WgtRate");
            KnownRatesFileName.Add("PcRate");
            KnownRatesFileName.Add("CWTParams");
            KnownRatesFileName.Add("CWTRate");
            LoadSpecialServices();
        }

        /// <summary>
        /// Returns the text before the first underscore: WgtRate_12345_ABC.csv gives WgtRate. A
        /// name with no underscore is returned whole, extension included.
        /// </summary>
        private string GetKnownFileName(string file)
        {
            return file.Split('_')[0];
        }

        /// <summary>
        /// Returns the third underscore part, cut at its first dot: WgtRate_12345_ABC.csv gives
        /// ABC. With fewer than three parts it returns an empty string, which Run treats as no
        /// service.
        /// </summary>
        private string GetKnownServiceName(string file)
        {
            var arr = file.Split('_');
            if (arr.Length > 2)
            {
                return arr[2].Split('.')[0];
            }
            return "";
        }

        /// <summary>
        /// Returns everything before the first dot, which becomes the dictionary key:
        /// WgtRate_12345_ABC.csv gives WgtRate_12345_ABC.
        /// </summary>
        private string GetKnownServiceFileName(string file)
        {
            return file.Split('.')[0];
        }

        /// <summary>
        /// Returns the second underscore part, cut at its first dot: both WgtRate_12345.csv and
        /// WgtRate_12345_ABC.csv give 12345. A name without an underscore gives an empty string.
        /// </summary>
        private string GetAccountNumber(string file)
        {
            var arr = file.Split('_');
            if (arr.Length > 1)
            {
                return arr[1].Split('.')[0];
            }
            return "";
        }

        /// <summary>
        /// Adds a fixed table of codes and descriptions. Add throws on a repeated key, which
        /// LoadLists avoids by assigning a new dictionary first. DASCOM and EASCOM carry the same
        /// descriptions that the surcharge scripts filter on.
        /// </summary>
        private void LoadSpecialServices()
        {
            SpecialServices.Add("RESDEL", "Residential Delivery");
            SpecialServices.Add("SATDEL", "Saturday Delivery");
            SpecialServices.Add("SUNHOL", "Sunday/Holiday Delivery");
            SpecialServices.Add("COD", "Collect On Delivery");
            SpecialServices.Add("DASCOM", "Delivery Area Surcharge");
            SpecialServices.Add("EASCOM", "Extended Area Surcharge");
            SpecialServices.Add("DCLVAL", "Insurance");
            SpecialServices.Add("SIGREQ", "Signature Required");
            SpecialServices.Add("DIRSIG", "Direct Signature Required");
            SpecialServices.Add("ADLSIG", "Adult Signature Required");
            SpecialServices.Add("LPACK", "Large Package Surcharge");
            SpecialServices.Add("ADDHAN", "Additional Handling");
            SpecialServices.Add("FUEL", "Fuel Surcharge");

            // Load carrier service IDs
            Helper.FillCarrierServiceMap(CarrierID, ConnectionString);
        }

        /// <summary>
        /// Returns the ID of the first CarrierID key, in the dictionary's enumeration order, that
        /// contains the service text as a substring; service ABC matches a key such as ABC or XABC.
        /// When nothing matches it throws, and inside Run that rolls the whole import back. Run
        /// passes a non-empty service on each call, since an empty one would match any key.
        /// </summary>
        private int GetServiceID(string service)
        {
            foreach (KeyValuePair<string, int> p in CarrierID)
            {
                if (p.Key.Contains(service))
                {
                    return p.Value;
                }
            }

            throw new Exception("Service Not Found");
        }
        #endregion


        /// <summary>
        /// Cancel leaves Path and the text box unchanged. Otherwise the chosen folder becomes Path
        /// and is shown in the disabled RateFile box.
        /// </summary>
        private void BrowseForRateFile_Click_1(object sender, EventArgs e)
        {
            FolderBrowserDialog oDialog = new FolderBrowserDialog();
            oDialog.ShowNewFolderButton = false;

            if (oDialog.ShowDialog() == DialogResult.Cancel)
                return;
            try
            {
                Path = oDialog.SelectedPath;

                this.RateFile.Text = Path;
                
            }
            catch (Exception)
            {
                MessageBoxLauncher.Show(this, "Error opening file",
                    "File Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Binds the account list to the EAC accounts from the database when the form opens. The
        /// list is drop-down-only, so Run reads one of these entries.
        /// </summary>
        private void EacDataLoader_Load(object sender, EventArgs e)
        {
            this.AccountList.DataSource = Helper.GetAccountsEAC(ConnectionString);
        }

        private void CloseForm_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LoadRates_Click(object sender, EventArgs e)
        {
            this.Run();
        }

        /// <summary>
        /// LoadRates starts disabled in InitializeComponent and is enabled only while the agreement
        /// box is checked, so Run cannot start before the disclaimer is accepted.
        /// </summary>
        private void IAgree_CheckedChanged(object sender, EventArgs e)
        {
            this.LoadRates.Enabled = this.IAgree.Checked;
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected Button CloseForm;
        protected Button LoadRates;
        protected Label label4;
        protected CheckBox IAgree;
        protected Button BrowseForRateFile;
        protected TextBox RateFile;
        protected Label label11;
        protected TextBox EffectiveDate;
        protected Label label3;
        protected ComboBox AccountList;
        protected Label label2;

        /// <summary>
        /// When disposing is true, releases the designer components, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It wires the Click, CheckedChanged and Load handlers, so renaming a
        /// handler also means updating its line here.
        /// </summary>
        private void InitializeComponent()
        {
            this.CloseForm = new System.Windows.Forms.Button();
            this.LoadRates = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.IAgree = new System.Windows.Forms.CheckBox();
            this.BrowseForRateFile = new System.Windows.Forms.Button();
            this.RateFile = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.EffectiveDate = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.AccountList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // CloseForm
            // 
            this.CloseForm.Location = new System.Drawing.Point(332, 204);
            this.CloseForm.Name = "CloseForm";
            this.CloseForm.Size = new System.Drawing.Size(75, 23);
            this.CloseForm.TabIndex = 25;
            this.CloseForm.Text = "&Close";
            this.CloseForm.UseVisualStyleBackColor = true;
            this.CloseForm.Click += new System.EventHandler(this.CloseForm_Click);
            // 
            // LoadRates
            // 
            this.LoadRates.Enabled = false;
            this.LoadRates.Location = new System.Drawing.Point(251, 204);
            this.LoadRates.Name = "LoadRates";
            this.LoadRates.Size = new System.Drawing.Size(75, 23);
            this.LoadRates.TabIndex = 24;
            this.LoadRates.Text = "&Load Files";
            this.LoadRates.UseVisualStyleBackColor = true;
            this.LoadRates.Click += new System.EventHandler(this.LoadRates_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(11, 131);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(551, 13);
            this.label4.TabIndex = 26;
            this.label4.Text = "WeltaZo is not responsible for the accuracy or completeness of externally provided rates.";
            // 
            // IAgree
            // 
            this.IAgree.AutoSize = true;
            this.IAgree.Location = new System.Drawing.Point(106, 160);
            this.IAgree.Name = "IAgree";
            this.IAgree.Size = new System.Drawing.Size(169, 17);
            this.IAgree.TabIndex = 23;
            this.IAgree.Text = "I agree, continue loading rates";
            this.IAgree.UseVisualStyleBackColor = true;
            this.IAgree.CheckedChanged += new System.EventHandler(this.IAgree_CheckedChanged);
            // 
            // BrowseForRateFile
            // 
            this.BrowseForRateFile.Location = new System.Drawing.Point(456, 45);
            this.BrowseForRateFile.Name = "BrowseForRateFile";
            this.BrowseForRateFile.Size = new System.Drawing.Size(75, 23);
            this.BrowseForRateFile.TabIndex = 28;
            this.BrowseForRateFile.Text = "&Browse...";
            this.BrowseForRateFile.UseVisualStyleBackColor = true;
            this.BrowseForRateFile.Click += new System.EventHandler(this.BrowseForRateFile_Click_1);
            // 
            // RateFile
            // 
            this.RateFile.Enabled = false;
            this.RateFile.Location = new System.Drawing.Point(109, 48);
            this.RateFile.Name = "RateFile";
            this.RateFile.Size = new System.Drawing.Size(341, 20);
            this.RateFile.TabIndex = 27;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(11, 48);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(61, 13);
            this.label11.TabIndex = 29;
            this.label11.Text = "Import Path";
            // 
            // EffectiveDate
            // 
            this.EffectiveDate.Location = new System.Drawing.Point(109, 87);
            this.EffectiveDate.Name = "EffectiveDate";
            this.EffectiveDate.Size = new System.Drawing.Size(422, 20);
            this.EffectiveDate.TabIndex = 32;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 87);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 34;
            this.label3.Text = "Effective Date";
            // 
            // AccountList
            // 
            this.AccountList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AccountList.FormattingEnabled = true;
            this.AccountList.Location = new System.Drawing.Point(110, 18);
            this.AccountList.Name = "AccountList";
            this.AccountList.Size = new System.Drawing.Size(421, 21);
            this.AccountList.TabIndex = 36;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "Account";
            // 
            // EacDataLoader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(577, 257);
            this.Controls.Add(this.AccountList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.EffectiveDate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.BrowseForRateFile);
            this.Controls.Add(this.RateFile);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.CloseForm);
            this.Controls.Add(this.LoadRates);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.IAgree);
            this.Name = "EacDataLoader";
            this.Text = "Eastern Connection Data Importer";
            this.Load += new System.EventHandler(this.EacDataLoader_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
