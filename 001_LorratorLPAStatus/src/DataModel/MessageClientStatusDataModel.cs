/*
 * Keeps the last message client connection state and passes each client status update on to the
 * status view model; when none is available, the update is dropped.
 */
using Lorrator.LPAStatus.ViewModel;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAStatus.DataModel
{
	public class MessageClientStatusDataModel
	{
		internal MessageClientStatus.MessageConnectionState MessageConnection { get; private set; }

		internal void MessageClient(MessageClientStatus.MessageConnectionState state)
		{
			if (MessageConnection != state)
			{
				MessageConnection = state;
			}
		}

		internal void Update(MessageClientStatus messageClientStatus)
		{
			StatusViewModel model = RetrieveViewModel.GetStatusViewModel();

			model?.UpdateMessageClientStatus(messageClientStatus);
		}
	}
}
