// Stand-in for Ultimate Mobile's UM_InAppProduct: a store product; the stand-in keeps no price list, so its price text and currency are empty and its price is zero.
public class UM_InAppProduct
{
    public UM_InAppProduct(string id)
    {
        this.id = id;
    }

    public string id { get; private set; }

    public string LocalizedPrice
    {
        get { return string.Empty; }
    }

    public string CurrencyCode
    {
        get { return string.Empty; }
    }

    public float ActualPriceValue
    {
        get { return 0f; }
    }
}
