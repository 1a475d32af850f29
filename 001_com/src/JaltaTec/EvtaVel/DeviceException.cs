using System;
using System.Security.Permissions;
using System.Diagnostics;

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// Summary description for DeviceException.
	/// </summary>
	[Serializable()]
	public sealed class DeviceException : System.ApplicationException
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DeviceEventArgs _errArgs;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DeviceEventArgs.Categories _category;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DeviceEventArgs.ErrorCodes _errorCode;
		private string _message;

		/// <summary>
		/// Copies category, code and message out of the event args, so the exception reports them
		/// even if the args object is later changed.
		/// </summary>
		internal DeviceException( DeviceEventArgs a ) : base()
		{
			_category = a.Category;
			// The raw code is cast to the ErrorCodes enum; a value with no matching member still
			// passes through as a plain number.
			_errorCode = (DeviceEventArgs.ErrorCodes)a.ErrorCode;
			_message = a.Message;
			_errArgs = a;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal DeviceEventArgs SourceArgs { get { return _errArgs; } }


		/// <summary>
		/// Gets the error code associated with this exception.
		/// </summary>
		public DeviceEventArgs.ErrorCodes ErrorCode { get { return _errorCode; } }

		/// <summary>
		/// Gets the category associated with this exception.
		/// </summary>
		public DeviceEventArgs.Categories Category{ get { return _category; } }

		/// <summary>
		/// Gets a message that describes this exception.
		/// </summary>
		public override string Message { get { return _message; } }
	}
}
