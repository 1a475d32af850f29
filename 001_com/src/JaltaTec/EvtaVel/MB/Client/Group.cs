using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using JaltaTec.EvtaVel;

namespace JaltaTec.EvtaVel.MB.Client
{
    /// <summary>
    /// The Group class is used to logically group Items with a common update rate. The group's Active status can be
    /// used to enable/disable scanning of all items in the group.
    /// </summary>
    [Serializable()]
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    [Description("The Group class is used to logically group Items with a common update rate. The group's Active status can be used to enable/disable scanning of all items in the group.")]
    public class Group : EvtaVel.Group
    {

        public Group ()
            :base()
        {
            // The base constructor may already have set a description, which is then kept.
            if (this.Description.Length == 0)
            {
                // Trims the same fixed-length prefix as Device. The type name must be at least
                // that long or Substring throws.
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.MB.Client.".Length);
            }

        }

        public Group(Boolean active, Int32 updateRate) :
            base(active, updateRate)
        {
            // Applies the same default-description rule as the parameterless constructor.
            if (this.Description.Length == 0)
            {
                Description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.MB.Client.".Length);
            }

        }


        /// <summary>
        /// Serialization for remotable (Remoting) device usage.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Group(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // retrieve item count
            Int32 itemCount = (Int32)info.GetInt32("_itemCount");

            // add each serialized item into its collection
            for (Int32 x = 0; x < itemCount; ++x)
            {
                // Items are read as "_item0" and onward. The stored count matches the keys,
                // which skip null items.
                Item itemOn = (Item)info.GetValue("_item" + x.ToString(), typeof(Item));
                // Items is created on first use, so deserialized items go into a collection owned
                // by this group.
                Items.Add(itemOn);
            }
        }


        /// <summary>
        /// Gets the Item collection for this Group.
        /// </summary>
        [Category("Group Collections")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        [Description("Gets the Item collection for this Group.")]
        public override ItemCollection Items => _items ?? (_items = new ItemCollection(this));


        /// <summary>
        /// Serializes this Group.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Label", _label);
            info.AddValue("Description", _description);
            info.AddValue("Active", _active);
            info.AddValue("UpdateRate", _updateRate);
            info.AddValue("Tag", _tag);

            Int32 x = 0;
            foreach (Item m in Items)
            {
                if (m != null)
                {
                    info.AddValue("_item" + x.ToString(), m, typeof(Item));
                    x++;
                }
            }

            // The count matches the number of "_item" keys written; null items are skipped.
            info.AddValue("_itemCount", x);
        }
    }
}
