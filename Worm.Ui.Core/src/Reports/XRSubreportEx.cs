using System.Drawing.Printing;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using Worm.Ui.Core.Reports;

namespace Worm.Ui.Core.Reports
{
	/// <summary>
	/// Класс наследующийся от XRSubreport для корректного вывода подчинённого отчета
	/// </summary>
	[XRDesigner("Worm.Ui.Wpf.UiControls.UiReport.XRSubreportExDesigner")]
	public partial class XRSubreportEx:XRSubreport
	{
		private bool _useRootDataSource;

		/// <summary>
		/// Использовать источник данных от родительского отчета.
		/// </summary>
		public bool UseRootDataSource
		{
			get { return _useRootDataSource; }
			set { _useRootDataSource = value; }
		}

		/// <summary>
		/// Отчет, в котором вложен подчиненный отчет
		/// </summary>
		public override XtraReportBase Report
		{
			get { return base.Report as XtraReport; }
		}

		protected override void OnBeforePrint(PrintEventArgs e)
		{
			base.OnBeforePrint(e);
			if (ReportSource == null)
				return;

			ReportSource.DataSource = _useRootDataSource ? RootReport.DataSource : GetDataSource(this);
		}
	}
}
