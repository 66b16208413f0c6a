DECLARE @Name Text;
DECLARE @Enabled Integer;
DECLARE @ServerName Text;
DECLARE @IsWindowsAuthentication Integer;
DECLARE @UserName Text;
DECLARE @Password Text;
DECLARE @DatabaseName Text;
DECLARE @TableName Text;
INSERT INTO DatabaseTransfer (Name, Enabled, ServerName, IsWindowsAuthentication, UserName, Password, DatabaseName, TableName)
VALUES (@Name, @Enabled, @ServerName, @IsWindowsAuthentication, @UserName, @Password, @DatabaseName, @TableName) RETURNING ID;
