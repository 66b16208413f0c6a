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
INSERT INTO DatabaseTransferField (DatabaseTransferID, SqlTypeLength, DestinationField, DestinationFieldType, IsNullable, FieldName, Formatting,
FixedLength, FillingChar, FillingDirection, IsUnique, IfNull, RightAdditive, LeftAdditive, ConstantValue)
VALUES (@DatabaseTransferID, @SqlTypeLength, @DestinationField, @DestinationFieldType, @IsNullable, @FieldName, @Formatting,
@FixedLength, @FillingChar, @FillingDirection, @IsUnique, @IfNull, @RightAdditive, @LeftAdditive, @ConstantValue) RETURNING ID;
