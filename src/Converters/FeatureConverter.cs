/*
 * Writes a feature: the models that use it, as the aggregator collected them, and its traits.
 */
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Reporting.XmlContentExport.Aggregators;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(FeatureOverride), SortOrder = 10)]
    public class FeatureConverter : ConverterBase
    {
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var lFeature = (FeatureOverride)aModel;
            base.Convert(aModel, aContext);
            // Users come from the prepare pass, where DiagramItemConverter records each item
            // carrying this feature; a feature with none gets an empty list.
            aContext.WriteCollection(FeatureAggregator.Instance.GetUsers(lFeature), "UsedBy", (aCtx, aUser) => aCtx.WriteNamedIdReference("Model", ((BaseModel)aUser).Id, true));
            aContext.Begin("Traits");
            // Each trait reference is named by the trait's technical name, such as Health, inside
            // the Traits element that Begin and End bracket.
            aContext.WriteCollection(lFeature.Children, (aCtx, aTrait) => aCtx.WriteNamedIdReference(((BaseModel)aTrait).TechnicalName, ((BaseModel)aTrait).Id, false));
            aContext.End();
            return true;
        }
    }
}
