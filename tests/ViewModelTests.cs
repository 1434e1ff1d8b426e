/*
 * Tests of the plug-in class and the settings screen's view model: the run through the view model,
 * the default output path, the options, the file-name check, the picker and its filter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Elravo.Api;
using Elravo.Editor.Tools;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;
using Elravo.Models;
using Elravo.Reporting.Shared.ViewModels;
using Elravo.Reporting.XmlContentExport.Example;
using Elravo.Reporting.XmlContentExport.ViewModels;
using Elravo.Utils;
using Elravo.Wpf.Framework.Dialogs;
using Elravo.Wpf.Framework.Dialogs.ModelPicker;
using Xunit;

namespace Elravo.Reporting.XmlContentExport.Tests
{
    public class ViewModelTests
    {
        private readonly string mPersonal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor resets, before every
        /// test, the process-wide state the tests touch: root models, current project, stored file
        /// names and the scripted dialog answer. Without it, a name stored by one test would become
        /// the next test's default path.
        /// </summary>
        public ViewModelTests()
        {
            RootModel.Instance.Children.Clear();
            UserSettingsStorage.Instance.CurrentProjectEntry = null;
            ReportSettingsViewModel.StoredFilenames.Clear();
            FileDialog.Answer = null;
        }

        /// <summary>
        /// Each call gives a fresh view model over an empty settings model, so the path tests below
        /// see only what earlier view models stored, not their own earlier setting.
        /// </summary>
        private static XmlContentSettingsViewModel NewViewModel()
        {
            return new XmlContentSettingsViewModel(new XmlContentExportPlugin().Info, new XmlReportSettingsModel());
        }

        [Fact]
        public void ThePluginRunThroughItsViewModelWritesTheChosenFile()
        {
            var lProject = ExampleProject.Build();
            RootModel.Instance.Children.Add(lProject);
            var lPlugin = new XmlContentExportPlugin();
            Assert.Equal(new Size(16, 16), lPlugin.Info.SmallIcon.Size);
            Assert.Equal(new Size(32, 32), lPlugin.Info.LargeIcon.Size);

            var lViewModel = (XmlContentSettingsViewModel)lPlugin.CreateSettingsViewModel(lPlugin.CreateSettingsModel());
            lViewModel.WriteAllVariables = true;
            // The scripted answer stands in for the user's choice. GetTempFileName creates the
            // file, so its folder exists and passes the path check.
            FileDialog.Answer = Path.GetTempFileName();
            lViewModel.ChooseCommand.Execute(null);
            Assert.Equal(FileDialog.Answer, lViewModel.Filename);

            Assert.True(lPlugin.Export(lViewModel, new ProgressSegment()));
            // The output is deleted before the asserts run, so a failing assert does not leave the
            // temp file behind.
            var lRoot = XDocument.Load(FileDialog.Answer).Root;
            File.Delete(FileDialog.Answer);
            // A true option is written as "1".
            Assert.Equal("1", lRoot.Element("Settings").Element("WriteAllVariables").Value);
            // Exactly one exported ProjectRoot must carry the project's long formatted id.
            Assert.Single(lRoot.Element("Content").Elements("ProjectRoot"), aNode => (string)aNode.Attribute("Id") == lProject.Id.GetFormattedLongId());
        }

        [Fact]
        public void TheDefaultOutputPathComesFromTheProjectOrTheStoredName()
        {
            // With no project and no stored name, the default is export.xml in the personal
            // folder.
            Assert.Equal(Path.Combine(mPersonal, "export.xml"), NewViewModel().Filename);

            // Cleared so that only the project's display name can decide the next default.
            ReportSettingsViewModel.StoredFilenames.Clear();
            UserSettingsStorage.Instance.CurrentProjectEntry = new ProjectEntry();
            UserSettingsStorage.Instance.CurrentProjectEntry.Manifest.MainProjectData.DisplayName = "My Story";
            Assert.Equal(Path.Combine(mPersonal, "My Story.xml"), NewViewModel().Filename);

            // Setting the name on a throwaway view model stores it, and the next one keeps the
            // folder but forces the extension: story.txt becomes story.xml.
            NewViewModel().Filename = Path.Combine(Path.GetTempPath(), "story.txt");
            Assert.Equal(Path.Combine(Path.GetTempPath(), "story.xml"), NewViewModel().Filename);

            // A folder that does not exist is dropped: story.txt under a missing folder falls back
            // to the personal folder as story.xml.
            NewViewModel().Filename = Path.Combine(Path.GetTempPath(), "no-such-folder", "story.txt");
            Assert.Equal(Path.Combine(mPersonal, "story.xml"), NewViewModel().Filename);

            NewViewModel().Filename = "story.txt";
            Assert.Equal(Path.Combine(mPersonal, "story.xml"), NewViewModel().Filename);
        }

        [Fact]
        public void AnOptionSetterWritesTheModelNotifiesAndMarksDirty()
        {
            var lViewModel = NewViewModel();
            var lChanged = new List<string>();
            lViewModel.PropertyChanged += (aSender, aArgs) => lChanged.Add(aArgs.PropertyName);
            Assert.False(lViewModel.IsDirty);

            lViewModel.ExportMarkup = true;

            Assert.True(((XmlReportSettingsModel)lViewModel.Model).ExportMarkup);
            // Exactly one notification, named after the option, is raised.
            Assert.Equal(new[] { "ExportMarkup" }, lChanged);
            Assert.True(lViewModel.IsDirty);
        }

        [Fact]
        public void AnInvalidPathGivesTheErrorId()
        {
            var lViewModel = NewViewModel();
            // An empty string, not null, means the default path has no error.
            Assert.Equal(string.Empty, lViewModel.FilenameError);

            lViewModel.Filename = Path.Combine(Path.GetTempPath(), "no-such-folder", "out.xml");
            // The view model returns the resource key itself, not translated text. A bare file
            // name without a folder fails the same way.
            Assert.Equal("Elravo.Editor.Export.Error.InvalidPath.Caption", lViewModel.FilenameError);
            lViewModel.Filename = "out.xml";
            Assert.Equal("Elravo.Editor.Export.Error.InvalidPath.Caption", lViewModel.FilenameError);
        }

        [Fact]
        public void ThePickerOffersOnlyProjectRootsAndStartsWithTheDefaultModelChecked()
        {
            var lFirst = new ProjectRoot();
            lFirst.AddChild(new ProjectRoot());
            // The list order is a folder first, then a project root holding a nested root, then a
            // second root.
            RootModel.Instance.Children.AddRange(new BaseModel[] { new Folder(), lFirst, new ProjectRoot() });

            var lPicker = (ModelPickerSingleViewModel)NewViewModel().ModelPicker;

            // The first top-level ProjectRoot is checked by default, skipping the folder.
            Assert.Same(lFirst, lPicker.CheckedModel);
            // Only the two top-level roots are offered, in list order. The nested root is absent
            // because the filter does not descend into a project root.
            Assert.Equal(RootModel.Instance.Children.Skip(1), lPicker.Available);
            // Search and alphabetical sorting are off, which keeps the root list's own order.
            Assert.False(lPicker.ShowSearch || lPicker.SortAlphabetical);
            var lFilter = new XmlExportModelFilter();
            Assert.False(lFilter.IsCheckable(new Folder()) || lFilter.IsDescendable(lFirst));
            Assert.True(lFilter.IsCheckable(lFirst));
        }
    }
}
