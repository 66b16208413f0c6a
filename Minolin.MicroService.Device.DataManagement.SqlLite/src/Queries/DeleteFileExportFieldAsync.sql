DECLARE @FileExportID Integer;
DECLARE @FileExportFieldID Integer;
DELETE FROM FileExportField WHERE FileExportID = @FileExportID OR ID = @FileExportFieldID;
