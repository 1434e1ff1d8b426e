/*
 * Repeatable class attribute that ties a class to an export type, an export name, an exportable
 * flag and a sort order. The constructor defaults the name to the type's simple name, sets the
 * flag to true and sets the order to 0.
 */
using System;
using Elravo.Utils.Attributes;

namespace Elravo.Reporting.XmlContentExport
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ExportClassAttribute : LegacyAttribute
	{
		public ExportClassAttribute(Type aExportClassType)
		{
			ExportClassType = aExportClassType;
			ExportName = aExportClassType.Name;
			Exportable = true;
			SortOrder = 0;
		}

		public Type ExportClassType { get; set; }
		public bool Exportable { get; set; }
		public string ExportName { get; set; }
		public int SortOrder { get; set; }
	}
}
