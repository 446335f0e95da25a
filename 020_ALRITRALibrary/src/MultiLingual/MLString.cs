namespace ALRITRA.Library.MultiLingual
{
    /// <summary>
    /// A text shown to the user: the English source text until MultiLingualController changes
    /// the language.
    /// </summary>
    public class MLString
    {
        public MLString(string text)
        {
            Source = text;
            Text = text;
        }

        internal string Source { get; }

        public string Text { get; internal set; }
    }
}
