/*
 * Keeps the last message service connection state and passes each service status update on to the
 * status view model; when none is available, the update is dropped without error.
 */
using Lorrator.LPAStatus.ViewModel;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAStatus.DataModel
{
	public class MessageServiceStatusDataModel
	{
		internal MessageServiceStatus.MessageConnectionState MessageConnection { get; private set; }

		internal void MessageService(MessageServiceStatus.MessageConnectionState state)
		{
			if (MessageConnection != state)
			{
				MessageConnection = state;
			}
		}

		internal void Update(MessageServiceStatus messageServiceStatus)
		{
			StatusViewModel model = RetrieveViewModel.GetStatusViewModel();

			model?.UpdateMessageServiceStatus(messageServiceStatus);
		}
	}
}
