/*
 * Frames messages for the simulator link as a four-digit type-name length, then the full type
 * name, then the object's XML, and leaves the outer framing to the base class. On receipt it
 * splits those fields back out, resolves the type and deserialises the XML into ReceivedData. Only
 * types from this library's assembly or the core library assembly are accepted, and the same test
 * applies to array element types and generic arguments.
 */
namespace Lorrator.Library.Simulator.ProtocolHandlers
{
	using System;
	using System.Text;
	using ALRITRA.Library.Helpers;
	using ALRITRA.Library.ProtocolHandlers;
	using System.Xml.Serialization;

	public class SimulatorProtocolHandler : ASCIILengthPrefixXMLProtocolHandler
	{
		private object receivedData;
		public override object ReceivedData
		{
			get { return receivedData; }
			protected set { throw new NotImplementedException(); }
		}
		
		public SimulatorProtocolHandler() : base(5)
		{
		}

		protected override byte[] CreateBody(object obj)
		{

			string typeString = obj.GetType().ToString();

			// For example, a string object has the type name System.String, which is 13
			// characters, so the body starts with 0013System.String followed by its XML.
			string serialised = string.Format("{0:D4}{1}{2}", typeString.Length, typeString, XmlHelper.ToString(obj));

			return Encoding.UTF8.GetBytes(serialised);
		}

		public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback,
			object socketState)
		{
			bool status = base.ReceiveComplete(bytesReceived, socket, callback, socketState);
			if (status)
			{
				string data = base.ReceivedData as string;
				int classLength = int.Parse(data.Substring(0, 4));
				// Rejects a length that would run past the end of the data, before Substring can
				// throw.
				if (classLength < 0 || classLength > data.Length - 4)
				{
					throw new FormatException("Invalid message type length");
				}
				string fullClassName = data.Substring(4, classLength);
				string serialisedData = data.Substring(4+classLength);

				Type classType = ResolveMessageType(fullClassName);

				receivedData = XmlHelper.FromString(serialisedData, classType);
			}

			return status;
		}

		private static Type ResolveMessageType(string fullClassName)
		{
			Type classType = typeof(SimulatorProtocolHandler).Assembly.GetType(fullClassName, false)
				?? typeof(object).Assembly.GetType(fullClassName, false);

			if (classType == null || !IsKnownAssemblyType(classType))
			{
				throw new FormatException("Unknown message type");
			}

			return classType;
		}

		private static bool IsKnownAssemblyType(Type type)
		{
			if (type.HasElementType)
			{
				// Arrays and similar types are judged by their element type, so Foo[] passes only
				// if Foo does.
				return IsKnownAssemblyType(type.GetElementType());
			}

			if (type.Assembly != typeof(SimulatorProtocolHandler).Assembly && type.Assembly != typeof(object).Assembly)
			{
				return false;
			}

			foreach (Type argument in type.GetGenericArguments())
			{
				if (!IsKnownAssemblyType(argument))
				{
					return false;
				}
			}

			return true;
		}
	}
}
