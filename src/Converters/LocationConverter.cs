/*
 * Writes a location: its preview image and its settings for the kinds of items it shows.
 */
using Elravo.ModelFramework;
using Elravo.Models.Worlds;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Location))]
    public class LocationConverter : ConverterBase
    {
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var lLocation = (Location)aModel;
            base.Convert(aModel, aContext);
            aContext.WritePreviewImage(lLocation);
            aContext.Begin("LocationSettings");
            aContext.WriteLocationSettings(lLocation);
            aContext.End();
            return true;
        }
    }
}
