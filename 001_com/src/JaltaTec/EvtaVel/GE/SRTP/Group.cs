using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace JaltaTec.EvtaVel.GE.SRTP
{
	/// <summary>
	/// Serialization goes through GetObjectData and the protected constructor. Both use the same
	/// key names: "ItemCount" and "Item0", "Item1", and so on.
	/// </summary>
	[Serializable]
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	[Description("The Group class is used to logically group Items with a common update rate. The group's Active status can be used to enable/disable scanning of all items in the group.")]
	public class Group : EvtaVel.Group
	{
		public Group()
		{
			if (Description.Length == 0)
			{
				Description = GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
			}
		}

		public Group(bool active, int updateRate)
			: base(active, updateRate)
		{
			if (Description.Length == 0)
			{
				Description = GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.".Length);
			}
		}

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
			get { return _items ?? (_items = new ItemCollection(this)); }
		}

		#region Serialization Overrides
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Null entries are skipped without using up an index, so the keys stay consecutive.
			int cnt = 0;
			foreach (Item item in Items)
			{
				if (item == null) continue;
				info.AddValue("Item" + cnt, item, typeof(Item));
				++cnt;
			}
			info.AddValue("ItemCount", cnt);
		}
		#endregion
	}
}
