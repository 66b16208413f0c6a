DECLARE @DatabaseTransferFieldID Integer;
SELECT DatabaseTransferFieldID, Value, Conversion FROM TransferConversion WHERE DatabaseTransferFieldID = @DatabaseTransferFieldID ORDER BY Value;
