namespace Lorrator.Library.DataEntities.Messages.MODBus
{
    /// <summary>
    /// Carries no data; only its type matters.
    /// </summary>
    public class MODBusDatabaseAvailable
    {
        // deliberately left blank 
    }
}
