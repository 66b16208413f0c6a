DECLARE @TransferID Integer;
DECLARE @TransferFieldID Integer;
DELETE FROM DatabaseTransferField WHERE DatabaseTransferID = @TransferID OR ID = @TransferFieldID;
