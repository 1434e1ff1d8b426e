/*
 * Tests of ConvertHelper: language ids, texts that are not localizable and a trait's full name.
 */
using Elravo.Localization;
using Elravo.Models.General.ModelCustomization;
using Elravo.Reporting.XmlContentExport.Example;
using Elravo.Utils;
using Xunit;

namespace Elravo.Reporting.XmlContentExport.Tests
{
    /// <summary>
    /// Each test calls the static ConvertHelper methods directly, on models built with
    /// ExampleProject.
    /// </summary>
    public class ConvertHelperTests
    {
        [Fact]
        public void LanguageIdsGiveCultureNamesAndUnknownOnesNothing()
        {
            // 1033 is the Windows language id for English (United States), so it maps to "en-US";
            // the unlocalized id and a negative id both give an empty string instead of throwing.
            Assert.Equal("en-US", ConvertHelper.GetLCIDString(1033));
            Assert.Equal(string.Empty, ConvertHelper.GetLCIDString(CommonConsts.sUnlocalizedStringLanguageId));
            Assert.Equal(string.Empty, ConvertHelper.GetLCIDString(-5));
        }

        [Fact]
        public void TextsUnderTheUnlocalizedIdAreNotLocalizable()
        {
            var lModel = ExampleProject.Named(new FeatureOverride(), "Stats");
            lModel.SetText("Text", ExampleProject.sEnglish, "Hello");

            // DisplayName counts as not localizable, while Text, which holds an English string,
            // does not; a property name the model lacks and a new text with no strings both give
            // false.
            Assert.True(ConvertHelper.CheckIfNonLocalizableString(lModel, "DisplayName"));
            Assert.False(ConvertHelper.CheckIfNonLocalizableString(lModel, "Text"));
            Assert.False(ConvertHelper.CheckIfNonLocalizableString(lModel, "Missing"));
            Assert.False(ConvertHelper.CheckIfNonLocalizableString(new ElravoMultiLanguageText()));
        }

        [Fact]
        public void FullQualifiedNameJoinsFeatureAndTrait()
        {
            var lFeature = ExampleProject.Named(new FeatureOverride(), "Stats");
            var lTrait = lFeature.AddChild(ExampleProject.Named(new TraitOverride(), "Health"));

            // The feature's technical name and the trait's are joined with a dot, feature first.
            Assert.Equal("Stats.Health", ConvertHelper.GetFullQualifiedTechnicalName(lTrait));
        }
    }
}
