/*
 * Base of the converters that write one model class into the export. The ExportClassAttribute
 * that the registry made the converter for gives its type, export name, exportable flag and sort
 * order. By default a model is written as an element with its id, technical name and display name.
 */
using System;
using Elravo.ModelFramework;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    public abstract class ConverterBase
    {
        internal ExportClassAttribute Attribute { get; set; }

        public Type ExportClassType
        {
            get { return Attribute.ExportClassType; }
        }

        public string ExportName
        {
            get { return Attribute.ExportName; }
        }

        public bool IsExportable
        {
            get { return Attribute.Exportable; }
        }

        public int SortOrder
        {
            get { return Attribute.SortOrder; }
        }

        /// <summary>
        /// Runs for every model before any is written.
        /// </summary>
        public virtual void PrepareConvert(BaseModel aModel, ExportContext aContext)
        {
        }

        public virtual bool ConvertBegin(BaseModel aModel, ExportContext aContext)
        {
            aContext.Begin(ExportName);
            aContext.AddIdProperty(aModel.Id);
            return true;
        }

        public virtual bool Convert(BaseModel aModel, ExportContext aContext)
        {
            aContext.WriteString("TechnicalName", aModel.TechnicalName);
            aContext.WriteLocalizedText((BusinessModel)aModel, "DisplayName");
            return true;
        }

        public virtual bool ConvertEnd(BaseModel aModel, ExportContext aContext)
        {
            return aContext.End();
        }
    }
}
