/*
 * The converter registry: one converter per ExportClassAttribute on the converter classes of this
 * assembly, ordered by sort order and then by export name, and found by the exact model type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    public class ConverterRegistration
    {
        public static ConverterRegistration Instance { get; } = new ConverterRegistration();

        public List<ConverterBase> ExporterTypeInstances { get; private set; } = new List<ConverterBase>();

        public void Create()
        {
            var lConverters = new List<ConverterBase>();
            foreach (var lType in typeof(ConverterBase).Assembly.GetTypes())
            {
                if (lType.IsAbstract || !typeof(ConverterBase).IsAssignableFrom(lType))
                    continue;
                foreach (ExportClassAttribute lAttribute in lType.GetCustomAttributes(typeof(ExportClassAttribute), false))
                {
                    var lConverter = (ConverterBase)Activator.CreateInstance(lType);
                    lConverter.Attribute = lAttribute;
                    lConverters.Add(lConverter);
                }
            }
            ExporterTypeInstances = lConverters.OrderBy(aConverter => aConverter.SortOrder).ThenBy(aConverter => aConverter.ExportName, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// The converter made for exactly this type, or null.
        /// </summary>
        public ConverterBase GetConverter(Type aType)
        {
            return ExporterTypeInstances.FirstOrDefault(aConverter => aConverter.ExportClassType == aType);
        }
    }
}
