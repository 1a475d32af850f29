/*
 * Compares collected items against expected ones using the InventoryItem equality operator (type
 * and digest) and passes when enough of them match. RequiredCount -1 demands that every item
 * match; any other value is a minimum number of matches.
 */
using System;
using System.Collections.Generic;

internal class ItemMatchRule : CheckRule
{
    public const int AnyCount = -1;  // All references in all known references

    public const int SingleMatch = 1;   // OK if at least one item is in the known references

    private List<InventoryItem> items = new List<InventoryItem>();

    private List<InventoryItem> expectedItems = new List<InventoryItem>();  // Known references

    /// <summary>
    /// Defaults to -1 (AnyCount), so a rule built with the parameterless constructor requires every
    /// item to match.
    /// </summary>
    private int requiredCount = -1;


    public ItemMatchRule()
    {
    }

    public ItemMatchRule(List<InventoryItem> inRefs, List<InventoryItem> kRefs, int refMatch)
    {
        this.items = inRefs;
        this.expectedItems = kRefs;
        this.requiredCount = refMatch;
    }

    public int RequiredCount
    {
        get
        {
            return requiredCount;
        }
        set
        {
            requiredCount = value;
        }
    }

    public List<InventoryItem> Items
    {
        get
        {
            return items;
        }
        set
        {
            items = value;
        }
    }

    public List<InventoryItem> ExpectedItems
    {
        get
        {
            return expectedItems;
        }
        set
        {
            expectedItems = value;
        }
    }

    public override bool Check()
    {
        return this.CheckMatches(String.Empty);
    }

    public bool CheckMatches(string reftype)
    {
        // Any nonzero requirement fails with 9400 when there are no items; with 0, an empty list
        // passes.
        if (requiredCount != 0 && items.Count == 0) // Unexpected call when reference count = 0
        {
            lastResult = new ServiceException(9400);
            return false;
        }

        int matchCount = 0;

        int typeCount = 0;

        foreach (InventoryItem reference in items)
        {
            // A non-empty reftype limits both the typeCount tally and which expected items are
            // tried. An item of another type can never equal an item of reftype, so matchCount
            // counts only that type.
            if (!string.IsNullOrEmpty(reftype) && reference.ItemType.Equals(reftype, StringComparison.Ordinal))
                typeCount++;

            foreach (InventoryItem validRef in expectedItems)
                if (string.IsNullOrEmpty(reftype) || validRef.ItemType.Equals(reftype, StringComparison.Ordinal)) // validate
                    if (reference == validRef)
                    {
                        matchCount++;
                        // Each item counts at most once, even if it equals several expected items.
                        break;
                    }
        }

        lastResult = new ServiceException(0);  // success

        bool rv = false;

        // Example: 3 items with 2 matched fails with 9400 under -1, passes with 1 or 2, and fails
        // with 3. With a reftype and no items of that type, 0 equals 0 and the check passes.
        if (requiredCount == -1)  // All items
        {
            int count = string.IsNullOrEmpty(reftype) ? items.Count : typeCount;
            rv = (matchCount == count);
        }
        else
            rv = (matchCount >= requiredCount);

        if (!rv)
            lastResult = new ServiceException(9400);

        return rv;
    }

}
