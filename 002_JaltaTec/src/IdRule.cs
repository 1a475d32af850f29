/*
 * Checks a FormDocument's Amount.Rank against allowed ids and, if types were given, its
 * Tax.Priority against allowed types. The constructors only fill the two lists; Check resets
 * lastResult, then tests ids before types.
 */
using System.Collections.Generic;

internal class IdRule : CheckRule
{
    private FormDocument document;
    /// <summary>
    /// An empty ids list means no restriction at all; an empty types list means only the id is
    /// checked.
    /// </summary>
    private List<int> ids = new List<int>();
    private List<int> types = new List<int>();


    public IdRule(FormDocument subscription, int productId)
    {
        this.document = subscription;

        this.ids.Add(productId);
    }

    public IdRule(FormDocument subscription, int productId, int productType)
    {
        this.document = subscription;

        this.ids.Add(productId);
        this.types.Add(productType);
    }

    /// <summary>
    /// A null sequence throws in the foreach; duplicate entries are harmless because only one match
    /// is needed.
    /// </summary>
    public IdRule(FormDocument subscription, IEnumerable<int> productIds)
    {
        this.document = subscription;

        foreach (int productId in productIds)
            this.ids.Add(productId);
    }

    public IdRule(FormDocument subscription, int productId, IEnumerable<int> productTypes)
    {
        this.document = subscription;

        this.ids.Add(productId);

        foreach (int productType in productTypes)
            this.types.Add(productType);
    }

    public IdRule(FormDocument subscription, IEnumerable<int> productIds, IEnumerable<int> productTypes)
    {
        this.document = subscription;

        foreach (int productId in productIds)
            this.ids.Add(productId);

        foreach (int productType in productTypes)
            this.types.Add(productType);
    }

    public override bool Check()
    {
        lastResult = new ServiceException(0);

        // With no ids the type list is ignored too, so the rule passes even when types were
        // supplied.
        if (this.ids.Count == 0)
            return true;

        bool matchId = false;
        // Example: ids {5, 7} and Rank 7 match on the second entry; Rank 6 fails with 9021 and
        // types are never examined.
        foreach (int iid in ids)
            if (iid == document.Amount.Rank)
            {
                matchId = true;
                break;
            }

        if (!matchId)
        {
            lastResult = new ServiceException(9021);
            return false;
        }

        if (this.types.Count == 0)
            return true;

        bool matchType = false;
        // Example: types {2} with Priority 3 fails with 9022 even though the id matched.
        foreach (int ityp in types)
            if (ityp == document.Tax.Priority)
            {
                matchType = true;
                break;
            }

        if (!matchType)
        {
            lastResult = new ServiceException(9022);
            return false;
        }

        return true;
    }
}
