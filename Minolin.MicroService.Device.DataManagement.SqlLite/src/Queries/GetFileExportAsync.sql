DECLARE @ID Integer;
SELECT ID, Name, IsEncrypted, RecordSeparator, FieldSeparator FROM FileExport WHERE @ID IS NULL OR ID = @ID ORDER BY ID;
