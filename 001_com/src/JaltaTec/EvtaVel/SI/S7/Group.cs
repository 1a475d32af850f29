/*
 * Defines the S7 variant of an item group, with a default description, its own item collection and
 * its own serialization. Construction fills an empty Description from the runtime type name.
 * GetObjectData writes the group fields and each non-null item under consecutive keys, and the
 * serialization constructor reads them back using the stored count.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace JaltaTec.EvtaVel.SI.S7
{
    [Serializable]
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    [Description("The Group class is used to logically group Items with a common update rate. The group's Active status can be used to enable/disable scanning of all items in the group.")]
    public class Group : EvtaVel.Group
    {
        /// <summary>
        /// If Description is still empty, it becomes the runtime type name minus the namespace
        /// prefix, so for this class "JaltaTec.EvtaVel.SI.S7.Group" becomes "Group".
        /// </summary>
        public Group()
        {
            if (Description.Length == 0)
            {
                Description = GetType().ToString().Substring("JaltaTec.EvtaVel.SI.S7.".Length);
            }
        }

        public Group(bool active, int updateRate)
            : base(active, updateRate)
        {
            if (Description.Length == 0)
            {
                Description = GetType().ToString().Substring("JaltaTec.EvtaVel.SI.S7.".Length);
            }
        }

        /// <summary>
        /// Reads ItemCount, then Item0 up to Item(count-1) in order, adding each to Items; a key
        /// that is absent makes GetValue throw.
        /// </summary>
        protected Group(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            int itmCount = info.GetInt32("ItemCount");
            for (int idx = 0; idx < itmCount; idx++)
            {
                Item itm = (Item)info.GetValue("Item" + idx, typeof(Item));
                Items.Add(itm);
            }
        }

        [Category("Group Collections"),
        Description("Gets the Item collection for this Group."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public override ItemCollection Items
        {
            // Created on first access with this group as its owner, so the serialization
            // constructor can add items before any other use.
            get { return _items ?? (_items = new ItemCollection(this)); }
        }
        #region Serialization Overrides
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Label", _label);
            info.AddValue("Description", _description);
            info.AddValue("Active", _active);
            info.AddValue("UpdateRate", _updateRate);
            info.AddValue("Tag", _tag);
            // The count is written after the loop. The loop numbers its keys with its own
            // counter, so keys stay consecutive from "Item0".
            int cnt = 0;
            foreach (Item item in Items)
            {
                // A null entry is skipped without using up a key number, so three items with one
                // null give Item0, Item1 and an ItemCount of 2.
                if (item == null) continue;
                info.AddValue("Item" + cnt, item, typeof(Item));
                ++cnt;
            }
            info.AddValue("ItemCount", cnt);
        }
        #endregion
    }
}
