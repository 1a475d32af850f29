using System.Security.Cryptography;

namespace JaltaTec.EvtaVel.AB.Legacy.Net
{
public class UnsolicitedMessageReceivedEventArgs : System.EventArgs
{
	private string essIPSender;

	private string essIPLocal;

	private string essHwTagName;

	private int essElements;

	private JaltaTec.EvtaVel.AB.Protocol.PCCC.DataType.FileType essHWTagType;

	private System.Type essDotNetType;

	private System.DateTime essTimestamp;

	private UnsolicitedMessage.MessageType essMsgType;

	private byte[] esslevBlob;

	/// <summary>
	/// IP of the unsolicited message sender.
	/// </summary>
	public string IPSender
	{
		get
		{
			return essIPSender;
		}
		internal set
		{
			essIPSender = value;
		}
	}

	/// <summary>
	/// IP address of the local machine.
	/// </summary>
	public string IPLocal
	{
		get
		{
			return essIPLocal;
		}
		internal set
		{
			essIPLocal = value;
		}
	}

	/// <summary>
	/// Data file for the device being read.
	/// </summary>
	public string HwTagName
	{
		get
		{
			return essHwTagName;
		}
		internal set
		{
			essHwTagName = value;
		}
	}

	/// <summary>
	/// Number of elements being read.
	/// </summary>
	public int Elements
	{
		get
		{
			return essElements;
		}
		internal set
		{
			essElements = value;
		}
	}

	/// <summary>
	/// Type of the file being read.
	/// </summary>
	public JaltaTec.EvtaVel.AB.Protocol.PCCC.DataType.FileType HWTagType
	{
		get
		{
			return essHWTagType;
		}
		internal set
		{
			essHWTagType = value;
		}
	}

	/// <summary>
	/// Type of the value being read.
	/// </summary>
	public System.Type DotNetType
	{
		get
		{
			return essDotNetType;
		}
		internal set
		{
			essDotNetType = value;
		}
	}

	/// <summary>
	/// Timestamp of the when the packet arrived.
	/// </summary>
	public System.DateTime Timestamp
	{
		get
		{
			return essTimestamp;
		}
		internal set
		{
			essTimestamp = value;
		}
	}

	/// <summary>
	/// Type of the detected message structure.
	/// </summary>
	public UnsolicitedMessage.MessageType MsgType
	{
		get
		{
			return essMsgType;
		}
		internal set
		{
			essMsgType = value;
		}
	}

	internal UnsolicitedMessageReceivedEventArgs(string ip, string localip, string tag, int elements, JaltaTec.EvtaVel.AB.Protocol.PCCC.DataType.FileType filetype, System.Type dotnettype, System.DateTime ts, UnsolicitedMessage.MessageType msgtype, byte[] cm)
	{
		essIPSender = ip;
		essIPLocal = localip;
		essHwTagName = tag;
		essElements = elements;
		essHWTagType = filetype;
		essDotNetType = dotnettype;
		essTimestamp = ts;
		essMsgType = msgtype;
		if (cm != null)
		{
			// The blob is copied so later changes to the caller's array do not reach the event; a
			// null cm leaves the blob null.
			esslevBlob = new byte[cm.Length];
			System.Buffer.BlockCopy(cm, 0, esslevBlob, 0, cm.Length);
		}
	}

	/// <summary>
	/// Creates one instance of <typeparamref name="T"/> per element from the message contents.
	/// </summary>
	/// <typeparam name="T">Type created for each element.</typeparam>
	/// <returns>Read-only list of <see cref="P:Elements"/> instances of <typeparamref name="T"/>.</returns>
	/// <exception cref="T:System.InvalidOperationException"><see cref="P:DotNetType"/> is not <see cref="T:System.Object"/>.</exception>
	public System.Collections.Generic.IList<T> GetStructuredValues<T>()
	{
		// Structured values are built only from raw messages, whose DotNetType is object.
		if (DotNetType != typeof(object))
		{
			throw new System.InvalidOperationException(ResourceStrings2.Lookup(77761));
		}
		System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>(essElements);
		for (int i = 0; i < essElements; i++)
		{
			// T needs a non-public instance constructor taking (byte[], int, int, Model); each
			// element gets offset 0 and its own index i, and the model is PLC5 only for
			// PCCC_PLC5_TYPED_WRITE, otherwise SLC500.
			list.Add((T)System.Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[4]
			{
				esslevBlob,
				0,
				i,
				(MsgType == UnsolicitedMessage.MessageType.PCCC_PLC5_TYPED_WRITE) ? Model.PLC5 : Model.SLC500
			}, null));
		}
		// The list is wrapped so callers cannot add or remove elements.
		return list.AsReadOnly();
	}

	/// <summary>
	/// Accesses the contents of the message.
	/// </summary>
	/// <remarks>
	/// If <see cref="P:DotNetType"/> is <see cref="T:System.Object"/>, the list holds the raw bytes;
	/// otherwise it holds <see cref="P:Elements"/> values of <see cref="P:DotNetType"/>.
	/// </remarks>
	/// <returns>An <see cref="T:System.Collections.IList"/> with the message contents</returns>
	public System.Collections.IList GetValues()
	{
		System.Array array;
		if (DotNetType == typeof(object))
		{
			array = System.Array.CreateInstance(typeof(byte), esslevBlob.Length);
		}
		else
		{
			// A typed array is sized by Elements, not by the blob length.
			array = System.Array.CreateInstance(DotNetType, essElements);
		}
		// BlockCopy copies every blob byte, so a typed array must hold at least as many bytes as
		// the blob; for example, 3 Int16 elements give 6 bytes, and a longer blob throws
		// ArgumentException.
		System.Buffer.BlockCopy(esslevBlob, 0, array, 0, esslevBlob.Length);
		return array;
	}

	public class ReadOnlyCollection : System.Collections.ReadOnlyCollectionBase
	{
		public ReadOnlyCollection()
		{
		}

		internal ReadOnlyCollection(System.Collections.IList items)
		{
			// The items are copied into the inner list, so later changes to the source list are
			// not seen.
			InnerList.AddRange(items);
		}

		public object this[int index]
		{
			get
			{
				return InnerList[index];
			}
		}
	}
}

public class UnsolicitedMessageErrorEventArgs : System.EventArgs
{
	private string essIPSender;

	private string essIPLocal;

	private System.DateTime essTimestamp;

	private string essMessage;

	/// <summary>
	/// IP of the unsolicited message sender.
	/// </summary>
	public string IPSender
	{
		get
		{
			return essIPSender;
		}
		internal set
		{
			essIPSender = value;
		}
	}

	/// <summary>
	/// IP address of the local machine.
	/// </summary>
	public string IPLocal
	{
		get
		{
			return essIPLocal;
		}
		internal set
		{
			essIPLocal = value;
		}
	}

	public System.DateTime Timestamp
	{
		get
		{
			return essTimestamp;
		}
		internal set
		{
			essTimestamp = value;
		}
	}

	public string Message
	{
		get
		{
			return essMessage;
		}
		internal set
		{
			essMessage = value;
		}
	}

	internal UnsolicitedMessageErrorEventArgs(string ip, string localip, System.DateTime ts, string message)
	{
		essIPSender = ip;
		essIPLocal = localip;
		essTimestamp = ts;
		essMessage = message;
	}
}
}
