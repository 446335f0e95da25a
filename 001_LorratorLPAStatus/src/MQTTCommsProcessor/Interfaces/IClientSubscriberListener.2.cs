namespace Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces
{
	internal interface IClientSubscriberListener
	{
		/// <summary>
		/// Receives the root followed by "#", e.g. "lpa/#".
		/// </summary>
		void Subscribe(string topic);
	}
}
