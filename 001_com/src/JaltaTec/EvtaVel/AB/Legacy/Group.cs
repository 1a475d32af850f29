/*
 * Gives this namespace its own Group, which fills an empty Description from the type name and
 * creates its item collection on first use. It also serializes itself by hand: the group fields
 * are written first, then each non-null item under a numbered key, then the item count. The
 * deserializing constructor reads that count and adds the items back in key order.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace JaltaTec.EvtaVel.AB.Legacy
{
    [System.Serializable]
    [DesignTimeVisible(false)]
    [Description("The Group class is used to logically group Items with a common update rate. The group's Active status can be used to enable/disable scanning of all items in the group.")]
    public class Group : EvtaVel.Group
    {
        public Group() : base()
        {
            // For this class the full type name minus the namespace prefix yields "Group".
            if (Description.Length == 0)
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
        }

        public Group(bool active, int updateRate) : base(active, updateRate)
        {
            if (Description.Length == 0)
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
        }

        protected Group(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The count decides how many numbered entries are read, so it must match what
            // GetObjectData wrote.
            int itemCount = info.GetInt32("ItemCount");

            for (int idx = 0; idx < itemCount; idx++)
            {
                // Keys run from Item0 to Item(count-1) with no gaps.
                Item item = (Item)info.GetValue("Item" + idx, typeof(Item));
                Items.Add(item);
            }
        }

        [Category("Group Collections")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Gets the Item collection for this Group.")]
        public override EvtaVel.Group.ItemCollection Items
        {
            get
            {
                // The collection is built on first access, so Items never returns null.
                if (_items == null)
                    _items = new EvtaVel.Group.ItemCollection(this);
                return _items;
            }
        }

        #region ISerializable implementation

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Label", _label);
            info.AddValue("Description", _description);
            info.AddValue("Active", _active);
            info.AddValue("UpdateRate", _updateRate);
            info.AddValue("Tag", _tag);

            // Only non-null items advance the index, so keys stay contiguous: items [a, null, b]
            // are stored as Item0=a and Item1=b, with ItemCount=2.
            int i = 0;
            foreach (Item item in Items)
            {
                if (item != null)
                {
                    info.AddValue("Item" + i, item, typeof(Item));
                    i++;
                }
            }
            // Written after the loop because only then is the number of stored items known.
            info.AddValue("ItemCount", i);
        }
        #endregion
    }
}
