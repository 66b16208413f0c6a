DECLARE @ID Integer;
DECLARE @Name Text;
DECLARE @Value Text;
INSERT INTO Setting (ID, Name, Value) VALUES (@ID, @Name, @Value);
