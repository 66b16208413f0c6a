DECLARE @ID Integer;
DECLARE @Name Text;
DECLARE @Serial Text;
DECLARE @IsEnable Integer;
UPDATE Device SET Name = @Name, Serial = @Serial, IsEnable = @IsEnable WHERE ID = @ID;
