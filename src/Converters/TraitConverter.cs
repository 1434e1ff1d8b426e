/*
 * Writes a trait: its full name, its data type, the models that use it and its value in the form
 * of that type. A value of a type the export does not know is a hard error.
 */
using System;
using System.Collections.Generic;
using Elravo.Api;
using Elravo.Localization;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Reporting.XmlContentExport.Aggregators;
using Color = Elravo.ModelFramework.Types.Color;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    /// <summary>
    /// Same sort order as FeatureConverter, so the registry orders the two by export name, compared
    /// ordinally.
    /// </summary>
    [ExportClass(typeof(TraitOverride), SortOrder = 10)]
    public class TraitConverter : ConverterBase
    {
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var lTrait = (TraitOverride)aModel;
            base.Convert(aModel, aContext);
            aContext.WriteString("FullName", ConvertHelper.GetFullQualifiedTechnicalName(lTrait));
            // The type name decides the value's form below; each case casts the value to the type
            // that name stands for.
            var lTypeInfo = aContext.GetTypeInfo(lTrait);
            aContext.WriteString("Type", lTypeInfo.Name);
            // Users are the diagram items recorded in the prepare pass; empty when none carries
            // this trait.
            aContext.WriteCollection(TraitAggregator.Instance.GetUsers(lTrait), "UsedBy", (aCtx, aUser) => aCtx.WriteNamedIdReference("Model", ((BaseModel)aUser).Id, true));

            var lValue = lTrait.Value;
            switch (lTypeInfo.Name)
            {
                case "Boolean":
                    aContext.WriteBoolean("Value", (bool)lValue, false);
                    break;
                case "Number":
                    aContext.WriteNumber("Value", lValue, false);
                    break;
                case "String":
                    aContext.WriteString("Value", (string)lValue, false);
                    break;
                case "Date":
                    aContext.WriteDate("Value", (DateTime)lValue, false);
                    break;
                case "Color":
                    aContext.WriteColorWithAlpha("Value", (Color)lValue, false);
                    break;
                case "LocalizableText":
                    var lText = (ElravoMultiLanguageText)lValue;
                    // The flag is true unless ConvertHelper finds the text non-localizable.
                    aContext.WriteLocalizedText(lText, "Value", !ConvertHelper.CheckIfNonLocalizableString(lText), false);
                    break;
                case "Enum":
                    var lEnum = (EnumTraitValueDefinition)lValue;
                    aContext.WriteEnumTraitValueDefinition("Value", lEnum, true);
                    // For the example's Mood trait the default entry is Calm, so EnumName gets
                    // Calm; without a default entry nothing is added.
                    if (aContext.AddEnumName && lEnum.DefaultValue != null)
                    {
                        aContext.WriteString("EnumName", lEnum.DefaultValue.TechnicalName);
                    }
                    break;
                case "ReferenceStrip":
                    aContext.WriteReferenceStripTraitValueModelDependencyCollection("Value", (ReferenceStripTraitValueModelDependencyCollection)lValue);
                    break;
                case "QueryReferenceStrip":
                    // A query reference strip holds a plain list of models.
                    aContext.WriteQueryReferenceStripCollection("Value", (List<BaseModel>)lValue);
                    break;
                default:
                    // Any other type name adds a hard error with the trait's formatted id and the
                    // value's type name, or null when there is no value; Convert still returns
                    // true.
                    aContext.AddHardError("Trait {0} holds a value of the unsupported type {1}.", lTrait.Id.GetFormattedLongId(), lValue != null ? lValue.GetType().Name : "null");
                    break;
            }
            return true;
        }
    }
}
