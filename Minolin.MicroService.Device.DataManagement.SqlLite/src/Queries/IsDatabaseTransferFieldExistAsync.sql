DECLARE @TransferID Integer;
DECLARE @TransferFieldID Integer;
SELECT EXISTS (SELECT 1 FROM DatabaseTransferField WHERE DatabaseTransferID = @TransferID OR ID = @TransferFieldID);
