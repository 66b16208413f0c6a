DECLARE @ID Integer;
DECLARE @Name Text;
DECLARE @Value Text;
UPDATE Setting SET Value = @Value WHERE ID = @ID OR Name = @Name;
