/*
 * Tests of the export job end to end (XmlExport with the converters, the registry and the
 * aggregators) on projects built on the host stand-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Elravo.Api;
using Elravo.Localization;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;
using Elravo.Models;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Notes;
using Elravo.Models.Scripting;
using Elravo.Reporting.XmlContentExport.Aggregators;
using Elravo.Reporting.XmlContentExport.Converters;
using Elravo.Reporting.XmlContentExport.Example;
using Elravo.Utils;
using Elravo.Utils.Manifests;
using Elravo.Wpf.Framework.Windows;
using Xunit;
using Color = Elravo.ModelFramework.Types.Color;

namespace Elravo.Reporting.XmlContentExport.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Command-line switch that adds enum technical names to the output; one test adds it and
        /// the constructor removes it again.
        /// </summary>
        private const string sEnumSwitch = "-xml.AddEnumTechName";

        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the static state that tests
        /// change: the message-box answer, interactive mode, the enum switch and the basic trait
        /// references.
        /// </summary>
        public ExportTests()
        {
            MessageBoxEx.Answer = null;
            ApplicationManifest.Instance.IsInteractive = true;
            CommandLineParams.Args.Remove(sEnumSwitch);
            TraitManager.Instance.BasicTraitsReferences.Clear();
        }

        /// <summary>
        /// Exports into memory with default settings unless some are given, checks that Execute
        /// reports success, and parses the UTF-8 bytes back into XML.
        /// </summary>
        private static XElement Export(BaseModel aRoot, XmlReportSettingsModel aSettings = null)
        {
            var lStream = new MemoryStream();
            var lExport = new XmlExport(aRoot) { ExportStream = lStream, Settings = aSettings ?? new XmlReportSettingsModel() };
            Assert.True(lExport.Execute());
            return XDocument.Parse(Encoding.UTF8.GetString(lStream.ToArray())).Root;
        }

        private static string Id(BaseModel aModel)
        {
            return aModel.Id.GetFormattedLongId();
        }

        /// <summary>
        /// Finds the one hierarchy node whose IdRef is the model's id and returns its children's
        /// IdRefs in order; Single throws if the model appears there zero times or more than once.
        /// </summary>
        private static IEnumerable<string> ChildRefs(XElement aHierarchy, BaseModel aModel)
        {
            var lNode = aHierarchy.Descendants().Single(aNode => (string)aNode.Attribute("IdRef") == Id(aModel));
            return lNode.Elements().Select(aNode => (string)aNode.Attribute("IdRef"));
        }

        [Fact]
        public void ExportToAFileWritesEveryConverterTheHierarchyAndTheErrors()
        {
            var lProject = ExampleProject.Build();
            var lIntro = (Document)lProject.Children[0].Children[0];
            var lHero = (DiagramItem)lIntro.Children[0];
            var lDoor = lIntro.Children[1];
            var lTown = lProject.Children[1];
            var lAsset = new Folder();
            // The preview image points at a folder that is not in the project tree, which later
            // gives the "referenced but not exported" error.
            lIntro.PreviewImageAsset = new ModelDependency(lIntro, lAsset.Id);
            var lGone = new Folder();
            // The connection's source points to an id removed from the repository, which gives the
            // broken-reference error.
            ModelRepository.Instance.Remove(lGone.Id);
            lIntro.AddChild(new Connection { Source = new ModelDependency(null, lGone.Id) });

            var lPath = Path.GetTempFileName();
            var lProgress = new ProgressSegment();
            var lExport = new XmlExport(lProject) { FileName = lPath, Settings = new XmlReportSettingsModel(), Progress = lProgress };
            Assert.True(lExport.Execute());
            var lRoot = XDocument.Load(lPath).Root;
            File.Delete(lPath);

            Assert.Equal(XNamespace.None, lRoot.Name.Namespace);
            // Without WriteNamespace the elements have no namespace, and these four sections come
            // in this order.
            Assert.Equal(new[] { "Settings", "Content", "Hierarchy", "ExportErrors" }, lRoot.Elements().Select(aElement => aElement.Name.LocalName));
            var lContent = lRoot.Element("Content");
            // Content is checked by the order in which each element kind first appears, with the
            // feature and trait overrides after all the others.
            Assert.Equal(new[] { "Connection", "DiagramItem", "Document", "Folder", "GlobalVariablesFolder", "Journey", "Location", "ProjectRoot", "FeatureOverride", "TraitOverride" },
                lContent.Elements().Select(aElement => aElement.Name.LocalName).Distinct());
            Assert.Equal(Id(lAsset), (string)lContent.Element("Document").Element("PreviewImage").Attribute("IdRef"));
            Assert.Equal("Once upon a time", lContent.Element("Document").Element("Text").Value);

            var lHierarchy = lRoot.Element("Hierarchy");
            // The hierarchy lists Door before Hero although Hero is the first child; Town's two
            // children also come in the reverse of their Children order.
            Assert.Equal(new[] { Id(lDoor), Id(lHero) }, ChildRefs(lHierarchy, lIntro));
            Assert.Equal(new[] { Id(lTown.Children[1]), Id(lTown.Children[0]) }, ChildRefs(lHierarchy, lTown));

            var lErrors = lRoot.Element("ExportErrors").Elements().ToList();
            Assert.All(lErrors, aError => Assert.Equal("Soft", (string)aError.Attribute("Severity")));
            Assert.Contains("has broken reference", lErrors[0].Value);
            // The broken reference is reported before the unexported one, so dead references are
            // checked after the content has been written.
            Assert.Equal(string.Format("Model {0} is referenced but not exported!", Id(lAsset)), lErrors[1].Value);

            // Progress text is prefixed with its level, and the summary counts the two soft errors
            // above.
            Assert.Equal("[Info] Scanning the project", lProgress.Lines[0]);
            Assert.Contains("[Info] Saving the export file", lProgress.Lines);
            Assert.Contains("[Warning] Export finished with 2 soft and 0 hard errors", lProgress.Lines);
            Assert.Equal(13, lProgress.MaxProgress);
            Assert.Equal(18, lProgress.Progress);
            // The feature aggregator keeps the users it found during the run, here only the hero.
            Assert.Equal(new[] { lHero }, FeatureAggregator.Instance.GetUsers(lHero.Features[0]));
        }

        [Fact]
        public void SettingsAndTheEnumSwitchChangeWhatIsWritten()
        {
            CommandLineParams.Args.Add(sEnumSwitch);
            // All four options are turned on together with the enum switch, and each one then
            // appears as "1" under Settings.
            var lRoot = Export(ExampleProject.Build(), new XmlReportSettingsModel { ExportMarkup = true, ExportQueries = true, WriteNamespace = true, WriteAllVariables = true });
            var lNamespace = lRoot.Name.Namespace;

            Assert.NotEqual(XNamespace.None, lNamespace);
            Assert.All(lRoot.Element(lNamespace + "Settings").Elements(), aOption => Assert.Equal("1", aOption.Value));
            var lContent = lRoot.Element(lNamespace + "Content");
            var lText = lContent.Element(lNamespace + "Document").Element(lNamespace + "Text");
            Assert.Equal("1", (string)lText.Attribute("HasMarkup"));
            // With markup export on, the text keeps its raw tags and is flagged with HasMarkup.
            Assert.Equal("<b>Once</b> upon a time", lText.Value);
            // With WriteAllVariables, GlobalVariable elements appear in Content, which they do not
            // with default settings.
            Assert.Equal("10", lContent.Element(lNamespace + "GlobalVariable").Element(lNamespace + "Value").Value);
            // The enum switch adds exactly one EnumName element in this project.
            Assert.Equal("Calm", lContent.Descendants(lNamespace + "EnumName").Single().Value);
        }

        [Fact]
        public void TraitValuesAreWrittenInTheFormOfTheirType()
        {
            var lProject = new ProjectRoot();
            var lItem = lProject.AddChild(ExampleProject.Item("Box", 0, 0));
            var lFeature = lItem.AddFeature(ExampleProject.Named(new FeatureOverride(), "Values"));
            var lText = new ElravoMultiLanguageText();
            lText.Strings.Add(ExampleProject.sEnglish, "Hi");
            // Each value is stored on its own trait, named after the value's type name (the list
            // becomes "List`1"), so each type's output form can be checked by name.
            var lValues = new object[] { "a&b", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), new Color(System.Drawing.Color.Blue), lText, new List<BaseModel> { lItem }, new Point() };
            foreach (var lValue in lValues)
            {
                lFeature.AddChild(ExampleProject.Named(new TraitOverride { Value = lValue }, lValue.GetType().Name));
            }
            // This feature is not under the project; it is exported only because its trait is
            // listed among the basic trait references.
            var lBasic = ExampleProject.Named(new FeatureOverride(), "Basic").AddChild(ExampleProject.Named(new TraitOverride { Value = 1.5 }, "Weight"));
            TraitManager.Instance.BasicTraitsReferences.Add(new ModelReference(lBasic.Id));

            var lRoot = Export(lProject);
            // Traits are keyed by technical name, and each trait's last child element is taken as
            // its value.
            var lTraits = lRoot.Element("Content").Elements("TraitOverride").ToDictionary(aTrait => aTrait.Element("TechnicalName").Value, aTrait => aTrait.Elements().Last());

            Assert.IsType<XCData>(lTraits["String"].FirstNode);
            Assert.Equal("a&b", lTraits["String"].Value);
            Assert.Equal("2026-01-02T03:04:05Z", lTraits["DateTime"].Value);
            // Blue is written with its alpha, FF, before the RGB value 0000FF.
            Assert.Equal("#FF0000FF", lTraits["Color"].Value);
            Assert.Equal("en-US", (string)lTraits["ElravoMultiLanguageText"].Element("LocalizedString").Attribute("Lang"));
            Assert.Equal(Id(lItem), (string)lTraits["List`1"].Element("Reference").Attribute("IdRef"));
            // A Point value is not written, so the last child is UsedBy, and a hard error names
            // the type.
            Assert.Equal("UsedBy", lTraits["Point"].Name.LocalName);
            Assert.Equal("1.5", lTraits["Weight"].Value);
            var lError = lRoot.Element("ExportErrors").Element("Error");
            Assert.Equal("Hard", (string)lError.Attribute("Severity"));
            Assert.Contains("unsupported type Point", lError.Value);
        }

        [Fact]
        public void WithoutATargetTheErrorIsLoggedWhenInteractiveAndThrownWhenNot()
        {
            var lProject = new ProjectRoot();
            var lProgress = new ProgressSegment();
            var lLogged = ApplicationManifest.GetLogger().Entries.Count;

            // With neither a file name nor a stream, Execute returns false, writes the error to
            // progress and adds one log entry.
            Assert.False(new XmlExport(lProject) { Settings = new XmlReportSettingsModel(), Progress = lProgress }.Execute());
            Assert.Equal("[Error] Unexpected error: Processing error, neither filename nor stream are set to write data to", lProgress.Lines.Last());
            Assert.Equal(lLogged + 1, ApplicationManifest.GetLogger().Entries.Count);

            // The folder does not exist, so the file cannot be written; the braces in the path
            // must survive in the message.
            var lUnwritable = Path.Combine(Path.GetTempPath(), "missing{draft}", "export.xml");
            Assert.False(new XmlExport(lProject) { FileName = lUnwritable, Settings = new XmlReportSettingsModel(), Progress = lProgress }.Execute());
            Assert.Contains("missing{draft}", lProgress.Lines.Last());

            // Outside interactive mode the same missing-target error is thrown instead of being
            // reported.
            ApplicationManifest.Instance.IsInteractive = false;
            Assert.Throws<ArgumentException>(() => new XmlExport(lProject) { Settings = new XmlReportSettingsModel() }.Execute());
        }

        [Fact]
        public void AModelReachedAgainThroughChildrenLeavesLaterModelsUnderTheirParent()
        {
            var lProject = new ProjectRoot();
            var lShared = lProject.AddChild(new Folder()).AddChild(new Folder());
            // Adding to Children directly puts the shared folder under a second parent, so it is
            // reached twice; the check is that the folder added after it is still listed under the
            // project.
            lProject.AddChild(new Folder()).Children.Add(lShared);
            var lLast = lProject.AddChild(new Folder());

            Assert.Contains(Id(lLast), ChildRefs(Export(lProject).Element("Hierarchy"), lProject));
        }

        [Fact]
        public void ComplexQueriesAskTheUserAndNoWritesNothing()
        {
            var lProject = new ProjectRoot();
            // With 600 folders and ExportQueries on, the export asks the user first.
            for (var i = 0; i < 600; i++)
            {
                lProject.AddChild(new Folder());
            }
            // Answering No still gives a successful Execute but writes nothing; answering Yes
            // writes the file.
            foreach (var lAnswer in new[] { MessageBoxResult.No, MessageBoxResult.Yes })
            {
                MessageBoxEx.Answer = lAnswer;
                var lStream = new MemoryStream();
                Assert.True(new XmlExport(lProject) { ExportStream = lStream, ExportQueries = true, Settings = new XmlReportSettingsModel() }.Execute());
                Assert.Equal(lAnswer == MessageBoxResult.Yes, lStream.Length > 0);
            }
            // The question shown is the localized text under this key.
            Assert.Equal(ApplicationManifest.Instance.TextRepository.LocalizeStringNoFormat("Elravo.Editor.Export.Common.QueriesTooComplex.Text"), MessageBoxEx.LastText);
        }

        [Fact]
        public void TheRegistryIsOrderedBySortOrderAndTheAggregatorsStartEmptyAtEachRun()
        {
            var lProject = ExampleProject.Build();
            var lFeature = ((DiagramItem)lProject.Children[0].Children[0].Children[0]).Features[0];
            // The aggregators are cleared at the start of each run, so exporting an empty project
            // leaves the earlier feature without users.
            Export(lProject);
            Assert.NotEmpty(FeatureAggregator.Instance.GetUsers(lFeature));
            Export(new ProjectRoot());
            Assert.Empty(FeatureAggregator.Instance.GetUsers(lFeature));

            var lRegistry = ConverterRegistration.Instance;
            var lOrders = lRegistry.ExporterTypeInstances.Select(aConverter => aConverter.SortOrder).ToList();
            // Converters are listed in ascending SortOrder, and the TraitOverride converter comes
            // last.
            Assert.Equal(lOrders.OrderBy(aOrder => aOrder), lOrders);
            Assert.Equal(typeof(TraitOverride), lRegistry.ExporterTypeInstances.Last().ExportClassType);
            Assert.IsType<HierarchicalModelConverter>(lRegistry.GetConverter(typeof(Folder)));
            // GlobalVariable has a converter that is not exportable, while HierarchicalModel
            // itself has none, even though Folder maps to HierarchicalModelConverter.
            Assert.False(lRegistry.GetConverter(typeof(GlobalVariable)).IsExportable);
            Assert.Null(lRegistry.GetConverter(typeof(HierarchicalModel)));
        }
    }
}
