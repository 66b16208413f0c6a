DECLARE @DatabaseTransferID Integer;
SELECT ID, DatabaseTransferID, SqlTypeLength, DestinationField, DestinationFieldType, IsNullable, FieldName, Formatting, FixedLength, FillingChar,
FillingDirection, IsUnique, IfNull, RightAdditive, LeftAdditive, ConstantValue
FROM DatabaseTransferField WHERE DatabaseTransferID = @DatabaseTransferID ORDER BY ID;
