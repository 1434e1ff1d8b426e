/*
 * Writes the global variables folder and its variables. The variables are not exportable on their
 * own: the export takes them from their folder, and writes them only when WriteAllVariables is set.
 */
using Elravo.ModelFramework;
using Elravo.Models.Scripting;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(GlobalVariablesFolder))]
    [ExportClass(typeof(GlobalVariable), Exportable = false)]
    public class GlobalVariablesConverter : ConverterBase
    {
        public override bool ConvertBegin(BaseModel aModel, ExportContext aContext)
        {
            if (aModel is GlobalVariable && !aContext.Settings.WriteAllVariables)
                return false;
            return base.ConvertBegin(aModel, aContext);
        }

        public override bool Convert(BaseModel aModel, ExportContext aContext)
        {
            base.Convert(aModel, aContext);
            var lVariable = aModel as GlobalVariable;
            if (lVariable != null)
            {
                aContext.WriteString("Type", lVariable.Type);
                aContext.WriteString("Value", string.Format(aContext.ExportCulture, "{0}", lVariable.Value));
            }
            return true;
        }
    }
}
