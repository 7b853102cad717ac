-- Maintenance procedures that Run and Index Maintenance call, in their plainest form: they return.
CREATE PROCEDURE dse_CloseSubsetMaintenance
AS
BEGIN
    SET NOCOUNT ON
END
GO
CREATE PROCEDURE dse_OffLineIndexMaintenance
AS
BEGIN
    SET NOCOUNT ON
END
GO
