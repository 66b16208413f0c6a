DECLARE @ID Integer;
DELETE FROM DatabaseTransfer WHERE ID = @ID;
