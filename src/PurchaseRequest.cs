/*
 * Purchase request serialized to JSON as sku, prizeId and quantity, with the prize type stored as
 * its integer value.
 */
using UnityEngine;
using JsonFx.Json;


public class PurchaseRequest {
  [JsonName("sku")]
  public string _sku;
  [JsonName("prizeId")]
  public int _prizeId;
  [JsonName("quantity")]
  public int _quantity;

  public PurchaseRequest(string sku, TreasurePrizeType type = TreasurePrizeType.NONE, int quantity = 0) {
    _sku = sku;
    _prizeId = (int)type;
    _quantity = quantity;    
  }

}
