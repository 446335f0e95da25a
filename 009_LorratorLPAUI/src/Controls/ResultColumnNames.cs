namespace Lorrator.LPAUI.Controls
{
    /// <summary>
    /// Column headings of a device's result list; the reference column only when required.
    /// </summary>
    public class ResultColumnNames
    {
        public ResultColumnNames(bool referenceRequired)
        {
        }
    }
}
