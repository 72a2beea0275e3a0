using System.Collections.ObjectModel;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// Binds a data set of the report, by name, to the rows in Value (any IEnumerable).
    /// </summary>
    public class ReportDataSource
    {
        string name;
        object value;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }
}
