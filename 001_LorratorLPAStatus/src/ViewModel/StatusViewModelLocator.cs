/*
 * Holds the single StatusViewModel, created with the locator; both comms threads fetch it here to
 * register it as their connection listener.
 */
namespace Lorrator.LPAStatus.ViewModel
{
    public class StatusViewModelLocator
    {
        public StatusViewModel StatusViewModel 
        { 
            get 
            { 
                return statusViewModel; 
            } 
        }
        private StatusViewModel statusViewModel = new StatusViewModel();
    }
}
