/*
 * Abstract supplier of inventory items: subclasses implement GetItems and may pass a type name,
 * which is kept in sourceName.
 */
using System.Collections.Generic;

internal abstract class InventorySource
{

    protected string sourceName;  // Source type name

    public abstract List<InventoryItem> GetItems();

    public InventorySource()
    {

    }

    public InventorySource(string typeName)
    {
        this.sourceName = typeName;
    }

}
