/*
 * Writes a diagram item: placement, transformation and vertices, outline, fill, anchors,
 * display-name settings, preview image and the features it carries. The prepare pass hands its
 * features and traits to the aggregators and to the export.
 */
using Elravo.ModelFramework;
using Elravo.Models;
using Elravo.Models.General.ModelCustomization;
using Elravo.Reporting.XmlContentExport.Aggregators;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(DiagramItem))]
    public class DiagramItemConverter : ConverterBase
    {
        public override void PrepareConvert(BaseModel aModel, ExportContext aContext)
        {
            var lItem = (DiagramItem)aModel;
            foreach (var lFeature in lItem.Features)
            {
                FeatureAggregator.Instance.Add(lFeature, lItem);
                aContext.RegisterAdditionalObject(lFeature);
                foreach (TraitOverride lTrait in lFeature.Children)
                {
                    TraitAggregator.Instance.Add(lTrait, lItem);
                    aContext.RegisterAdditionalObject(lTrait);
                }
            }
        }

        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var lItem = (DiagramItem)aModel;
            base.Convert(aModel, aContext);
            aContext.WritePosition(lItem);
            aContext.WriteSize(lItem);
            aContext.WriteZIndex(lItem);

            // The vertices are written in the parent's coordinates: the item's own matrix, then its
            // position.
            var lMatrix = aContext.WriteTransformationInfo(lItem);
            var lPoints = aContext.WorldPointsToPoints(lItem.Points);
            aContext.TransformPoints(ref lPoints, lMatrix, lItem.Position.X, lItem.Position.Y);
            aContext.WriteVertices(lPoints, "Parent");

            aContext.WriteOutlineProps(lItem);
            aContext.WriteFillProps(lItem);
            aContext.WriteAnchors(lItem);
            aContext.WriteDisplayNameSettings(lItem);
            aContext.WritePreviewImage((IModelWithPreviewImage)lItem);
            aContext.WriteCollection(lItem.Features, "Features", (aCtx, aFeature) => aCtx.WriteNamedIdReference("Feature", ((BaseModel)aFeature).Id, true));
            return true;
        }
    }
}
