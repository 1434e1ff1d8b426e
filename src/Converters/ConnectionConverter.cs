/*
 * Writes a connection: its label, its source and target and its colour.
 */
using Elravo.ModelFramework;
using Elravo.Models.Notes;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Connection))]
    public class ConnectionConverter : ConverterBase
    {
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            var lConnection = (Connection)aModel;
            // The common fields go first, so the technical and display names precede the label,
            // the two ends and the colour inside the element that ConvertBegin opened for this
            // connection.
            base.Convert(aModel, aContext);
            aContext.WriteLocalizedText(lConnection, "Label", "Label");
            aContext.WriteNamedModelDependency(lConnection.Source, "Source");
            aContext.WriteNamedModelDependency(lConnection.Target, "Target");
            aContext.WriteColor("Color", lConnection.Color);
            return true;
        }
    }
}
