DECLARE @FileExportFieldID Integer;
DECLARE @Value Integer;
DECLARE @Conversion Text;
INSERT INTO ExportConversion (FileExportFieldID, Value, Conversion) VALUES (@FileExportFieldID, @Value, @Conversion);
