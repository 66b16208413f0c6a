DECLARE @FileExportFieldID Integer;
SELECT FileExportFieldID, Value, Conversion FROM ExportConversion WHERE FileExportFieldID = @FileExportFieldID ORDER BY Value;
