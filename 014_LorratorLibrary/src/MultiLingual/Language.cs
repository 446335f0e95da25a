namespace Lorrator.Library.MultiLingual
{
    /// <summary>
    /// A language the user can pick: its own name and its ISO code (the language file's name).
    /// </summary>
    public class Language
    {
        public string Translation { get; set; }

        public string ISO { get; set; }
    }
}
