/*
 * Stand-in for the editor host: its reporting shell. The plug-in interface and its info, the
 * worker and filter interfaces, and the settings screen's view model base, which calls its
 * overrides as the settings screen would.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Elravo.Editor.Dialogs.ModelPicker;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;
using Elravo.Reporting.Shared.ViewModels;
using Elravo.Wpf.Framework.Dialogs;

namespace Elravo.Reporting.Shared
{
    public interface IModelFilter
    {
        bool IsExportable(BaseModel aModel);
        bool IsDescendable(BaseModel aModel);
        bool IsCheckable(BaseModel aModel);
    }

    public interface IReportWorker
    {
        bool Execute();
        void Cancel();
    }

    public interface IReportingPluginHandle
    {
    }

    public class ReportPluginInfo
    {
        public string CaptionLid { get; set; }
        public string DescriptionLid { get; set; }
        public Image SmallIcon { get; set; }
        public Image LargeIcon { get; set; }
    }

    public class ReportSettingsModel
    {
    }

    /// <summary>
    /// What the host calls on a report plug-in: its info, its settings and the export run.
    /// </summary>
    public interface IReportPlugin
    {
        ReportPluginInfo Info { get; }
        ReportSettingsModel CreateSettingsModel();
        ReportSettingsViewModel CreateSettingsViewModel(ReportSettingsModel aModel);
        bool Export(ReportSettingsViewModel aViewModel, ProgressSegment aProgress);
    }
}

namespace Elravo.Reporting.Shared.ViewModels
{
    public abstract class ReportSettingsViewModel : INotifyPropertyChanged
    {
        private string mFilename;
        protected IModelPickerSingle mModelPicker;

        protected ReportSettingsViewModel(ReportPluginInfo aInfo)
        {
            Info = aInfo;
            StoredFilenames.TryGetValue(SettingsId, out mFilename);
        }

        /// <summary>
        /// The last file name of each report's settings, by settings id, as the host remembers it.
        /// </summary>
        public static Dictionary<ulong, string> StoredFilenames { get; } = new Dictionary<ulong, string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ReportPluginInfo Info { get; private set; }

        public ReportSettingsModel Model { get; set; }

        public IModelFilter Filter { get; set; }

        public bool IsDirty { get; private set; }

        /// <summary>
        /// The answer of ValidateFileName for the current Filename; empty when it is valid.
        /// </summary>
        public string FilenameError { get; private set; }

        public string Filename
        {
            get { return mFilename; }
            set
            {
                mFilename = value;
                StoredFilenames[SettingsId] = value;
                FilenameError = ValidateFileName(value);
                RaisePropertyChanged("Filename");
            }
        }

        /// <summary>
        /// Made on first use from the models under the root that Filter lets through.
        /// </summary>
        public IModelPickerSingle ModelPicker
        {
            get
            {
                if (mModelPicker == null)
                {
                    var lAvailable = new ObservableList<BusinessModel>();
                    CollectModels(RootModel.Instance.Children, lAvailable);
                    var lSelected = new ObservableList<BusinessModel>();
                    mModelPicker = CreateModelPicker(lSelected, lAvailable);
                    ResolveInitialSelection(null, lSelected, false);
                }
                return mModelPicker;
            }
        }

        protected abstract ulong SettingsId { get; }

        public abstract void OnChooseFileNameClicked(object aParameter);

        protected abstract void ResolveInitialSelection(BusinessModel aCurrentModel, List<BusinessModel> aSelectedModels, bool aRecursive);

        protected abstract IModelPickerSingle CreateModelPicker(ObservableList<BusinessModel> aSelected, ObservableList<BusinessModel> aAvailable);

        protected virtual string ValidateFileName(string aInput)
        {
            return string.Empty;
        }

        protected void SetDirty()
        {
            IsDirty = true;
        }

        protected void RaisePropertyChanged(string aPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(aPropertyName));
        }

        /// <summary>
        /// Asks the file dialog and takes its answer as the new Filename.
        /// </summary>
        protected void SelectFile(string aTitle, string aFilter, string aDefaultExtension)
        {
            var lFile = FileDialog.ShowSave(aTitle, aFilter, aDefaultExtension);
            if (lFile != null)
                Filename = lFile;
        }

        private void CollectModels(IEnumerable<BaseModel> aModels, ObservableList<BusinessModel> aAvailable)
        {
            foreach (var lModel in aModels)
            {
                if (Filter.IsExportable(lModel) && lModel is BusinessModel)
                    aAvailable.Add((BusinessModel)lModel);
                var lHierarchical = lModel as HierarchicalModel;
                if (lHierarchical != null && Filter.IsDescendable(lModel))
                    CollectModels(lHierarchical.Children, aAvailable);
            }
        }
    }
}
