DECLARE @ID Integer;
DECLARE @Name Text;
SELECT ID, Name, Value FROM Setting WHERE (@ID IS NULL AND @Name IS NULL) OR ID = @ID OR Name = @Name ORDER BY ID;
