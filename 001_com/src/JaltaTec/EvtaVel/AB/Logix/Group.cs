using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace JaltaTec.EvtaVel.AB.Logix
{
    [Serializable()]
    [Description("The Group class is used to logically group Items with a common update rate. The group's Active status can be used to enable/disable scanning of all items in the group.")]
    public class Group : JaltaTec.EvtaVel.Group
    {
        /// <summary>
        /// Creates a new instance of the Group class.
        /// </summary>
        public Group() : base()
        {
            if (this.Description.Length == 0) { this.Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Logix.".Length); }
        }

        /// <summary>
        /// Creates a new instance of the Group class.
        /// </summary>
        public Group(bool active, int updateRate) : base(active, updateRate)
        {
            if (this.Description.Length == 0) { this.Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Logix.".Length); }
        }

        /// <summary>
        /// Initializes an instance of the Group class with the specified SerializationInfo and StreamingContext.
        /// </summary>
        protected Group(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Items_Count counts only the non-null items, which are the ones stored.
            int itemsCount = info.GetInt32("Items_Count");
            for (int i = 0; i < itemsCount; i++)
            {
                Item item = (Item)info.GetValue("Item" + i.ToString(), typeof(Item));
                Items.Add(item);
            }
        }

        [Category("Group Collections")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Gets the Item collection for this Group.")]
        public override ItemCollection Items
        {
            // Created lazily because the deserializing constructor adds to Items, and the
            // collection is needed with this group as its owner.
            get { return _items ?? (_items = new JaltaTec.EvtaVel.Group.ItemCollection(this)); }
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the current instance of the Group class.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Label", this._label);
            info.AddValue("Description", this._description);
            info.AddValue("Active", this._active);
            info.AddValue("UpdateRate", this._updateRate);
            info.AddValue("Tag", this._tag);
            int i = 0;
            foreach (Item item in this.Items)
            {
                if (item != null)
                {
                    // Keys "Item0", "Item1" and so on must match the names read back in the
                    // deserializing constructor.
                    info.AddValue("Item" + i.ToString(), item, typeof(Item));
                    i++;
                }
            }
            // Written after the loop, so it counts only the non-null items given keys there.
            info.AddValue("Items_Count", i);
        }
    }
}
