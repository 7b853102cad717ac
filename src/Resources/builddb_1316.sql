-- Doc tab settings per workstation; MigrateDocTabSettings fills it from ApplicationObject after this item.
CREATE TABLE rstDocTabSettings (
    WorkstationName varchar(80) NOT NULL,
    LabelPrinter varchar(50) NOT NULL,
    DocTabFormat varchar(16) NOT NULL
)
GO
