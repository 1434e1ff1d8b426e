/*
 * Starts the XML export as the host would: builds the example project, loads the plug-in through
 * the host's plug-in interface, sets the output file from the first argument and runs the export,
 * printing the progress lines and the written file's path.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;
using Elravo.Reporting.Shared;

namespace Elravo.Reporting.XmlContentExport.Example
{
    public static class Program
    {
        public static int Main(string[] aArgs)
        {
            if (aArgs.Length < 1)
            {
                Console.Error.WriteLine("Usage: mono XmlExportExample.exe <output.xml>");
                return 2;
            }
            RootModel.Instance.Children.Add(ExampleProject.Build());

            var lPluginType = Assembly.Load("Elravo.Reporting.XmlContentExport").GetTypes().First(aType => typeof(IReportPlugin).IsAssignableFrom(aType));
            var lPlugin = (IReportPlugin)Activator.CreateInstance(lPluginType);
            var lViewModel = lPlugin.CreateSettingsViewModel(lPlugin.CreateSettingsModel());
            lViewModel.Filename = Path.GetFullPath(aArgs[0]);

            if (!lPlugin.Export(lViewModel, new ProgressSegment()))
            {
                Console.Error.WriteLine("The export failed.");
                return 1;
            }
            Console.WriteLine("Written: " + lViewModel.Filename);
            return 0;
        }
    }
}
