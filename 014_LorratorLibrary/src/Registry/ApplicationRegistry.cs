namespace Lorrator.Library.Registry
{
	public class ApplicationRegistry
	{
		private static string application;
		public static string Application
		{
			get { return application; }
			// The value is stored with a "Lorrator\" prefix; once set, it is never null or empty,
			// even when set to null.
			set
			{
				application = $"Lorrator\\{value}";
			}
		}
	}
}
