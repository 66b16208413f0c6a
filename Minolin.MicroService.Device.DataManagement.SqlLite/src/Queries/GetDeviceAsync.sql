DECLARE @ID Integer;
SELECT ID, Name, Serial, IsEnable FROM Device WHERE ID = @ID;
