DECLARE @FileExportID Integer;
DECLARE @FieldName Integer;
DECLARE @FixedLength Integer;
DECLARE @FillingChar Text;
DECLARE @FillingDirection Integer;
DECLARE @Formatting Text;
DECLARE @RightAdditive Text;
DECLARE @LeftAdditive Text;
DECLARE @ConstantValue Text;
INSERT INTO FileExportField (FileExportID, FieldName, FixedLength, FillingChar, FillingDirection, Formatting, RightAdditive, LeftAdditive, ConstantValue)
VALUES (@FileExportID, @FieldName, @FixedLength, @FillingChar, @FillingDirection, @Formatting, @RightAdditive, @LeftAdditive, @ConstantValue) RETURNING ID;
