// Stands in for the report viewer, a renderer that no package registry serves. It renders no
// layout: RefreshReport shows the rows of the report's data set in a grid, one column per field.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        LocalReport localReport = new LocalReport();
        Control content;

        public LocalReport LocalReport
        {
            get { return localReport; }
        }

        /// <summary>
        /// Reads the report definition named by LocalReport.ReportEmbeddedResource from the entry
        /// assembly, takes its first data set and lists the rows of the data source of that name,
        /// each cell the property named by the field's DataField.
        /// </summary>
        public void RefreshReport()
        {
            Stream stream = Assembly.GetEntryAssembly().GetManifestResourceStream(localReport.ReportEmbeddedResource);

            if (stream == null)
            {
                Label label = new Label();

                label.Text = "The report definition '" + localReport.ReportEmbeddedResource + "' has not been found.";
                show(label);
                return;
            }

            XDocument doc;

            using (stream)
            {
                doc = XDocument.Load(stream);
            }

            XNamespace ns = doc.Root.Name.Namespace;
            XElement dataSet = doc.Root.Element(ns + "DataSets").Element(ns + "DataSet");
            string dataSetName = dataSet.Attribute("Name").Value;

            DataGridView grid = new DataGridView();
            List<string> dataFields = new List<string>();

            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

            foreach (XElement field in dataSet.Element(ns + "Fields").Elements(ns + "Field"))
            {
                string fieldName = field.Attribute("Name").Value;

                grid.Columns.Add(fieldName, fieldName);
                dataFields.Add(field.Element(ns + "DataField").Value);
            }

            foreach (ReportDataSource dataSource in localReport.DataSources)
            {
                if (dataSource.Name != dataSetName) continue;

                foreach (object item in (IEnumerable)dataSource.Value)
                {
                    object[] cells = new object[dataFields.Count];

                    for (int i = 0; i < dataFields.Count; i++)
                        cells[i] = item.GetType().GetProperty(dataFields[i]).GetValue(item);

                    grid.Rows.Add(cells);
                }
                break;
            }

            show(grid);
        }

        void show(Control control)
        {
            control.Dock = DockStyle.Fill;
            SuspendLayout();
            if (content != null)
            {
                Controls.Remove(content);
                content.Dispose();
            }
            content = control;
            Controls.Add(content);
            ResumeLayout();
        }
    }
}
