namespace ALRITRA.Library.Database
{
    /// <summary>
    /// A SQL variable; formatted as @VariableName.
    /// </summary>
    public class DatabaseVariable
    {
        public DatabaseVariable(string variableName)
        {
            VariableName = variableName;
        }

        public string VariableName { get; set; }
    }
}
