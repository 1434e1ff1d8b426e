/*
 * Writes the plain hierarchical models, the project root and folders, with what every model
 * carries: id, technical name and display name.
 */
using Elravo.Models;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(ProjectRoot))]
    [ExportClass(typeof(Folder))]
    public class HierarchicalModelConverter : ConverterBase
    {
    }
}
