/*
 * Lets a received datagram travel through an IAsyncResult callback. It carries the UdpReceiveInfo
 * and the caller's state, and copies the wait handle and completion flags from the underlying
 * result. BaseUdpSocket's receive callback checks for this type.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace ALRITRA.Library.Sockets.Connectionless
{
	public class UdpReceivedPacket : IAsyncResult
	{
		public UdpReceivedPacket(UdpReceiveInfo info, object state, IAsyncResult callbackResult)
		{
			Info = info;
			AsyncState = state;
			AsyncWaitHandle = callbackResult.AsyncWaitHandle;
			CompletedSynchronously = callbackResult.CompletedSynchronously;
			IsCompleted = callbackResult.IsCompleted;
		}

		public UdpReceiveInfo Info { get; private set; }

		public object AsyncState { get; private set; }

		public WaitHandle AsyncWaitHandle { get; private set; }

		public bool CompletedSynchronously { get; private set; }

		public bool IsCompleted { get; private set; }
	}
}
