/*
 * Shows a parameter report in a hosted ReportViewer, using either the Modbus map layout or the
 * configuration layout. Each static entry point creates a new window and sets currentReport before
 * prepareReportAndShow runs. That method registers the shared BindingSource as the report's data
 * source and then calls refreshReportViewer. refreshReportViewer rebuilds the rows from
 * CXparams.ReportParamsList and hands them to the BindingSource. The group checkbox handlers
 * repeat that rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


using Microsoft.Reporting.WinForms;
using System.Windows.Markup;
using System.ComponentModel;

using System.Windows.Forms;


namespace DradaRel
{
	/// <summary>
	/// Interaction logic for ModbusMapWindow.xaml
	/// </summary>
	public partial class ModbusMapWindow : Window
	{
        /// <summary>
        /// Added to the report once as a data source; each refresh only replaces its DataSource
        /// list, so the viewer gets new rows without registering another data source.
        /// </summary>
        BindingSource source = new BindingSource();

        const string modbusMapReport = "DradaRel.ModbusMapReport.rdlc";
        const string configMapReport = "DradaRel.ParamsConfig.rdlc";

        /// <summary>
        /// Holds one of the two resource names above, and refreshReportViewer switches on it, so it
        /// must be set before prepareReportAndShow is called.
        /// </summary>
        string currentReport;

		public ModbusMapWindow()
		{
			this.InitializeComponent();
		}


        void prepareReportAndShow()
        {
            ReportDataSource datasource = new ReportDataSource();

            // The name must match the dataset name declared in the RDLC definition, or the report
            // cannot bind its rows.
            datasource.Name = "CXParam";
            datasource.Value = source;

            this.reportViewer.LocalReport.DataSources.Add(datasource);
            this.reportViewer.LocalReport.ReportEmbeddedResource = currentReport;
            refreshReportViewer();
            this.Show();

        }

        public static void ShowModbusMap ()
        {
            ModbusMapWindow w = new ModbusMapWindow();

            w.currentReport = modbusMapReport;
            w.prepareReportAndShow();
        }

        public static void ShowConfigMap()
        {
            ModbusMapWindow w = new ModbusMapWindow();

            w.currentReport = configMapReport;
            w.prepareReportAndShow();
        }

        void refreshReportViewer()
        {
            List<CXParam> paramsList = new List<CXParam>();

            // The list is refreshed before it is read; a report name matching neither case leaves
            // paramsList empty.
            CXparams.UpdateReportParamsList();
            switch(currentReport)
            {
                case modbusMapReport:
                    {
                        paramsList = CXparams.ReportParamsList.ToList<CXParam>();
                        break;
                    }
                case configMapReport:
                    {
                        foreach (CXParam par in CXparams.ReportParamsList)
                        {
                            // The configuration report keeps only parameters that have a value and
                            // are not read-only or NoConfig; for example, a read-only parameter is
                            // skipped even when it has a value.
                            if ((par.Value == null) || par.ReadOnly || par.NoConfig) continue;
                            paramsList.Add(par);
                        }
                        break;
                    }
            }
            ((ISupportInitialize)source).BeginInit();
            source.DataSource = paramsList;
            ((ISupportInitialize)source).EndInit();
            reportViewer.RefreshReport();
        }

        /// <summary>
        /// Checking or unchecking a group rebuilds the report rows through refreshReportViewer.
        /// </summary>
        private void GroupCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            refreshReportViewer();
        }

        private void GroupCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            refreshReportViewer();
        }

        private void SelectAll_Handler(object sender, RoutedEventArgs e)
        {
            // Passes true to mark every group for reporting; this handler does not itself call
            // refreshReportViewer.
            CXparams.SelectAllGroupsForReporting(true);
        }

        private void UnselectAll_Handler(object sender, RoutedEventArgs e)
        {
            CXparams.SelectAllGroupsForReporting(false);
        }

	}
}
