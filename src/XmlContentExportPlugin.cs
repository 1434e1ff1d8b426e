/*
 * The plug-in class that the host calls: it gives the host the plug-in's info and icons, creates
 * the settings model and the settings screen's view model, and runs the export from the chosen
 * settings.
 */
using Elravo.ModelFramework.Utils;
using Elravo.Reporting.Shared;
using Elravo.Reporting.Shared.ViewModels;
using Elravo.Reporting.XmlContentExport.Properties;
using Elravo.Reporting.XmlContentExport.ViewModels;

namespace Elravo.Reporting.XmlContentExport
{
    public class XmlContentExportPlugin : IReportPlugin
    {
        public ReportPluginInfo Info { get; } = new ReportPluginInfo
        {
            CaptionLid = "Elravo.Export.Xml.Title.Caption",
            DescriptionLid = "Elravo.Export.Xml.Title.Description",
            SmallIcon = Resources.ExportToXML_16x16,
            LargeIcon = Resources.ExportToXML_32x32,
        };

        public ReportSettingsModel CreateSettingsModel()
        {
            return new XmlReportSettingsModel();
        }

        public ReportSettingsViewModel CreateSettingsViewModel(ReportSettingsModel aModel)
        {
            return new XmlContentSettingsViewModel(Info, (XmlReportSettingsModel)aModel);
        }

        /// <summary>
        /// Exports the model checked in the picker to the view model's file.
        /// </summary>
        public bool Export(ReportSettingsViewModel aViewModel, ProgressSegment aProgress)
        {
            var lSettings = (XmlReportSettingsModel)aViewModel.Model;
            var lExport = new XmlExport(aViewModel.ModelPicker.CheckedModel)
            {
                FileName = aViewModel.Filename,
                ExportQueries = lSettings.ExportQueries,
                Settings = lSettings,
                Progress = aProgress,
            };
            return lExport.Execute();
        }
    }
}
