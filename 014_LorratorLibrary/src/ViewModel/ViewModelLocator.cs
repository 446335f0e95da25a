/*
 * Holds one static object, which is null until a caller assigns it.
 */
namespace Lorrator.Library.ViewModel
{
	public class ViewModelLocator
	{
		public static object Instance {get; set;}
		
		static ViewModelLocator()
		{
			Instance = null;
		}
	}
}
