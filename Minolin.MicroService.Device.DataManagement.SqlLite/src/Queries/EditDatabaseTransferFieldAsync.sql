DECLARE @ID Integer;
DECLARE @DatabaseTransferID Integer;
DECLARE @SqlTypeLength Integer;
DECLARE @DestinationField Text;
DECLARE @DestinationFieldType Integer;
DECLARE @IsNullable Integer;
DECLARE @FieldName Integer;
DECLARE @Formatting Text;
DECLARE @FixedLength Integer;
DECLARE @FillingChar Text;
DECLARE @FillingDirection Integer;
DECLARE @IsUnique Integer;
DECLARE @IfNull Text;
DECLARE @RightAdditive Text;
DECLARE @LeftAdditive Text;
DECLARE @ConstantValue Text;
UPDATE DatabaseTransferField SET DatabaseTransferID = @DatabaseTransferID, SqlTypeLength = @SqlTypeLength, DestinationField = @DestinationField,
DestinationFieldType = @DestinationFieldType, IsNullable = @IsNullable, FieldName = @FieldName, Formatting = @Formatting, FixedLength = @FixedLength,
FillingChar = @FillingChar, FillingDirection = @FillingDirection, IsUnique = @IsUnique, IfNull = @IfNull, RightAdditive = @RightAdditive,
LeftAdditive = @LeftAdditive, ConstantValue = @ConstantValue WHERE ID = @ID;
