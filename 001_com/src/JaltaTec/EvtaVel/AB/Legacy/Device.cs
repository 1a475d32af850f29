using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace JaltaTec.EvtaVel.AB.Legacy
{
	/// <summary>
	/// Represents an Allen-Bradley legacy PLC (PLC-5, SLC500, MicroLogix) reached through an
	/// AB.Legacy.Net.Channel. Its protocol members (simulation, routing) come with issue 6.
	/// </summary>
	[Serializable]
	[DesignTimeVisible(false)]
	public class Device : EvtaVel.Device, ISerializable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Model _model;

		public Device()
		{
			if (Description.Length == 0)
			{
				_description = this.GetType().ToString().Substring("JaltaTec.EvtaVel.AB.Legacy.".Length);
			}
		}

		public Device(string routePath) : this()
		{
			RoutePath = routePath;
		}

		public Device(string routePath, Model model) : this(routePath)
		{
			Model = model;
		}

		public Device(string routePath, int timeoutConnect, int timeoutTransaction) : this(routePath)
		{
			this.TimeoutConnect = timeoutConnect;
			this.TimeoutTransaction = timeoutTransaction;
		}

		public Device(string routePath, Model model, int timeoutConnect, int timeoutTransaction) : this(routePath, model)
		{
			this.TimeoutConnect = timeoutConnect;
			this.TimeoutTransaction = timeoutTransaction;
		}

		protected Device(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_model = (Model)info.GetValue("Model", typeof(Model));
		}

		/// <summary>
		/// Gets/Sets the processor model for this device
		/// </summary>
		[Category("Device Settings")]
		[DefaultValue(JaltaTec.EvtaVel.AB.Legacy.Model.PLC5)]
		[Description("Gets or sets the processor model represented by this device.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Model Model
		{
			get { return _model; }
			set { _model = value; }
		}

		internal protected override void SimRead(IList<EvtaVel.Item> items, IList<Result> results)
		{
			throw new NotSupportedException("AB.Legacy simulation comes with issue 6.");
		}

		internal protected override void SimWrite(IList<EvtaVel.Item> items, object[] values, IList<Result> results)
		{
			throw new NotSupportedException("AB.Legacy simulation comes with issue 6.");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Model", _model, typeof(Model));
		}
	}
}
