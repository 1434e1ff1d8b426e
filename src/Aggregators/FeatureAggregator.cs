/*
 * The features that the exported models use, with their users.
 */
using Elravo.Models.General.ModelCustomization;

namespace Elravo.Reporting.XmlContentExport.Aggregators
{
    public class FeatureAggregator : UsageAggregator<FeatureOverride>
    {
        public static FeatureAggregator Instance { get; } = new FeatureAggregator();
    }
}
