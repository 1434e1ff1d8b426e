/*
 * The traits that the exported models use, with their users.
 */
using Elravo.Models.General.ModelCustomization;

namespace Elravo.Reporting.XmlContentExport.Aggregators
{
    public class TraitAggregator : UsageAggregator<TraitOverride>
    {
        public static TraitAggregator Instance { get; } = new TraitAggregator();
    }
}
