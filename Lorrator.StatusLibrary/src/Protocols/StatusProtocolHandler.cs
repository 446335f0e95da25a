namespace Lorrator.StatusLibrary.Protocols
{
	using System;
	using System.Globalization;
	using System.Text;
	using ALRITRA.Library.Helpers;
	using ALRITRA.Library.ProtocolHandlers;

	/// <summary>
	/// Frames the objects sent between the status server and its clients. The body is the type
	/// name's length as four digits, then the type name, then the object as XML; for type "A.B"
	/// the body is "0003A.B&lt;xml...&gt;". ReceivedData is the object read back, which must be a
	/// type of this assembly.
	/// </summary>
	public class StatusProtocolHandler : ASCIILengthPrefixXMLProtocolHandler
	{
		private const int TypeLengthDigits = 4;

		private object receivedData;

		public StatusProtocolHandler() : base(8)
		{
		}

		public override object ReceivedData
		{
			get { return receivedData; }
			protected set { receivedData = value; }
		}

		protected override byte[] CreateBody(object obj)
		{
			string typeName = obj.GetType().FullName;
			string body = string.Format(CultureInfo.InvariantCulture, "{0:D4}{1}{2}", typeName.Length, typeName, XmlHelper.ToString(obj));
			return Encoding.UTF8.GetBytes(body);
		}

		public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
		{
			bool complete = base.ReceiveComplete(bytesReceived, socket, callback, socketState);
			if (complete)
			{
				string data = (string)base.ReceivedData;
				if (data.Length < TypeLengthDigits)
				{
					throw new FormatException("Invalid status message");
				}
				int typeLength = int.Parse(data.Substring(0, TypeLengthDigits), NumberStyles.None, CultureInfo.InvariantCulture);
				if (typeLength > data.Length - TypeLengthDigits)
				{
					throw new FormatException("Invalid status message type length");
				}
				Type type = MessageType(data.Substring(TypeLengthDigits, typeLength));
				receivedData = XmlHelper.FromString(data.Substring(TypeLengthDigits + typeLength), type);
			}
			return complete;
		}

		/// <summary>
		/// Only non-generic, non-array types defined in this assembly are accepted; anything else
		/// is rejected before XML deserialisation.
		/// </summary>
		private static Type MessageType(string typeName)
		{
			Type type = typeof(StatusProtocolHandler).Assembly.GetType(typeName, false);
			if (type == null || type.HasElementType || type.IsGenericType || type.Assembly != typeof(StatusProtocolHandler).Assembly)
			{
				throw new FormatException("Unknown status message type");
			}
			return type;
		}
	}
}
