/*
 * Writes a document: its text, with or without markup as the settings ask, and its preview image.
 */
using Elravo.ModelFramework;
using Elravo.Models;
using Elravo.Models.Notes;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Document))]
    public class DocumentConverter : ConverterBase
    {
        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            base.Convert(aModel, aContext);
            aContext.WriteLocalizedMarkupText((Document)aModel, "Text");
            aContext.WritePreviewImage((IModelWithPreviewImageViewBox)aModel);
            return true;
        }
    }
}
