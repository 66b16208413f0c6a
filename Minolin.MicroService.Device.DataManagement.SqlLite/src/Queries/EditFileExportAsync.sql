DECLARE @ID Integer;
DECLARE @Name Text;
DECLARE @IsEncrypted Integer;
DECLARE @RecordSeparator Text;
DECLARE @FieldSeparator Text;
UPDATE FileExport SET Name = @Name, IsEncrypted = @IsEncrypted, RecordSeparator = @RecordSeparator, FieldSeparator = @FieldSeparator WHERE ID = @ID;
