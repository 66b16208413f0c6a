DECLARE @Name Text;
DECLARE @Serial Text;
DECLARE @IsEnable Integer;
INSERT INTO Device (Name, Serial, IsEnable) VALUES (@Name, @Serial, @IsEnable) RETURNING ID;
