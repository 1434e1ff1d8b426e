/*
 * Static helpers for the XML export that turn a language id into a culture name, detect texts
 * stored under the unlocalized-language marker id, read a model's localized property texts, and
 * build a dotted technical name for a trait override. The overloads of CheckIfNonLocalizableString
 * all end in the dictionary check, and the model overload reaches it through
 * GetLanguageTextsDictionary.
 */
using System.Globalization;
using Elravo.Localization;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Localization;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Utils;

namespace Elravo.Reporting.XmlContentExport
{
    public static class ConvertHelper
    {
        //
        // Language texts
        //

        /// <summary>
        /// Gets the culture name for a given language id.
        /// </summary>
        /// <param name="aLCID">language id to convert to string</param>
        public static string GetLCIDString(int aLCID)
        {
            // The unlocalized marker id is answered with an empty string and is never passed to
            // CultureInfo.
            if (aLCID == CommonConsts.sUnlocalizedStringLanguageId)
            {
                return string.Empty;
            }
            // CultureInfo.GetCultureInfo throws ArgumentOutOfRangeException or
            // CultureNotFoundException for ids it cannot resolve. Both derive from
            // ArgumentException, so any unknown id yields an empty string instead of an exception.
            try
            {
                return CultureInfo.GetCultureInfo(aLCID).Name;
            }
            catch (System.ArgumentNullException)
            {
                return string.Empty;
            }
            catch (System.ArgumentException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A text is non-localizable as soon as its dictionary has an entry keyed by the marker id,
        /// whatever other languages it also holds.
        /// </summary>
        public static bool CheckIfNonLocalizableString(LanguageTextsDictionary aLangTextDict)
        {
            return aLangTextDict.ContainsKey(CommonConsts.sUnlocalizedStringLanguageId);
        }

        public static bool CheckIfNonLocalizableString(ElravoMultiLanguageText aMultiLanguageText)
        {
            return CheckIfNonLocalizableString(aMultiLanguageText.Strings);
        }

        public static bool CheckIfNonLocalizableString(BusinessModel aModel, string aPropertyName)
        {
            // A null dictionary (no localized strings on the model or an empty property) makes the
            // result false without a lookup.
            var lLangTextDict = GetLanguageTextsDictionary(aModel, aPropertyName);
            return lLangTextDict != null && CheckIfNonLocalizableString(lLangTextDict);
        }
        
        /// <summary>
        /// Returns null unless the model implements IModelWithLocalizedStrings and the named
        /// property has a value whose HasStrings is true.
        /// </summary>
        public static LanguageTextsDictionary GetLanguageTextsDictionary(BusinessModel aModel, string aPropertyName)
        {
            LanguageTextsDictionary lLangTextDict = null;
            var lLocalizedModel = aModel as IModelWithLocalizedStrings;
            if (lLocalizedModel != null)
            {
                var lText = lLocalizedModel.GetPropertyValue(aPropertyName);
                if (lText != null && lText.HasStrings)
                {
                    lLangTextDict = lText.Strings;
                }
            }
            return lLangTextDict;
        }

        public static string GetFullQualifiedTechnicalName(TraitOverride aTrait)
        {
            // The trait's parent has to be a FeatureOverride, because the 'as' cast gives null for
            // any other parent.
            var lFeature = aTrait.Parent as FeatureOverride;

            // For example, a feature named Stats and a trait named Health give "Stats.Health".
            return string.Format("{0}.{1}", lFeature.GetCmtTechnicalName(), aTrait.GetCmtTechnicalName());
        }
    }
}
