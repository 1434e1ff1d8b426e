/*
 * Model filter for the export picker: only project roots can be exported or checked, and the
 * picker never descends into any model's children.
 */
using Elravo.ModelFramework;
using Elravo.Reporting.Shared;

namespace Elravo.Reporting.XmlContentExport.ViewModels
{
    public class XmlExportModelFilter : IModelFilter
    {
        public bool IsExportable(BaseModel aModel)
        {
            return aModel is IProjectRoot;
        }

        public bool IsDescendable(BaseModel aModel)
        {
            return false;
        }

        public bool IsCheckable(BaseModel aModel)
        {
            return aModel is IProjectRoot;
        }
    }
}
