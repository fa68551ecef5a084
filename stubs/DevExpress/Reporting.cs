// Stand-in for DevExpress XtraReports (DevExpress.XtraReports.UI, .Parameters, DevExpress.XtraPrinting,
// DevExpress.DataAccess.Native): the report renderer that can't be had here. It loads the REPX
// (XML) layout subset the program uses (name, data member, scripts source, parameters, calculated
// fields and the data bindings of controls), binds a data source, and instead of rendering it
// "prints" what would be printed (report name, parameters, bound data rows) to a text file in a
// spool folder named after the printer, or exports the same lines as a plain PDF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports
{
    [AttributeUsage(AttributeTargets.Class)]
    public class XRDesignerAttribute : Attribute
    {
        public XRDesignerAttribute(string designerTypeName)
        {
            DesignerTypeName = designerTypeName;
        }

        public string DesignerTypeName { get; }
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public Type Type { get; set; } = typeof(string);
    }

    public class ParameterCollection : Collection<Parameter>
    {
    }
}

namespace DevExpress.XtraReports.UI.Crosstab
{
}

namespace DevExpress.DataAccess.Native
{
    public static class XmlHelperBase
    {
        public static void AddAttribute(XElement element, string value, string name)
        {
            element.Add(new XAttribute(name, value));
        }
    }
}

namespace DevExpress.XtraPrinting
{
    public class PrintDocumentEventArgs : EventArgs
    {
        public PrintDocumentEventArgs(PrintDocument printDocument)
        {
            PrintDocument = printDocument;
        }

        public PrintDocument PrintDocument { get; }
    }

    public delegate void PrintDocumentEventHandler(object sender, PrintDocumentEventArgs e);

    public class PrintingSystem
    {
        /// <summary>Folder under which each printer gets its spool folder.</summary>
        public static string SpoolFolder { get; set; } =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Spool");

        /// <summary>
        /// Kept but never read in this stub; in XtraReports this setting decides whether a print
        /// status dialog is shown while the document prints.
        /// </summary>
        public bool ShowPrintStatusDialog { get; set; } = true;

        public event PrintDocumentEventHandler StartPrint;

        internal short RaiseStartPrint(string printerName)
        {
            if (StartPrint == null) return 1;
            // the printer is the spool folder: Mono's PrinterSettings.PrinterName looks the name up
            // among the system's (CUPS) printers and fails on one it lacks
            var document = new PrintDocument();
            StartPrint(this, new PrintDocumentEventArgs(document));
            return document.PrinterSettings.Copies;
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    public enum FieldType
    {
        None,
        String,
        DateTime,
        TimeSpan,
        Byte,
        Int16,
        Int32,
        Float,
        Double,
        Decimal,
        Boolean,
        Guid
    }

    public class CalculatedFieldScripts
    {
        public string OnGetValue { get; set; }
    }

    public class CalculatedField
    {
        public string Name { get; set; }
        public FieldType FieldType { get; set; }
        public string DataMember { get; set; }
        public string DisplayName { get; set; }
        public string Expression { get; set; }
        public CalculatedFieldScripts Scripts { get; } = new CalculatedFieldScripts();
    }

    public class CalculatedFieldCollection : Collection<CalculatedField>
    {
    }

    public class XRBinding
    {
        public string PropertyName { get; set; }
        public string DataMember { get; set; }
    }

    public class ExpressionBinding
    {
        public string PropertyName { get; set; }
        public string Expression { get; set; }
    }

    public class XRControl
    {
        public string Name { get; set; }
        public List<XRBinding> DataBindings { get; } = new List<XRBinding>();
        public List<ExpressionBinding> ExpressionBindings { get; } = new List<ExpressionBinding>();

        public virtual XtraReportBase Report { get; internal set; }

        public XtraReport RootReport
        {
            get
            {
                var report = Report;
                while (report?.Report != null) report = report.Report;
                return report as XtraReport;
            }
        }

        protected virtual void OnBeforePrint(PrintEventArgs e)
        {
        }

        internal void RaiseBeforePrint()
        {
            OnBeforePrint(new PrintEventArgs());
        }

        /// <summary>The data source the control is bound through: that of its report.</summary>
        protected static object GetDataSource(XRControl control)
        {
            return control.Report?.DataSource;
        }
    }

    public class XRSubreport : XRControl
    {
        public XtraReport ReportSource { get; set; }
    }

    public class XtraReportBase : XRControl
    {
        public object DataSource { get; set; }
        public string DataMember { get; set; } = "";
    }

    public class XtraReport : XtraReportBase, IDisposable
    {
        private readonly List<XRControl> _controls = new List<XRControl>();

        /// <summary>
        /// Does nothing in this stub, whereas the library's XtraReport releases its printing system
        /// and other components when disposed.
        /// </summary>
        public void Dispose()
        {
        }

        public ParameterCollection Parameters { get; } = new ParameterCollection();
        public CalculatedFieldCollection CalculatedFields { get; } = new CalculatedFieldCollection();
        public string ScriptsSource { get; set; } = "";
        public PrintingSystem PrintingSystem { get; } = new PrintingSystem();

        public IEnumerable<T> AllControls<T>() where T : XRControl
        {
            return _controls.OfType<T>();
        }

        public void LoadLayout(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null) throw new InvalidDataException("Pusty układ raportu");
            Name = (string) root.Attribute("Name") ?? Name;
            DataMember = (string) root.Attribute("DataMember") ?? "";
            ScriptsSource = (string) root.Attribute("ScriptsSource") ?? "";
            Parameters.Clear();
            foreach (var item in Items(root, "Parameters"))
            {
                var typeName = (string) item.Attribute("Type");
                var type = typeName == null ? typeof(string) : Type.GetType(typeName) ?? typeof(string);
                var valueInfo = (string) item.Attribute("ValueInfo");
                Parameters.Add(new Parameter
                {
                    Name = (string) item.Attribute("Name"),
                    Type = type,
                    Value = valueInfo == null || type == typeof(string)
                        ? valueInfo
                        : Convert.ChangeType(valueInfo, type, CultureInfo.InvariantCulture)
                });
            }
            CalculatedFields.Clear();
            foreach (var item in Items(root, "CalculatedFields"))
            {
                FieldType fieldType;
                Enum.TryParse((string) item.Attribute("FieldType") ?? "None", out fieldType);
                var field = new CalculatedField
                {
                    Name = (string) item.Attribute("Name"),
                    FieldType = fieldType,
                    DataMember = (string) item.Attribute("DataMember"),
                    DisplayName = (string) item.Attribute("DisplayName"),
                    Expression = (string) item.Attribute("Expression")
                };
                field.Scripts.OnGetValue = (string) item.Element("Scripts")?.Attribute("OnGetValue");
                CalculatedFields.Add(field);
            }
            _controls.Clear();
            foreach (var element in root.Descendants("Controls").SelectMany(c => c.Elements()))
            {
                var controlType = (string) element.Attribute("ControlType") ?? "";
                var control = controlType.EndsWith("XRSubreport") ? new XRSubreport() : new XRControl();
                control.Name = (string) element.Attribute("Name");
                control.Report = this;
                foreach (var binding in Items(element, "DataBindings"))
                    control.DataBindings.Add(new XRBinding
                    {
                        PropertyName = (string) binding.Attribute("PropertyName"),
                        DataMember = (string) binding.Attribute("DataMember") ?? ""
                    });
                foreach (var binding in Items(element, "ExpressionBindings"))
                    control.ExpressionBindings.Add(new ExpressionBinding
                    {
                        PropertyName = (string) binding.Attribute("PropertyName"),
                        Expression = (string) binding.Attribute("Expression") ?? ""
                    });
                _controls.Add(control);
            }
        }

        private static IEnumerable<XElement> Items(XElement parent, string collection)
        {
            var element = parent.Element(collection);
            return element == null ? Enumerable.Empty<XElement>() : element.Elements();
        }

        public void ExportToPdf(Stream stream)
        {
            PdfWriter.Write(stream, CreateDocument(null, 1));
        }

        /// <summary>The lines that stand for the printed document.</summary>
        internal List<string> CreateDocument(string printerName, int copies)
        {
            foreach (var control in _controls) control.RaiseBeforePrint();
            var lines = new List<string> {"Raport: " + Name};
            if (printerName != null) lines.Add("Drukarka: " + printerName);
            if (copies != 1) lines.Add("Kopie: " + copies);
            foreach (var parameter in Parameters)
                lines.Add("Parametr " + parameter.Name + " = " + Format(parameter.Value));
            var rowNumber = 0;
            foreach (var row in GetRows())
            {
                rowNumber++;
                lines.Add("Wiersz " + rowNumber + ": " + string.Join("; ", GetFields(row).Select(f => f.Key + " = " + Format(f.Value))));
            }
            return lines;
        }

        private IEnumerable<object> GetRows()
        {
            var dataSet = DataSource as DataSet;
            if (dataSet != null)
            {
                var table = string.IsNullOrEmpty(DataMember) ? dataSet.Tables.Cast<DataTable>().FirstOrDefault() : dataSet.Tables[DataMember];
                return table == null ? Enumerable.Empty<object>() : table.DefaultView.Cast<object>();
            }
            var dataTable = DataSource as DataTable;
            if (dataTable != null) return dataTable.DefaultView.Cast<object>();
            if (DataSource == null) return Enumerable.Empty<object>();
            if (DataSource is IEnumerable && !(DataSource is string)) return ((IEnumerable) DataSource).Cast<object>();
            return new[] {DataSource};
        }

        private IEnumerable<KeyValuePair<string, object>> GetFields(object row)
        {
            var properties = TypeDescriptor.GetProperties(row);
            var bound = false;
            foreach (var control in _controls)
            {
                foreach (var binding in control.DataBindings.Where(b => !string.IsNullOrEmpty(b.DataMember)))
                {
                    bound = true;
                    var path = binding.DataMember;
                    if (!string.IsNullOrEmpty(DataMember) && path.StartsWith(DataMember + "."))
                        path = path.Substring(DataMember.Length + 1);
                    yield return new KeyValuePair<string, object>(path, new ExpressionEvaluator(properties, "[" + path + "]").Evaluate(row));
                }
                foreach (var binding in control.ExpressionBindings.Where(b => !string.IsNullOrEmpty(b.Expression)))
                {
                    bound = true;
                    yield return new KeyValuePair<string, object>(binding.Expression, new ExpressionEvaluator(properties, binding.Expression).Evaluate(row));
                }
            }
            if (bound) yield break;
            foreach (PropertyDescriptor property in properties)
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                    yield return new KeyValuePair<string, object>(property.Name, property.GetValue(row));
            }
        }

        private static string Format(object value)
        {
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class ReportPrintTool : IDisposable
    {
        private readonly XtraReport _report;

        public void Dispose()
        {
        }

        public ReportPrintTool(XtraReport report)
        {
            _report = report;
        }

        public void Print()
        {
            // The library prints to the system's default printer when no printer is named; this
            // stub instead spools to a folder literally named Default under SpoolFolder.
            Print("Default");
        }

        /// <summary>Spools the document to SpoolFolder/printerName/&lt;report&gt;_&lt;time&gt;.txt.</summary>
        public void Print(string printerName)
        {
            var copies = _report.PrintingSystem.RaiseStartPrint(printerName);
            var folder = Path.Combine(PrintingSystem.SpoolFolder, printerName);
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, (_report.Name ?? "Report") + "_" +
                                            DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff") + ".txt");
            File.WriteAllLines(file, _report.CreateDocument(printerName, copies), Encoding.UTF8);
        }
    }

    /// <summary>Writes lines of text as a plain PDF 1.4 (Helvetica, A4, 60 lines a page).</summary>
    internal static class PdfWriter
    {
        public static void Write(Stream stream, IList<string> lines)
        {
            var pages = new List<IList<string>>();
            for (var i = 0; i < lines.Count || i == 0; i += 60) pages.Add(lines.Skip(i).Take(60).ToList());
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, n) => (4 + 2 * n) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            for (var n = 0; n < pages.Count; n++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 40 800 Td 13 TL\n");
                foreach (var line in pages[n]) content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * n) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            var encoding = Encoding.GetEncoding(28591);
            var output = new MemoryStream();
            var offsets = new List<long>();
            Action<string> write = s =>
            {
                var bytes = encoding.GetBytes(s);
                output.Write(bytes, 0, bytes.Length);
            };
            write("%PDF-1.4\n");
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(output.Length);
                write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            var xref = output.Length;
            write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets) write(offset.ToString("0000000000") + " 00000 n \n");
            write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            output.Position = 0;
            output.CopyTo(stream);
        }

        private static string Escape(string line)
        {
            var plain = new StringBuilder();
            foreach (var c in line.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                var ch = c == 'ł' ? 'l' : c == 'Ł' ? 'L' : c;
                if (ch == '(' || ch == ')' || ch == '\\') plain.Append('\\');
                plain.Append(ch > 255 ? '?' : ch);
            }
            return plain.ToString();
        }
    }
}
