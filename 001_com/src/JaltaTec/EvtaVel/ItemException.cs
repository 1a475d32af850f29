using System;
using System.Security.Permissions;
using System.Diagnostics;

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// Summary description for ItemException.
	/// </summary>
	[Serializable()]
	public sealed class ItemException : ApplicationException
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _errorCode;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ItemEventArgs.Categories _category;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _message;

		/// <summary>
		/// Only category, code and message are kept; unlike DeviceException, the source args are
		/// not held.
		/// </summary>
		internal ItemException( ItemEventArgs a ) : base()
		{
			_category = a.Category;
			// The code stays a plain int because ItemEventArgs gives no enum for it.
			_errorCode = a.ErrorCode;
			_message = a.Message;
		}

		/// <summary>
		/// Gets the error code associated with this exception.
		/// </summary>
		public int ErrorCode { get { return _errorCode; } }

		/// <summary>
		/// Gets the category associated with this exception.
		/// </summary>
		public ItemEventArgs.Categories Category{ get { return _category; } }

		/// <summary>
		/// Gets a message that describes this exception.
		/// </summary>
		public override string Message { get { return _message; } }
	}
}
