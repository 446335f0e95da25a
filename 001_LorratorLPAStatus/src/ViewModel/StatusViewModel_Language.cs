/*
 * Default display strings for the status view model, each wrapped as an MLString: the name shown
 * for an unknown server, and the server, message server and message client labels.
 */
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAStatus.ViewModel
{
    [MLClassAttribute]
    public class StatusViewModel_Language
    {
        public StatusViewModel_Language()
        {
        }

        internal static readonly MLString UnknownServerName = new MLString("Unknown");

        internal static readonly MLString ServerLabelText = new MLString("Server");

        internal static readonly MLString MessageServerLabelText = new MLString("Message Server");

        internal static readonly MLString MessageClientLabelText = new MLString("Message Client");
    }
}
