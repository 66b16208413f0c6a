DECLARE @ID Integer;
DECLARE @FileExportID Integer;
DECLARE @FieldName Integer;
DECLARE @FixedLength Integer;
DECLARE @FillingChar Text;
DECLARE @FillingDirection Integer;
DECLARE @Formatting Text;
DECLARE @RightAdditive Text;
DECLARE @LeftAdditive Text;
DECLARE @ConstantValue Text;
UPDATE FileExportField SET FileExportID = @FileExportID, FieldName = @FieldName, FixedLength = @FixedLength, FillingChar = @FillingChar,
FillingDirection = @FillingDirection, Formatting = @Formatting, RightAdditive = @RightAdditive, LeftAdditive = @LeftAdditive, ConstantValue = @ConstantValue
WHERE ID = @ID;
