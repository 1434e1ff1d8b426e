/*
 * Stand-in for the editor host: its utilities. Constants, command-line switches, log entry types,
 * a recording logger, the application manifest with a small text table, a sortable list
 * dictionary, markup and file-name helpers, id formatting and fixed ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Elravo.Utils.Logger;

namespace Elravo.Utils
{
    public static class CommonConsts
    {
        /// <summary>
        /// Language id under which a text that is not localized is stored.
        /// </summary>
        public const int sUnlocalizedStringLanguageId = -1;
    }

    public static class DebugUtils
    {
        public static bool Verify(bool aCondition, string aMessage)
        {
            if (!aCondition)
                Console.Error.WriteLine(aMessage);
            return aCondition;
        }
    }

    public static class CommandLineParams
    {
        public static List<string> Args { get; } = new List<string>(Environment.GetCommandLineArgs());

        /// <summary>
        /// True when the command line holds the switch as -name or /name.
        /// </summary>
        public static bool HasSwitch(string aName)
        {
            return Args.Any(aArg => aArg == "-" + aName || aArg == "/" + aName);
        }
    }

    public enum LogEntryType
    {
        Trace,
        Info,
        Warning,
        Error,
    }
}

namespace Elravo.Utils.Attributes
{
    public class LegacyAttribute : Attribute
    {
    }
}

namespace Elravo.Utils.Logger
{
    public interface ILogger
    {
        void Error(string aFormat, params object[] aParams);
        void DumpException(Exception aException, string aMessage);
    }

    public class DummyLogger : ILogger
    {
        public void Error(string aFormat, params object[] aParams)
        {
        }

        public void DumpException(Exception aException, string aMessage)
        {
        }
    }

    /// <summary>
    /// Keeps every entry and prints it to the error output.
    /// </summary>
    public class RecordingLogger : ILogger
    {
        public List<string> Entries { get; } = new List<string>();

        public void Error(string aFormat, params object[] aParams)
        {
            Record(string.Format(aFormat, aParams));
        }

        public void DumpException(Exception aException, string aMessage)
        {
            Record(aMessage + ": " + aException.Message);
        }

        private void Record(string aText)
        {
            Entries.Add(aText);
            Console.Error.WriteLine(aText);
        }
    }
}

namespace Elravo.Utils.Manifests
{
    public class ApplicationManifest
    {
        private static readonly RecordingLogger sLogger = new RecordingLogger();

        public static ApplicationManifest Instance { get; } = new ApplicationManifest();

        public bool IsInteractive { get; set; } = true;

        public TextRepository TextRepository { get; } = new TextRepository();

        public static RecordingLogger GetLogger()
        {
            return sLogger;
        }
    }

    /// <summary>
    /// Texts of the ids that the plug-in uses; an unknown id is answered with the id itself.
    /// </summary>
    public class TextRepository
    {
        private static readonly Dictionary<string, string> sTexts = new Dictionary<string, string>
        {
            { "Elravo.Export.Xml.Title.Caption", "XML export" },
            { "Elravo.Export.Xml.Title.Description", "Exports the project's content to an XML file." },
            { "Elravo.Export.Xml.ChooseOutputFile.Filter", "XML files (*.xml)|*.xml" },
            { "Elravo.Export.Xml.OdtScanning.Info", "Scanning the project" },
            { "Elravo.Export.Xml.WriteFlatModels.Info", "Writing the models" },
            { "Elravo.Export.Xml.WriteTopology.Info", "Writing the hierarchy" },
            { "Elravo.Export.Xml.WriteDeadReferences.Info", "Looking for dead references" },
            { "Elravo.Export.Xml.WriteExportErrors.Info", "Writing the export errors" },
            { "Elravo.Export.Xml.WriteExportFile.Info", "Saving the export file" },
            { "Elravo.Export.Xml.WriteExportStream.Info", "Saving the export to the stream" },
            { "Elravo.Export.Xml.ErrorSummary.Text", "Export finished with {0} soft and {1} hard errors" },
            { "Elravo.Export.Xml.Unexpected.Error", "Unexpected error: {0}" },
            { "Elravo.Editor.Export.Common.QueriesTooComplex.Text", "The queries are complex and the export may take long. Continue?" },
            { "Elravo.Editor.Export.Error.InvalidPath.Caption", "Invalid path" },
        };

        public string LocalizeStringNoFormat(string aId)
        {
            string lText;
            return sTexts.TryGetValue(aId, out lText) ? lText : aId;
        }

        public string LocalizeString(string aId, params object[] aParams)
        {
            var lText = LocalizeStringNoFormat(aId);
            return aParams != null && aParams.Length > 0 ? string.Format(lText, aParams) : lText;
        }
    }
}

namespace Elravo.Utils.Data
{
    /// <summary>
    /// Key and value pairs in a list that may hold a key more than once; Sort orders them stably by
    /// key, and the indexer gives the value at a position.
    /// </summary>
    public class ListDictionary<TKey, TValue>
    {
        private List<KeyValuePair<TKey, TValue>> mItems = new List<KeyValuePair<TKey, TValue>>();

        public int Count
        {
            get { return mItems.Count; }
        }

        public TValue this[int aIndex]
        {
            get { return mItems[aIndex].Value; }
        }

        public void Add(TKey aKey, TValue aValue)
        {
            mItems.Add(new KeyValuePair<TKey, TValue>(aKey, aValue));
        }

        public void Sort()
        {
            mItems = mItems.OrderBy(aItem => aItem.Key).ToList();
        }
    }
}

namespace Elravo.Utils.StaticUtils
{
    public static class RTBMarkupUtils
    {
        /// <summary>
        /// Drops the markup tags and decodes the entities.
        /// </summary>
        public static string GetPlain(string aMarkup)
        {
            return aMarkup == null ? null : WebUtility.HtmlDecode(Regex.Replace(aMarkup, "<[^>]*>", string.Empty));
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Replaces the characters that a file name cannot hold with underscores.
        /// </summary>
        public static string ToFilename(this string aText)
        {
            var lInvalid = Path.GetInvalidFileNameChars();
            return new string(aText.Select(aChar => lInvalid.Contains(aChar) ? '_' : aChar).ToArray());
        }

        /// <summary>
        /// True for a rooted path with a file name, no invalid characters, in a folder that exists.
        /// </summary>
        public static bool IsValidWritableFullFileName(this string aPath)
        {
            if (string.IsNullOrWhiteSpace(aPath) || aPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(aPath))
                return false;
            var lName = Path.GetFileName(aPath);
            var lFolder = Path.GetDirectoryName(aPath);
            return !string.IsNullOrEmpty(lName) && lName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && !string.IsNullOrEmpty(lFolder) && Directory.Exists(lFolder);
        }
    }
}

namespace Elravo.Api
{
    public static class IdExtensions
    {
        public static string GetFormattedLongId(this ulong aId)
        {
            return string.Format("0x{0:X16}", aId);
        }
    }
}

namespace Elravo.Tools.StaticUtils
{
    public static class GeneralUtils
    {
        public static string GetAppVersionString()
        {
            return typeof(GeneralUtils).Assembly.GetName().Version.ToString();
        }
    }
}

namespace Elravo.Tools.IDs
{
    public static class InstanceIdManager
    {
        /// <summary>
        /// The same id for the same guid: its two halves combined.
        /// </summary>
        public static ulong GetFixedId(Guid aGuid)
        {
            var lBytes = aGuid.ToByteArray();
            return BitConverter.ToUInt64(lBytes, 0) ^ BitConverter.ToUInt64(lBytes, 8);
        }
    }
}
