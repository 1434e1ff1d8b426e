/*
 * View model for the XML export settings screen. It wraps an XmlReportSettingsModel and exposes
 * its four boolean options with change notification and dirty marking. It also wires a file-choose
 * command and a hierarchical single-selection model picker that starts with the default model
 * checked. On construction it derives an .xml output path from the current file name or the open
 * project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Elravo.Editor.Dialogs.ModelPicker;
using Elravo.Editor.Tools;
using Elravo.ModelFramework;
using Elravo.Reporting.Shared;
using Elravo.Reporting.Shared.ViewModels;
using Elravo.Tools.IDs;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;
using Elravo.Wpf.Framework.Commands;
using Elravo.Wpf.Framework.Dialogs.ModelPicker;

namespace Elravo.Reporting.XmlContentExport.ViewModels
{
    public class XmlContentSettingsViewModel : ReportSettingsViewModel
    {
        /// <summary>
        /// The file name is synchronized last, after the model, filter and command are in place.
        /// </summary>
        public XmlContentSettingsViewModel(ReportPluginInfo aInfo, XmlReportSettingsModel aModel) : base(aInfo)
        {
            Model = aModel;
            Filter = new XmlExportModelFilter();

            ChooseCommand = new DelegateCommand(OnChooseFileNameClicked);

            SynchronizeFileNameFromExportMethod();
        }

        /// <summary>
        /// Keeps the base name and folder of an existing Filename, but uses the personal documents
        /// folder when no name is set yet or its folder is relative or missing, and always appends
        /// .xml. For example, "C:\Out\story.txt" with an existing C:\Out becomes
        /// "C:\Out\story.xml".
        /// </summary>
        private void SynchronizeFileNameFromExportMethod()
        {
            string lDefaultFilename;
            string lOutputFolder;
            if (string.IsNullOrEmpty(Filename))
            {
                // Without a file name, the open project's display name (passed through ToFilename)
                // is the base name, and "export" is used when no project is open.
                lDefaultFilename = UserSettingsStorage.Instance.CurrentProjectEntry != null
                    ? UserSettingsStorage.Instance.CurrentProjectEntry.Manifest.MainProjectData.DisplayName.ToFilename()
                    : "export";
                // ReSharper disable once AssignNullToNotNullAttribute
                lOutputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                lDefaultFilename = Path.GetFileNameWithoutExtension(Filename);
                // ReSharper disable once AssignNullToNotNullAttribute
                lOutputFolder = Path.GetDirectoryName(Filename);
                // A bare name such as "story.txt" gives an empty folder, which is not rooted, so
                // it falls back to the documents folder.
                if (!Path.IsPathRooted(lOutputFolder) || !Directory.Exists(lOutputFolder))
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    lOutputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }

            // ReSharper disable once AssignNullToNotNullAttribute
            Filename = Path.Combine(lOutputFolder, lDefaultFilename + ".xml");
        }

        /// <summary>
        /// Bound to the button that runs OnChooseFileNameClicked.
        /// </summary>
        public ICommand ChooseCommand { get; private set; }

        #region Properties

        /// <summary>
        /// Localization ids used for the screen's title text.
        /// </summary>
        public string CaptionLid
        {
            get { return "Elravo.Export.Xml.Title.Caption"; }
        }

        public string DescriptionLid
        {
            get { return "Elravo.Export.Xml.Title.Description"; }
        }

        /// <summary>
        /// A new id is computed from the same constant GUID on every read.
        /// </summary>
        protected override ulong SettingsId 
        { 
            get { return InstanceIdManager.GetFixedId(new Guid("{7A8EBC57-EEB8-4050-B305-92E706DB4522}")); }
        }

        #region Chosen Options

        /// <summary>
        /// Each option setter below writes straight into the model, raises PropertyChanged under
        /// its own name and marks the settings dirty. The getters read the model, so the view model
        /// keeps no copy of its own.
        /// </summary>
        public bool ExportMarkup
        {
            get { return ((XmlReportSettingsModel)Model).ExportMarkup; }
            set
            {
                ((XmlReportSettingsModel)Model).ExportMarkup = value;
                RaisePropertyChanged("ExportMarkup");
                SetDirty();
            }
        }

        public bool ExportQueries
        {
            get { return ((XmlReportSettingsModel)Model).ExportQueries; }
            set
            {
                ((XmlReportSettingsModel)Model).ExportQueries = value;
                RaisePropertyChanged("ExportQueries");
                SetDirty();
            }
        }

        public bool WriteNamespace
        {
            get { return ((XmlReportSettingsModel)Model).WriteNamespace; }
            set
            {
                ((XmlReportSettingsModel)Model).WriteNamespace = value;
                RaisePropertyChanged("WriteNamespace");
                SetDirty();
            }
        }

        public bool WriteAllVariables
        {
            get { return ((XmlReportSettingsModel)Model).WriteAllVariables; }
            set
            {
                ((XmlReportSettingsModel)Model).WriteAllVariables = value;
                RaisePropertyChanged("WriteAllVariables");
                SetDirty();
            }
        }
        #endregion

        #endregion

        public override void OnChooseFileNameClicked(object aParameter)
        {
            // Opens file selection with a localized filter text and .xml as the default extension.
            SelectFile(null, ApplicationManifest.Instance.TextRepository.LocalizeStringNoFormat("Elravo.Export.Xml.ChooseOutputFile.Filter"), ".xml");
        }

        /// <summary>
        /// Ignores the current model and the selection passed in, and checks only the default model
        /// of RootModel.Instance.
        /// </summary>
        protected override void ResolveInitialSelection(BusinessModel aCurrentModel, List<BusinessModel> aSelectedModels, bool aRecursive)
        {
            mModelPicker.SetCheckedModels(new ulong[] { RootModel.Instance.DefaultModel().Id });
        }

        protected override string ValidateFileName(string aInput)
        {
            // An invalid or non-writable full path returns the localization id of an error
            // caption, and an empty string means the name is valid.
            return !aInput.IsValidWritableFullFileName() ? "Elravo.Editor.Export.Error.InvalidPath.Caption" : string.Empty;
        }

        protected override IModelPickerSingle CreateModelPicker(ObservableList<BusinessModel> aSelected, ObservableList<BusinessModel> aAvailable)
        {
            // The picker shows the tree in its original order, with no search box, no header and
            // sorting turned off.
            return new ModelPickerSingleViewModel(aSelected, aAvailable, false, true, delegate(ModelPickerSingleViewModel picker)
            {
                picker.ShowSearch = false;
                picker.ShowHeader = false;
                picker.IsHierarchical = true;
                picker.SortAlphabetical = false;
                picker.IsSortingEnabled = false;
            });
        }
    }
}
