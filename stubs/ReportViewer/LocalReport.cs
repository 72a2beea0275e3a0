namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        ReportDataSourceCollection dataSources = new ReportDataSourceCollection();
        string reportEmbeddedResource;

        public ReportDataSourceCollection DataSources
        {
            get { return dataSources; }
        }

        /// <summary>
        /// Manifest resource name of the report definition in the program's assembly, e.g.
        /// "DradaRel.ModbusMapReport.rdlc".
        /// </summary>
        public string ReportEmbeddedResource
        {
            get { return reportEmbeddedResource; }
            set { reportEmbeddedResource = value; }
        }
    }
}
