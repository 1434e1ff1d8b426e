/*
 * Writes a journey with its settings.
 */
using Elravo.ModelFramework;
using Elravo.Models.Journeys;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Journey))]
    public class JourneyConverter : ConverterBase
    {
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            base.Convert(aModel, aContext);
            // The journey's settings follow the common technical and display names in the same
            // element.
            aContext.WriteJourneySettings((Journey)aModel);
            return true;
        }
    }
}
