-- Bill of lading settings per site; MigrateBOLSettings fills it from ApplicationObject after this item.
CREATE TABLE rstSiteBOLSettings (
    SiteName varchar(80) NOT NULL,
    ShippersReference varchar(64) NULL,
    ConsigneesReference varchar(64) NULL
)
GO
