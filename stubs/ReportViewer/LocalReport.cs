// Stand-in for Microsoft's ReportViewer LocalReport renderer (a renderer not served here).
// Render reads the data sets of the .rdlc and writes each bound row as plain UTF-8 text, one line
// of tab-separated Field=value pairs per row, so the data handed to the report can be checked.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        private readonly ReportDataSourceCollection dataSources = new ReportDataSourceCollection();

        public LocalReport()
        {
        }

        public string ReportPath { get; set; }

        /// <summary>
        /// Stored only in this stub; the real LocalReport uses this flag to allow images from
        /// external locations in the report.
        /// </summary>
        public bool EnableExternalImages { get; set; }

        public ReportDataSourceCollection DataSources
        {
            get
            {
                return this.dataSources;
            }
        }

        /// <summary>
        /// format and deviceInfo are ignored here, and mimeType, encoding and fileNameExtension are
        /// fixed as text/plain, utf-8 and txt. The real LocalReport renders in the requested
        /// format, for example PDF, and sets these out values to match.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            if (string.IsNullOrEmpty(this.ReportPath) || !File.Exists(this.ReportPath))
            {
                throw new FileNotFoundException("The report definition was not found: '" + this.ReportPath + "'.", this.ReportPath);
            }
            XDocument definition = XDocument.Load(this.ReportPath);
            StringBuilder text = new StringBuilder();
            foreach (XElement dataSet in definition.Descendants().Where(e => e.Name.LocalName == "DataSet"))
            {
                string dataSetName = (string)dataSet.Attribute("Name");
                ReportDataSource source = this.dataSources.FirstOrDefault(s => s.Name == dataSetName);
                if (source == null)
                {
                    throw new InvalidOperationException("A data source instance has not been supplied for the data source '" + dataSetName + "'.");
                }
                text.Append(dataSetName).Append('\n');
                XElement[] fields = dataSet.Descendants().Where(e => e.Name.LocalName == "Field").ToArray();
                IEnumerable rows = source.Value as IEnumerable;
                if (rows == null)
                {
                    throw new InvalidOperationException("The data source '" + dataSetName + "' does not hold an IEnumerable of rows.");
                }
                foreach (object row in rows)
                {
                    string[] pairs = new string[fields.Length];
                    for (int i = 0; i < fields.Length; i++)
                    {
                        string fieldName = (string)fields[i].Attribute("Name");
                        XElement dataField = fields[i].Elements().FirstOrDefault(e => e.Name.LocalName == "DataField");
                        string propertyName = dataField == null ? fieldName : dataField.Value;
                        PropertyInfo property = row == null ? null : row.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                        if (property == null)
                        {
                            throw new InvalidOperationException("The data set '" + dataSetName + "' has no public property '" + propertyName + "' for field '" + fieldName + "'.");
                        }
                        string value = Convert.ToString(property.GetValue(row, null), CultureInfo.InvariantCulture);
                        pairs[i] = fieldName + "=" + Escape(value);
                    }
                    text.Append(string.Join("\t", pairs)).Append('\n');
                }
            }
            mimeType = "text/plain";
            encoding = "utf-8";
            fileNameExtension = "txt";
            streams = new string[0];
            warnings = new Warning[0];
            return new UTF8Encoding(false).GetBytes(text.ToString());
        }

        /// <summary>Keeps each row on one line: tabs and line breaks are written as \t, \r, \n.</summary>
        private static string Escape(string value)
        {
            return value.Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            this.Name = name;
            this.Value = dataSourceValue;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class Warning
    {
    }
}
