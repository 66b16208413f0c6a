DECLARE @FileExportID Integer;
SELECT ID, FileExportID, FieldName, FixedLength, FillingChar, FillingDirection, Formatting, RightAdditive, LeftAdditive, ConstantValue
FROM FileExportField WHERE FileExportID = @FileExportID ORDER BY ID;
