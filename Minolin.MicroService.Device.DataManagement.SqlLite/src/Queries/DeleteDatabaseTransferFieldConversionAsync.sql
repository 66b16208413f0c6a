DECLARE @DatabaseTransferFieldID Integer;
DECLARE @DatabaseTransferID Integer;
DELETE FROM TransferConversion WHERE DatabaseTransferFieldID = @DatabaseTransferFieldID
OR DatabaseTransferFieldID IN (SELECT ID FROM DatabaseTransferField WHERE DatabaseTransferID = @DatabaseTransferID);
