DECLARE @DatabaseTransferFieldID Integer;
DECLARE @Value Integer;
DECLARE @Conversion Text;
INSERT INTO TransferConversion (DatabaseTransferFieldID, Value, Conversion) VALUES (@DatabaseTransferFieldID, @Value, @Conversion);
