namespace ALRITRA.Library.Database
{
    /// <summary>
    /// Text that goes into the SQL as it is, without quoting (table and column names).
    /// </summary>
    public class VerbatimString
    {
        public VerbatimString(string textString)
        {
            TextString = textString;
        }

        public string TextString { get; set; }
    }
}
