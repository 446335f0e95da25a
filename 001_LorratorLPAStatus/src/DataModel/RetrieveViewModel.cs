/*
 * Gets the status view model from the global locator, or null when that locator is not a
 * StatusViewModelLocator; callers here all null-check it.
 */
using Lorrator.LPAStatus.ViewModel;
using Lorrator.Library.ViewModel;

namespace Lorrator.LPAStatus.DataModel
{
    class RetrieveViewModel
	{
		public static StatusViewModel GetStatusViewModel()
		{
			StatusViewModel statusViewModel = null;

			object vm = ViewModelLocator.Instance;

			if (vm is StatusViewModelLocator)
			{
				StatusViewModelLocator statusLocator = (StatusViewModelLocator)vm;

				statusViewModel = statusLocator.StatusViewModel;
			}

			return statusViewModel;
		}
	}
}
