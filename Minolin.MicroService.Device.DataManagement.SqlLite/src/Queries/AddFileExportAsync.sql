DECLARE @Name Text;
DECLARE @IsEncrypted Integer;
DECLARE @RecordSeparator Text;
DECLARE @FieldSeparator Text;
INSERT INTO FileExport (Name, IsEncrypted, RecordSeparator, FieldSeparator) VALUES (@Name, @IsEncrypted, @RecordSeparator, @FieldSeparator) RETURNING ID;
