/*
 * Tests of ExportContext, the writer that the converters use: its Begin/End/SetKey rules, queued
 * attributes, ids and references, errors, value forms and saving.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.Tools;
using Elravo.Utils.Manifests;
using Xunit;
using Color = Elravo.ModelFramework.Types.Color;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elravo.Reporting.XmlContentExport.Tests
{
    public class ExportContextTests
    {
        /// <summary>
        /// Writes the context through SaveToWriter into a string and parses it back, so the
        /// assertions check the XML exactly as it would be saved.
        /// </summary>
        private static XElement Saved(ExportContext aContext)
        {
            var lWriter = new StringWriter();
            aContext.SaveToWriter(lWriter);
            return XDocument.Parse(lWriter.ToString()).Root;
        }

        [Fact]
        public void MisuseOfBeginEndAndSetKeyIsRefused()
        {
            var lContext = new ExportContext();
            // End with no open element is refused with an exception rather than ignored.
            Assert.Throws<InvalidOperationException>(() => lContext.End());

            lContext.Begin("Root");
            Assert.True(lContext.SetKey("A"));
            // The logger count is taken first so that the rejected second SetKey shows up as
            // exactly one new entry; that call returns false instead of throwing.
            var lLogged = ApplicationManifest.GetLogger().Entries.Count;
            Assert.False(lContext.SetKey("B"));
            Assert.Equal(lLogged + 1, ApplicationManifest.GetLogger().Entries.Count);
            // While a key waits for its value, opening a child element is refused.
            Assert.Throws<InvalidOperationException>(() => lContext.Begin("Child"));
            lContext.SetValue("1");
            lContext.End();

            // Once the root is closed, a second root is refused, so a context holds one document
            // element.
            Assert.Throws<InvalidOperationException>(() => lContext.Begin("SecondRoot"));
            // The pending key and the value set after it end up as attribute A="1" on Root.
            Assert.Equal("1", Saved(lContext).Attribute("A").Value);
        }

        [Fact]
        public void QueuedAttributesGoToTheElementCurrentAtTheNextBeginOrEnd()
        {
            var lContext = new ExportContext();
            lContext.Begin("Root");
            lContext.AddProperty("Before", "1");
            lContext.Begin("Child");
            lContext.End();
            // Added after Child has closed, this one is flushed by Root's End, so Child stays
            // without attributes.
            lContext.AddProperty("After", "2");
            lContext.End();

            var lRoot = Saved(lContext);
            Assert.Equal("1", lRoot.Attribute("Before").Value);
            Assert.Equal("2", lRoot.Attribute("After").Value);
            Assert.Empty(lRoot.Element("Child").Attributes());
        }

        [Fact]
        public void IdsAndReferencesAreFormattedAndRecordedForDeadReferences()
        {
            var lContext = new ExportContext();
            lContext.Begin("Root");
            lContext.AddIdProperty(255);
            // A zero id property is left out entirely.
            lContext.AddIdProperty("Zero", 0);
            lContext.AddIdRefProperty("Live", 255);
            lContext.AddIdRefProperty("Dead", 7);
            // A zero reference is still written, as all zeros, but it does not count as dead.
            lContext.AddIdRefProperty("Empty", 0);
            // With the third argument set to true, the zero reference is dropped instead of
            // written.
            lContext.AddIdRefProperty("Suppressed", 0, true);
            lContext.End();
            // Dead references are computed after writing: 255 is defined by the Id above, 0 is
            // excluded, so only 7 remains.
            lContext.CalculateDeadReferences();

            var lRoot = Saved(lContext);
            Assert.Equal("0x00000000000000FF", lRoot.Attribute("Id").Value);
            Assert.Null(lRoot.Attribute("Zero"));
            Assert.Equal("0x0000000000000007", lRoot.Attribute("Dead").Value);
            Assert.Equal("0x0000000000000000", lRoot.Attribute("Empty").Value);
            Assert.Null(lRoot.Attribute("Suppressed"));
            Assert.Equal(new ulong[] { 7 }, lContext.DeadReferences);
        }

        [Fact]
        public void ErrorsAreRecordedWithTheirSeverity()
        {
            var lContext = new ExportContext();
            // Soft errors are formatted with their arguments, so "soft {0}" with 1 gives "soft 1";
            // errors are kept in the order they were added.
            lContext.AddSoftError("soft {0}", 1);
            lContext.AddHardError("hard");

            Assert.Equal(ExportContext.ExportErrorSeverity.Soft, lContext.Errors[0].Severity);
            Assert.Equal("soft 1", lContext.Errors[0].Text);
            Assert.Equal(ExportContext.ExportErrorSeverity.Hard, lContext.Errors[1].Severity);
        }

        [Fact]
        public void BrokenAndUncreatedDependenciesAreSoftErrorsAndWriteNothing()
        {
            var lParent = new BusinessModel();
            var lMissing = new BusinessModel();
            // Removing the new model from the repository leaves its id pointing nowhere, which
            // gives the broken-reference case.
            ModelRepository.Instance.Remove(lMissing.Id);
            var lContext = new ExportContext();
            lContext.Begin("Root");
            lContext.WriteNamedModelDependency(new ModelDependency(lParent, lMissing.Id), "Broken");
            lContext.WriteNamedModelDependency(new ModelDependency(lParent, ModelDependencyHelper.sNonExistingReferenceGuid), "Uncreated");
            // A null dependency still writes its element, while the broken and uncreated ones only
            // add soft errors, so "None" is the only child.
            lContext.WriteNamedModelDependency(null, "None");
            lContext.End();

            Assert.Contains("has broken reference", lContext.Errors[0].Text);
            Assert.Contains("refers to a not created entity", lContext.Errors[1].Text);
            Assert.Equal(new[] { "None" }, Saved(lContext).Elements().Select(aElement => aElement.Name.LocalName));
        }

        [Fact]
        public void BracesInNamesAreKeptInDependencyErrors()
        {
            var lParent = new BusinessModel();
            var lTarget = new BusinessModel { TechnicalName = "a{b}" };
            var lStrip = new ReferenceStripTraitValueModelDependencyCollection();
            lStrip.ModelDependencies.Add(new ModelDependency(lParent, lTarget.Id, typeof(HierarchicalModel)));
            var lContext = new ExportContext();
            lContext.Begin("Root");
            // The property name "P{0}" must show up literally in the message, so names are not
            // used as a format string.
            lContext.WriteNamedModelDependency(new ModelDependency(lParent, ModelDependencyHelper.sNonExistingReferenceGuid), "P{0}");
            // The target is a plain BusinessModel while HierarchicalModel is given as the type;
            // both this call and the strip collection report it, naming the target as "(a{b})".
            lContext.WriteNamedModelDependency(new ModelDependency(lParent, lTarget.Id, typeof(HierarchicalModel)), "Invalid");
            lContext.WriteReferenceStripTraitValueModelDependencyCollection("Strip", lStrip);
            lContext.End();

            Assert.Contains("Property 'P{0}'", lContext.Errors[0].Text);
            Assert.All(lContext.Errors.Skip(1), aError => Assert.Contains("(a{b})", aError.Text));
            Assert.Equal(3, lContext.Errors.Count);
        }

        [Fact]
        public void TextWithMarkupCharactersIsWrittenAsCData()
        {
            var lContext = new ExportContext();
            lContext.Begin("Root");
            // A value holding a markup character such as "<" is wrapped in a CDATA section; "ab"
            // stays as ordinary text.
            lContext.WriteString("Raw", "a<b");
            lContext.WriteString("Plain", "ab");
            lContext.End();

            var lRoot = Saved(lContext);
            Assert.IsType<XCData>(lRoot.Element("Raw").FirstNode);
            Assert.IsNotType<XCData>(lRoot.Element("Plain").FirstNode);
        }

        [Fact]
        public void NumbersAndDatesUseEnglishFormsWhateverTheCulture()
        {
            // Culture is per thread and tests in this assembly run one at a time, so switching to
            // German here, where the decimal separator is a comma, and restoring it in finally
            // does not affect other tests.
            var lCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var lContext = new ExportContext();
                lContext.Begin("Root");
                lContext.AddProperty("Half", 0.5);
                lContext.WriteNumber("Number", 1.5, false);
                lContext.WriteDate("Date", new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc));
                lContext.End();

                var lRoot = Saved(lContext);
                // Despite the German culture, numbers keep a dot and the UTC date is written as
                // ISO 8601 with a trailing Z.
                Assert.Equal("0.5", lRoot.Attribute("Half").Value);
                Assert.Equal("1.5", lRoot.Element("Number").Value);
                // WriteNumber also puts the element's name into a Name attribute.
                Assert.Equal("Number", lRoot.Element("Number").Attribute("Name").Value);
                Assert.Equal("2026-03-04T05:06:07Z", lRoot.Element("Date").Value);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = lCulture;
            }
        }

        [Fact]
        public void ColoursAreWrittenWithAndWithoutAlpha()
        {
            // ARGB 128, 255, 128, 0 gives hex 80, FF, 80, 00: without alpha it is "#FF8000", with
            // alpha it is "#80FF8000".
            var lColor = new Color(System.Drawing.Color.FromArgb(128, 255, 128, 0));
            var lContext = new ExportContext();
            lContext.Begin("Root");
            lContext.AddProperty("Plain", lColor);
            lContext.AddProperty("Alpha", lColor, true);
            lContext.WriteColor("Color", lColor);
            lContext.WriteColorWithAlpha("ColorAlpha", lColor);
            lContext.End();

            var lRoot = Saved(lContext);
            Assert.Equal("#FF8000", lRoot.Attribute("Plain").Value);
            Assert.Equal("#80FF8000", lRoot.Attribute("Alpha").Value);
            Assert.Equal("#FF8000", lRoot.Element("Color").Value);
            Assert.Equal("#80FF8000", lRoot.Element("ColorAlpha").Value);
        }

        [Fact]
        public void CollectionsCarryTheirCount()
        {
            var lContext = new ExportContext();
            lContext.Begin("Root");
            // A null collection still writes its element, with Count "0".
            lContext.WriteCollection(null, "Empty", (aCtx, aItem) => { });
            lContext.WriteCollection(new[] { "a", "b" }, "Items", (aCtx, aItem) => aCtx.WriteString("Item", (string)aItem));
            lContext.Begin("Counted");
            // Without a name, the count goes on the element already open; the null among three
            // items is not counted, so Count is "2".
            lContext.WriteCollection(new[] { "a", null, "b" }, (aCtx, aItem) => { });
            lContext.End();
            lContext.End();

            var lRoot = Saved(lContext);
            Assert.Equal("0", lRoot.Element("Empty").Attribute("Count").Value);
            Assert.Equal("2", lRoot.Element("Items").Attribute("Count").Value);
            Assert.Equal(2, lRoot.Element("Items").Elements("Item").Count());
            Assert.Equal("2", lRoot.Element("Counted").Attribute("Count").Value);
        }

        [Fact]
        public void SavingToAFileWritesAnUtf8Declaration()
        {
            var lContext = new ExportContext();
            lContext.Begin("Root");
            lContext.End();
            // GetTempFileName creates the file; SaveToFile overwrites it, and it is deleted after
            // the text has been read back.
            var lPath = Path.GetTempFileName();
            lContext.SaveToFile(lPath);

            var lText = File.ReadAllText(lPath, Encoding.UTF8);
            File.Delete(lPath);
            // The declaration names utf-8 and the empty root is written self-closed.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", lText);
            Assert.Contains("<Root />", lText);
        }
    }
}
