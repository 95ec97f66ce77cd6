/*
 * Plain data record for a purchase receipt, transaction, sku, quantity, user and signature.
 */
using JsonFx.Json;

public class IAPReceiptVerificationRequest
{
	public string receipt;
	public string txId;
	public string sku;
	public int quantity;
	public string json;
	public string userId;
	public string signature;
}
