namespace ALRITRA.Library.Database
{
    /// <summary>
    /// A text value that is written to SQL as a Unicode literal (N'...'); a null TextString is
    /// written as NULL.
    /// </summary>
    public class NString
    {
        public NString()
        {
        }

        public NString(string textString)
        {
            TextString = textString;
        }

        public string TextString { get; set; }

        public override string ToString()
        {
            return TextString;
        }
    }
}
