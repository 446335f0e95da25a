/*
 * Declares one call asking an implementer to connect to a given IP endpoint.
 */
using System.Net;

namespace Lorrator.LPAStatus.StatusCommsProcessor.Interfaces
{
	internal interface IStatusCommsTalker
	{
		void Connect(IPEndPoint endPoint);
	}
}
