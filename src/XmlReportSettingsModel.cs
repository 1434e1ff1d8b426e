/*
 * The four options of the XML export, kept by the host with the plug-in's other settings.
 */
using Elravo.Reporting.Shared;

namespace Elravo.Reporting.XmlContentExport
{
    public class XmlReportSettingsModel : ReportSettingsModel
    {
        public bool ExportMarkup { get; set; }
        public bool ExportQueries { get; set; }
        public bool WriteNamespace { get; set; }
        public bool WriteAllVariables { get; set; }
    }
}
