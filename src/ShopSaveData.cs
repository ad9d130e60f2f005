using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

/// <summary>
/// The saved Shop: the packs bought once and when the starter pack offer began.
/// </summary>
[Serializable]
public class ShopSaveData : SaveData<Shop, ShopSaveData>
{
    public List<string> purchasedPack = new List<string>();
    public string starterPackStart = string.Empty;

    protected override void FillSaveDataObject(Shop owner)
    {
        purchasedPack = new List<string>(owner.PurchasedPack);
        starterPackStart = JsonUtilityX.DateTime2String(owner.StarterPackStart);
    }
}
