DECLARE @ID Integer;
DECLARE @Name Text;
DECLARE @Enabled Integer;
DECLARE @ServerName Text;
DECLARE @IsWindowsAuthentication Integer;
DECLARE @UserName Text;
DECLARE @Password Text;
DECLARE @DatabaseName Text;
DECLARE @TableName Text;
UPDATE DatabaseTransfer SET Name = @Name, Enabled = @Enabled, ServerName = @ServerName, IsWindowsAuthentication = @IsWindowsAuthentication,
UserName = @UserName, Password = @Password, DatabaseName = @DatabaseName, TableName = @TableName WHERE ID = @ID;
