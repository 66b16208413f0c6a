DECLARE @ID Integer;
SELECT ID, Name, Enabled, ServerName, IsWindowsAuthentication, UserName, Password, DatabaseName, TableName
FROM DatabaseTransfer WHERE @ID IS NULL OR ID = @ID ORDER BY ID;
