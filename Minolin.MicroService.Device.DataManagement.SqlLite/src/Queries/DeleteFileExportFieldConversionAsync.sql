DECLARE @FileExportFieldID Integer;
DECLARE @FileExportID Integer;
DELETE FROM ExportConversion WHERE FileExportFieldID = @FileExportFieldID
OR FileExportFieldID IN (SELECT ID FROM FileExportField WHERE FileExportID = @FileExportID);
