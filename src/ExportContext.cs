/*
 * Builds an XML document through a cursor-style writer. Begin opens a child of the current element
 * and pushes the parent on a stack, and End pops back to it. SetKey followed by SetValue either
 * queues an attribute or, when no key is open, adds text or CDATA to the current element. Queued
 * attributes are attached to whichever element is current at the next Begin or End, and every
 * Begin must be matched by one End. While writing, ids and id references go into two sets so
 * CalculateDeadReferences can list referenced ids that were never defined; reference problems are
 * collected as soft errors instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Elravo.Api;
using Elravo.Editor.Journeys;
using Elravo.Localization;
using Elravo.Models;
using Elravo.Models.Journeys;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Localization;
using Elravo.ModelFramework.Types;
using Elravo.ModelFramework.Utils;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.Tools;
using Elravo.Models.Worlds;
using Elravo.Models.Worlds.Tools;
using Elravo.Utils;
using Elravo.Utils.Logger;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using Elravo.Wpf.Framework.Controls;
using Color = Elravo.ModelFramework.Types.Color;

namespace Elravo.Reporting.XmlContentExport
{
	public class ExportContext
	{
		/// <summary>
		/// Characters that make NeedsRaw choose a CDATA section over plain text: carriage return,
		/// line feed, both angle brackets, both quote marks and the ampersand.
		/// </summary>
		private static readonly char[] EscapedCharacters = new[] { '\r', '\n', '<', '>', '"', '\'', '&' };

		/// <summary>
		/// Element that Begin adds children to and that receives flushed attributes and text; it
		/// starts as the document node itself.
		/// </summary>
		private QmlElementNode mCurrentElement;
		/// <summary>
		/// Parents of the open elements; End pops one to restore the cursor, so the depth equals
		/// the number of unmatched Begin calls.
		/// </summary>
		private Stack<QmlElementNode> mCurrentElementStack;
		/// <summary>
		/// Name given to SetKey and not yet consumed by SetValue; while it is set, Begin throws and
		/// a second SetKey is refused.
		/// </summary>
		private string mActiveAttribute;
		/// <summary>
		/// Attributes waiting for FlushAttributes, keyed by name, so setting the same attribute
		/// twice before a flush throws from Dictionary.Add.
		/// </summary>
		private Dictionary<string, string> mPendingAttributes;
		/// <summary>
		/// Cleared by End when it returns to the document level, which makes Begin refuse a second
		/// top-level element once the root is closed.
		/// </summary>
		private bool mCanCreateChild;
		private ILogger mLogger;
		private XmlExport mOwner;
		/// <summary>
		/// Ids written by AddIdProperty; a set, so an id written twice is recorded once.
		/// </summary>
		private HashSet<ulong> mIds;
		/// <summary>
		/// Non-zero ids written by AddIdRefProperty; CalculateDeadReferences subtracts mIds from
		/// this set.
		/// </summary>
		private HashSet<ulong> mIdRefs;

		public ILogger Logger
		{
			get { return mLogger; }
			// A null logger is replaced by a DummyLogger, so Logger.Error never needs a null
			// check.
			set { mLogger = value ?? new DummyLogger(); }
		}

		/// <summary>
		/// Null until CalculateDeadReferences runs; after that it is a snapshot that later writes
		/// do not update.
		/// </summary>
		public List<ulong> DeadReferences { get; private set; }
		/// <summary>
		/// Reset sets this to en-US, so numbers, dates and coordinates always use a period as the
		/// decimal separator. For example, 1.5 stays "1.5" whatever the machine's culture is.
		/// </summary>
		public CultureInfo ExportCulture { get; private set; }
		public QmlDocument Document { get; private set; }
		public List<ExportError> Errors { get; set; }

		/// <summary>
		/// One collected problem; the reference writers in this class add only Soft entries.
		/// </summary>
		public struct ExportError
		{
			public ExportErrorSeverity Severity { get; set; }
			public string Text { get; set; }
		}

		public enum ExportErrorSeverity
		{
			Soft,
			Hard,
		}

		/// <summary>
		/// Reads straight through to the owner. With the parameterless constructor the owner is
		/// null, so reading this throws a NullReferenceException, and WriteLocalizedMarkupText
		/// depends on it.
		/// </summary>
		public XmlReportSettingsModel Settings
		{
			get { return mOwner.Settings; }
		}

		/// <summary>
		/// True when the command line carries the xml.AddEnumTechName switch; it is read once, in
		/// the constructor.
		/// </summary>
		public bool AddEnumName { get; private set; }
		public ModelFramework.Utils.ProgressSegment Progress { get; set; }

		public ExportContext()
			: this(null)
		{
		}

		/// <summary>
		/// Maps the ID of the Feature Trait to the Trait Content Lookup.
		/// </summary>
		private Dictionary<ulong, ModelTypeRegistry.TypeInfo> mFeatureTypeInfos = new Dictionary<ulong, ModelTypeRegistry.TypeInfo>();

		/// <summary>
		/// Reset creates the document and all tracking collections, so the object is usable right
		/// after construction. aOwner may be null; RegisterAdditionalObject then registers nothing
		/// and Settings cannot be read.
		/// </summary>
		public ExportContext(XmlExport aOwner)
		{
			mOwner = aOwner;

			AddEnumName = CommandLineParams.HasSwitch("xml.AddEnumTechName");

			Reset();
		}

		/// <summary>
		/// Starts a fresh document and discards the element cursor, the pending attributes, the
		/// recorded ids and references, and the collected errors. mFeatureTypeInfos, DeadReferences
		/// and Progress are kept.
		/// </summary>
		public void Reset()
		{
			// WriteXmlDeclaration makes the saved output begin with an XML declaration.
			Document = new QmlDocument
			{
				WriteXmlDeclaration = true,
			};
			mCurrentElement = Document;
			mCurrentElementStack = new Stack<QmlElementNode>();
			mActiveAttribute = null;
			mPendingAttributes = new Dictionary<string, string>();
			mCanCreateChild = true;
			// Overrides any logger assigned earlier through the Logger property.
			mLogger = ApplicationManifest.GetLogger();

			ExportCulture = CultureInfo.GetCultureInfo("en-US");
			mIds = new HashSet<ulong>();
			mIdRefs = new HashSet<ulong>();
			Errors = new List<ExportError>();
		}

		/// <summary>
		/// Registers an additional object, which is then written in a section
		/// "Additional Objects" when an Export with Hierarchy Filter, Query Filter
		/// or Feature Filter is performed.
		/// With this option all elements referenced in a feature are exported, which
		/// might have been filtered out by the hierachy or the query used for the
		/// export process.
		/// </summary>
		public void RegisterAdditionalObject(BaseModel aObject)
		{
			// Guarded by the Verify result, so without an owner nothing is registered.
			if(DebugUtils.Verify(mOwner != null, "Trying to access non-existent export context owner! Inform Sam!"))
			{
				mOwner.RegisterAdditionalObject(aObject);
			}
		}

		/// <summary>
		/// aError is a composite format string filled from aParams by string.Format, so literal
		/// braces in a message must be doubled. The error is only recorded; it is never logged or
		/// thrown.
		/// </summary>
		public void AddError(ExportErrorSeverity aSeverity, string aError, params object[] aParams)
		{
			Errors.Add(new ExportError
			{
				Severity = aSeverity,
				Text = string.Format(aError, aParams),
			});
		}

		public void AddSoftError(string aError, params object[] aParams)
		{
			AddError(ExportErrorSeverity.Soft, aError, aParams);
		}

		public void AddHardError(string aError, params object[] aParams)
		{
			AddError(ExportErrorSeverity.Hard, aError, aParams);
		}

		/// <summary>
		/// Misuse throws instead of returning false: an open SetKey, or a root that has already
		/// been closed. On success it always returns true.
		/// </summary>
		public bool Begin(string aName)
		{
			if (mCurrentElement == null)
				throw new InvalidOperationException("Can't create an element after finishing the document.");

			if (mActiveAttribute != null)
				throw new InvalidOperationException(string.Format("Can't create element \"{0}\" while attribute \"{1}\" is still open!", aName, mActiveAttribute));

			if (!mCanCreateChild)
				throw new InvalidOperationException("Can't create child because value has been set.");

			// This must run before the cursor moves; otherwise attributes meant for the current
			// element would be flushed onto the new child.
			FlushAttributes();

			var child = new QmlElementNode(aName);
			mCurrentElement.AddNode(child);
			mCurrentElementStack.Push(mCurrentElement);
			mCurrentElement = child;

			mCanCreateChild = true;

			return true;
		}

		/// <summary>
		/// Throws when no element is open. Otherwise it flushes pending attributes onto the element
		/// being closed and makes its parent current again; once back at the document node, any
		/// further Begin is blocked.
		/// </summary>
		public bool End()
		{
			if (mCurrentElement == Document)
				throw new InvalidOperationException("XmlExportWriter.End() can only be called after XmlExportWriter.Begin().");

			FlushAttributes();
			mCurrentElement = mCurrentElementStack.Pop();

			mCanCreateChild = mCurrentElement != Document;

			return true;
		}

		/// <summary>
		/// Copies the queued attributes onto mCurrentElement in one batch and empties the queue;
		/// Begin and End both call it.
		/// </summary>
		private void FlushAttributes()
		{
			if (mPendingAttributes.Count > 0)
			{
				foreach (var attribute in mPendingAttributes)
				{
					mCurrentElement.Attributes.Add(attribute.Key, attribute.Value);
				}

				mPendingAttributes.Clear();
			}
		}

		/// <summary>
		/// Opens an attribute name for the next SetValue. Unlike Begin, an already open key does
		/// not throw here: the call logs an error, returns false and leaves the first key active.
		/// </summary>
		public bool SetKey(string aKey)
		{
			if (mActiveAttribute != null)
			{
				Logger.Error("Trying to create an attribute \"{0}\"while the attribute \"{1}\"has not yet been closed.", aKey, mActiveAttribute);

				return false;
			}

			mActiveAttribute = aKey;

			return true;
		}

		/// <summary>
		/// Indents with spaces and declares UTF-8 with a byte order mark, since UTF8Encoding(true)
		/// emits one.
		/// </summary>
		public void SaveToFile(string aPath)
		{
			var settings = new QmlWriteSettings
			{
				IndentionMode = IndentionMode.Spaces,
				DeclarationEncoding = new UTF8Encoding(true),
			};

			Document.SaveToFile(aPath, settings);
		}

		/// <summary>
		/// Uses the document's default write settings, unlike the file and writer variants, which
		/// indent with spaces.
		/// </summary>
		public void SaveToStream(Stream aStream)
		{
			Document.SaveToStream(aStream);
		}

		/// <summary>
		/// Space indentation as in SaveToFile; no declaration encoding is set here.
		/// </summary>
		public void SaveToWriter(TextWriter aWriter)
		{
			var settings = new QmlWriteSettings
			{
				IndentionMode = IndentionMode.Spaces,
			};

			Document.WriteTo(aWriter, settings);
		}

		public bool SetValue(int aValue)
		{
			return SetValue(aValue.ToString(ExportCulture));
		}

		public bool SetValue(ulong aValue)
		{
			return SetValue(aValue.ToString());
		}

		/// <summary>
		/// Ids are written as 0x followed by 16 upper-case hex digits. For example, 255 becomes
		/// "0x00000000000000FF" and 0 becomes "0x0000000000000000".
		/// </summary>
		public bool SetIdValue(ulong aValue)
		{
			return SetValue(string.Format("0x{0:X16}", aValue));
		}

		/// <summary>
		/// Booleans are written as "1" or "0".
		/// </summary>
		public bool SetValue(bool aValue)
		{
			return SetValue(aValue ? "1" : "0");
		}

		public bool SetValue(Guid aValue)
		{
			return SetValue(aValue.ToString());
		}

		public bool SetValue(string aValue)
		{
			return SetValue(aValue, false);
		}

		/// <summary>
		/// With an open key, the value is queued as an attribute, even when it is null or empty,
		/// and the key is closed. Without a key, a non-empty value is appended to the current
		/// element as text, or as CDATA when aRaw is true; null or empty text adds nothing. Returns
		/// true in every case.
		/// </summary>
		public bool SetValue(string aValue, bool aRaw)
		{
			if (mActiveAttribute != null)
			{
				mPendingAttributes.Add(mActiveAttribute, aValue);
				mActiveAttribute = null;
			}
			else if (!string.IsNullOrEmpty(aValue))
			{
				if (aRaw)
				{
					mCurrentElement.AddNode(new QmlCDataNode(aValue));
				}
				else
				{
					mCurrentElement.AddText(aValue);
				}
			}

			return true;
		}

		public void Dispose()
		{
		}

		public void RegisterId(ulong aId)
		{
			if (!mIds.Contains(aId))
			{
				mIds.Add(aId);
			}
		}

		public void RegisterIdRef(ulong aId)
		{
			if (!mIdRefs.Contains(aId))
			{
				mIdRefs.Add(aId);
			}
		}

		/// <summary>
		/// Lists every id referenced through AddIdRefProperty but never written through
		/// AddIdProperty. For example, references {5, 7} and ids {5} give [7]. Call it after the
		/// whole export.
		/// </summary>
		public void CalculateDeadReferences()
		{
			DeadReferences = new List<ulong>(mIdRefs.Except(mIds));
		}

		/// <summary>
		/// Formats with ExportCulture, so a double 0.25 becomes "0.25"; a null value formats as an
		/// empty string.
		/// </summary>
		public void AddProperty(string aPropertyName, object aPropertyValue)
		{
			SetKey(aPropertyName); SetValue(string.Format(ExportCulture, "{0}", aPropertyValue));
		}

		public void AddProperty(string aPropertyName, string aPropertyValue)
		{
			SetKey(aPropertyName); SetValue(aPropertyValue);
		}

		public void AddProperty(string aPropertyName, DateTime aValue)
		{
			// Converts to UTC and writes the sortable pattern yyyy-MM-ddTHH:mm:ss with a literal Z
			// appended; fractions of a second are dropped.
			SetKey(aPropertyName); SetValue(string.Format(ExportCulture, "{0:s}Z", aValue.ToUniversalTime()));
		}

		public void AddProperty(string aPropertyName, bool aValue)
		{
			SetKey(aPropertyName); SetValue(aValue ? "1" : "0");
		}

		/// <summary>
		/// Writes "#RRGGBB", or "#AARRGGBB" with alpha first when aWithAlpha is set. For example,
		/// R=255, G=128, B=0, A=128 gives "#FF8000", or "#80FF8000" with alpha.
		/// </summary>
		public void AddProperty(string aPropertyName, Color aColor, bool aWithAlpha = false)
		{
			var nativeColor = aColor.NativeColor;
			string rgb = string.Format("{0:X2}{1:X2}{2:X2}", nativeColor.R, nativeColor.G, nativeColor.B);

			if (aWithAlpha)
			{
				rgb = string.Format("{0:X2}{1}", nativeColor.A, rgb);
			}
			AddProperty(aPropertyName, "#" + rgb);
		}

		public void AddIdProperty(ulong aPropertyValue)
		{
			AddIdProperty(null, aPropertyValue);
		}

		/// <summary>
		/// A zero id writes nothing at all. Otherwise the attribute, named "Id" unless another name
		/// is given, is written in hex form and recorded as a defined id.
		/// </summary>
		public void AddIdProperty(string aPropertyName, ulong aPropertyValue)
		{
			if (aPropertyValue == 0)
				return;

			SetKey(string.IsNullOrEmpty(aPropertyName) ? "Id" : aPropertyName);
			SetIdValue(aPropertyValue);
			RegisterId(aPropertyValue);
		}

		public void AddIdRefProperty(string aPropertyName, ulong aPropertyValue)
		{
			AddIdRefProperty(aPropertyName, aPropertyValue, false);
		}

		/// <summary>
		/// A zero id is still written as "0x0000000000000000" unless aSuppressWhenEmpty is set, but
		/// it is never recorded as a reference, so empty references never count as dead. The
		/// attribute name defaults to "IdRef".
		/// </summary>
		public void AddIdRefProperty(string aPropertyName, ulong aPropertyValue, bool aSuppressWhenEmpty)
		{
			if (aPropertyValue == 0 && aSuppressWhenEmpty)
				return;

			SetKey(string.IsNullOrEmpty(aPropertyName) ? "IdRef" : aPropertyName);
			SetIdValue(aPropertyValue);

			if (aPropertyValue != 0)
				RegisterIdRef(aPropertyValue);
		}

		/// <summary>
		/// True when the text holds a line break, an angle bracket, a quote or an ampersand. For
		/// example, "a&lt;b" is written as CDATA while "ab" stays plain text; null and empty give
		/// false.
		/// </summary>
		public bool NeedsRaw(string aValue)
		{
			return !string.IsNullOrEmpty(aValue) && aValue.IndexOfAny(EscapedCharacters) >= 0;
		}

		#region Primitives

		/// <summary>
		/// Writes either an element named aName holding 1 or 0, or a Boolean element with a Name
		/// attribute holding the value; a null value leaves the element empty.
		/// </summary>
		public void WriteBoolean(string aName, bool? aValue, bool aNameAsElementName)
		{
			if (aNameAsElementName)
			{
				Begin(aName);
				if (aValue.HasValue)
					SetValue(aValue.Value);
				End();
			}
			else
			{
				Begin("Boolean");
				AddProperty("Name", aName);
				if (aValue.HasValue)
					SetValue(aValue.Value);
				End();
			}
		}

		public void WriteBoolean(string aName, bool aValue)
		{
			WriteBoolean(aName, aValue, true);
		}

		public void WriteString(string aName, string aValue, bool aNameAsElementName)
		{
			WriteNamedElement(aNameAsElementName, aName, "String", aValue);
		}

		public void WriteString(string aName, string aValue)
		{
			WriteString(aName, aValue, true);
		}

		/// <summary>
		/// A null value becomes an empty string, so the element is written with no text; any other
		/// value is formatted with ExportCulture.
		/// </summary>
		public void WriteNumber(string aName, object aValue, bool aNameAsElementName)
		{
			var stringValue = string.Empty;
			if (aValue != null)
			{
				stringValue = string.Format(ExportCulture, "{0}", aValue);
			}

			WriteNamedElement(aNameAsElementName, aName, "Number", stringValue);
		}

		public void WriteNumber(string aName, object aValue)
		{
			WriteNumber(aName, aValue, true);
		}

		/// <summary>
		/// Uses the same UTC sortable format with a trailing Z as the DateTime overload of
		/// AddProperty.
		/// </summary>
		public void WriteDate(string aName, DateTime aValue, bool aNameAsElementName)
		{
			var value = string.Format(ExportCulture, "{0:s}Z", aValue.ToUniversalTime());
			WriteNamedElement(aNameAsElementName, aName, "Date", value);
		}

		public void WriteDate(string aName, DateTime aValue)
		{
			WriteDate(aName, aValue, true);
		}

		/// <summary>
		/// Used for null or empty collections, so the element still appears, carrying Count="0".
		/// </summary>
		public void WriteEmptyContainter(string aName)
		{
			Begin(aName);
			SetKey("Count");
			SetValue(0);
			End();
		}

		/// <summary>
		/// Shared shape for the primitives: the property name becomes either the element name or a
		/// Name attribute on a tag element. The value switches to CDATA when NeedsRaw finds
		/// characters that need escaping.
		/// </summary>
		public void WriteNamedElement(bool aNameAsElementName, string aPropertyName, string aTagName, string aValue)
		{
			if (aNameAsElementName)
			{
				Begin(aPropertyName);
				SetValue(aValue, NeedsRaw(aValue));
				End();
			}
			else
			{
				Begin(aTagName);
				AddProperty("Name", aPropertyName);
				SetValue(aValue, NeedsRaw(aValue));
				End();
			}
		}

		#endregion
		#region LTD

		/// <summary>
		/// Reads the property's per-language texts from the model through ConvertHelper and writes
		/// them without markup.
		/// </summary>
		public void WriteLocalizedText(BusinessModel aModel, string aPropertyName, bool aPropertyNameAsElementName)
		{
			var ltd = ConvertHelper.GetLanguageTextsDictionary(aModel, aPropertyName);

			WriteLanguageTextDictionary(aPropertyName, ltd, aPropertyNameAsElementName);
		}

		public void WriteLocalizedText(BusinessModel aModel, string aPropertyName, string aElementName)
		{
			var ltd = ConvertHelper.GetLanguageTextsDictionary(aModel, aPropertyName);

			WriteLanguageTextDictionary(aPropertyName, ltd, aElementName);
		}

		public void WriteLocalizedText(BusinessModel aModel, string aPropertyName)
		{
			WriteLocalizedText(aModel, aPropertyName, true);
		}

		/// <summary>
		/// Writes nothing when the text has no string dictionary. Non-localizable text is written
		/// as one plain string taken from the unlocalized-language entry, or an empty string when
		/// that entry is absent; localizable text is written as the full per-language list.
		/// </summary>
		public void WriteLocalizedText(ElravoMultiLanguageText aText, string aName, bool aIsLocalizable, bool aNameAsElementName)
		{
			var ltd = aText.Strings;

			if (ltd == null)
				return;

			if (!aIsLocalizable)
			{
				string text;
				WriteString(aName, ltd.TryGetValue(CommonConsts.sUnlocalizedStringLanguageId, out text) ? text : string.Empty, aNameAsElementName);
			}
			else
			{
				WriteLanguageTextDictionary(aName, ltd, aNameAsElementName);
			}
		}

		public void WriteLocalizedText(ElravoMultiLanguageText aText, string aName, bool aIsLocalizable)
		{
			WriteLocalizedText(aText, aName, aIsLocalizable, true);
		}

		/// <summary>
		/// Unlike the other localized writers, a null dictionary writes nothing here. Markup is
		/// kept or stripped according to the owner's ExportMarkup setting.
		/// </summary>
		public void WriteLocalizedMarkupText(BusinessModel aModel, string aPropertyName)
		{
			var ltd = ConvertHelper.GetLanguageTextsDictionary(aModel, aPropertyName);

			if (ltd == null)
				return;

			WriteLanguageMarkupTextDictionary(aPropertyName, ltd, true, Settings.ExportMarkup);
		}

		/// <summary>
		/// Opens the container and queues Count, which is 0 for a null dictionary, plus
		/// HasMarkup="1" when markup is kept. It then writes one LocalizedString child per entry,
		/// with a Lang attribute derived from the entry's key. The queued attributes reach the
		/// container when the first child begins or, with no entries, when the container ends.
		/// Without markup, each text is stripped to plain before NeedsRaw decides on CDATA.
		/// </summary>
		private void WriteLanguageMarkupTextDictionary(string aName, LanguageTextsDictionary aLtd, bool aNameAsElementName, bool aUseMarkup)
		{
			if (aNameAsElementName)
			{
				Begin(aName);
			}
			else
			{
				Begin("LocalizableText");
				AddProperty("Name", aName);
			}

			AddProperty("Count", aLtd == null ? 0 : aLtd.Count);

			if (aUseMarkup)
			{
				AddProperty("HasMarkup", true);
			}

			if (aLtd != null)
			{
				foreach (var text in aLtd)
				{
					Begin("LocalizedString");
						AddProperty("Lang", ConvertHelper.GetLCIDString(text.Key));

						var value = text.Value;
						if (!aUseMarkup)
						{
							value = RTBMarkupUtils.GetPlain(value);
						}
						SetValue(value, NeedsRaw(value));
					End();

				}
			}
			End();
		}

		private void WriteLanguageTextDictionary(string aName, LanguageTextsDictionary aLtd, bool aNameAsElementName)
		{
			WriteLanguageMarkupTextDictionary(aName, aLtd, aNameAsElementName, false);
		}

		/// <summary>
		/// The element is named aElementName, and the dictionary is always written plain, without
		/// markup.
		/// </summary>
		private void WriteLanguageTextDictionary(string aName, LanguageTextsDictionary aLtd, string aElementName)
		{
			WriteLanguageTextDictionary(aElementName, aLtd, true);
		}		
		
		#endregion

		#region Color
		
		/// <summary>
		/// Writes "#RRGGBB" text and drops alpha; for example, opaque red gives "#FF0000".
		/// </summary>
		public void WriteColor(string aName, Color aColor, bool aNameAsElementName)
		{
			var nativeColor = aColor.NativeColor;
			string value = string.Format("#{0:X2}{1:X2}{2:X2}", nativeColor.R, nativeColor.G, nativeColor.B);

			WriteNamedElement(aNameAsElementName, aName, "Color", value);
		}

		/// <summary>
		/// Alpha comes first; for example, red with A=128 gives "#80FF0000".
		/// </summary>
		public void WriteColorWithAlpha(string aName, Color aColor, bool aNameAsElementName)
		{
			var nativeColor = aColor.NativeColor;
			string value = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", nativeColor.A, nativeColor.R, nativeColor.G, nativeColor.B);

			WriteNamedElement(aNameAsElementName, aName, "Color", value);
		}

		public void WriteColorWithAlpha(string aName, Color aColor)
		{
			WriteColorWithAlpha(aName, aColor, true);
		}

		public void WriteColor(string aName, Color aColor)
		{
			WriteColor(aName, aColor, true);
		}

		#endregion

		#region Collections

		/// <summary>
		/// Default counting predicate: every non-null item counts.
		/// </summary>
		public bool DefaultCount(object aObject)
		{
			return aObject != null;
		}

		/// <summary>
		/// A null or empty collection becomes an element with Count="0". Otherwise the element gets
		/// Count equal to the collection size, and each item is passed to aWriteFunction, which
		/// writes inside the open element.
		/// </summary>
		public void WriteCollection(ICollection aCollection, string aName, Action<ExportContext, object> aWriteFunction, Func<object, bool> aCountFunction)
		{
			if (aCollection == null || aCollection.Count == 0)
			{
				WriteEmptyContainter(aName);
			}
			else
			{
				if (aCollection.Count == 0)
					return;

				var size = aCollection.Count;
				Begin(aName);
				SetKey("Count");
				SetValue( size );

				foreach ( var value in aCollection )
				{
					aWriteFunction.Invoke( this, value );
				}
				End();
			}
		}

		/// <summary>
		/// Opens no element of its own; it only queues a Count attribute for the currently open
		/// element. Count is the number of items the predicate accepts, and when that is zero no
		/// item is written. A null collection does not even write Count.
		/// </summary>
		public void WriteCollection(ICollection aCollection, Action<ExportContext, object> aWriteFunction, Func<object, bool> aCountFunction)
		{
			if (aCollection == null)
				return;

			int size = aCollection.Cast<object>().Count(aCountFunction);
			AddProperty("Count", size);

			if (size == 0)
				return;
			
			foreach ( var value in aCollection )
			{
				aWriteFunction.Invoke( this, value );
			}
		}

		public void WriteCollection( ICollection aCollection, string aName, Action<ExportContext, object> aWriteFunction )
		{
			WriteCollection( aCollection, aName, aWriteFunction, DefaultCount );
		}

		public void WriteCollection( ICollection aCollection, Action<ExportContext, object> aWriteFunction )
		{
			WriteCollection(aCollection, aWriteFunction, DefaultCount);
		}

		#endregion
		#region Reference

		/// <summary>
		/// True for a zero id, which is written as an empty reference, and for a non-zero id whose
		/// model resolves; used as the count predicate, so unresolved references, which write
		/// nothing, are not counted.
		/// </summary>
		public bool CheckModelDependency(ModelDependency aDependency)
		{
			if (aDependency.CurrentModel.Id == 0)
				return true;

			return aDependency.CurrentModel.Model != null;
		}

		/// <summary>
		/// Null dependencies and dependencies with id 0 are still written, as a reference with a
		/// zero IdRef. An unresolved model, or the non-existing-reference marker id, is reported as
		/// a soft error and writes no element. A resolved target that violates its constraints is
		/// reported and still written.
		/// </summary>
		public void WriteNamedModelDependency(ModelDependency aDependency, string aName, bool aNameAsElementName)
		{
			if (aDependency == null || aDependency.CurrentModel.Id == 0)
			{
				WriteNamedIdReference(aName, 0, aNameAsElementName);
			}
			else
			{
				// The parent id, or 0 when there is no parent, is used only in the error messages.
				var dependencyParentId = aDependency.Parent != null ? aDependency.Parent.Id : 0;
				var reference = aDependency.CurrentModel.Model;
				var id = aDependency.CurrentModel.Id;
				if (reference == null || id == ModelDependencyHelper.sNonExistingReferenceGuid)
				{
					if (id != ModelDependencyHelper.sNonExistingReferenceGuid)
					{
						AddSoftError("Property '{0}' of object '{1}' has broken reference to {2}!", aName, dependencyParentId.GetFormattedLongId(), aDependency.CurrentModel.Id.GetFormattedLongId());
					}
					else
					{
						AddSoftError("Property '{0}' of Object '{1}' refers to a not created entity!", aName, dependencyParentId.GetFormattedLongId());
					}
				}
				else
				{
					if (!aDependency.IsCurrentModelValid)
					{
						AddSoftError("Property '{0}' of object '{1}' references model '{2}' ({3}) which is not satisfying all of its constraints!", aName, dependencyParentId.GetFormattedLongId(), aDependency.CurrentModel.Id.GetFormattedLongId(), aDependency.CurrentModel.BaseModel.GetDisplayName());
					}

					WriteNamedIdReference(aName, aDependency.CurrentModel.Id, aNameAsElementName);
				}
			}
		}

		public void WriteNamedModelDependency(ModelDependency aDependency, string aName)
		{
			WriteNamedModelDependency(aDependency, aName, true);
		}

		/// <summary>
		/// Writes a "Reference" element for a zero id or a resolved model; an unresolved model is
		/// only reported as a soft error, which names the dependency by its own BaseModel id.
		/// </summary>
		public void WriteModelDependency(ExportContext aContext, ModelDependency aDependency)
		{
			if (aDependency.CurrentModel.Id == 0)
			{
				WriteNamedIdReference("Reference", aDependency.CurrentModel.Id, true);
			}
			else
			{
				var dependencyParentId = aDependency.Parent != null ? aDependency.Parent.Id : 0;
				var reference = aDependency.CurrentModel.Model;
				if (reference == null)
				{
					AddSoftError(
						string.Format(
							"Model dependency {0} (parent: {1}) has broken reference to {2}!",
							((BaseModel) aDependency).Id.GetFormattedLongId(),
							dependencyParentId.GetFormattedLongId(),
							aDependency.CurrentModel.Id.GetFormattedLongId()));
				}
				else
				{
					if (!aDependency.IsCurrentModelValid)
					{
						AddSoftError(
								"Model dependency {0} (parent: {1}) references model {2} ({3}) which is not satisfying all of its constraints!",
								((BaseModel) aDependency).Id.GetFormattedLongId(),
								dependencyParentId.GetFormattedLongId(),
								aDependency.CurrentModel.Id.GetFormattedLongId(),
								aDependency.CurrentModel.BaseModel.GetDisplayName());
					}

					WriteNamedIdReference("Reference", aDependency.CurrentModel.Id, true);
				}
			}
		}

		public void WriteNamedModelReference(IModelReference aReference, string aName)
		{
			WriteNamedModelReference(aReference, aName, true);
		}

		/// <summary>
		/// A zero id is written as an empty reference; a non-zero id whose model is missing is
		/// reported as a soft error and writes nothing.
		/// </summary>
		public void WriteNamedModelReference(IModelReference aReference, string aName, bool aNameAsElementName)
		{
			if (aReference.Id == 0)
			{
				WriteNamedIdReference(aName, aReference.Id, aNameAsElementName);
			}
			else
			{
				var model = aReference.BaseModel;
				if (model == null)
				{
					AddSoftError(string.Format("Model with id {0} is missing!", aReference.Id.GetFormattedLongId()));
				}
				else
				{
					WriteNamedIdReference(aName, aReference.Id, aNameAsElementName);
				}
			}
		}

		/// <summary>
		/// Writes either an element named aName with an IdRef attribute, or a NamedReference
		/// element with Name and IdRef attributes. The id goes through AddIdRefProperty, so
		/// non-zero ids are recorded for dead-reference detection.
		/// </summary>
		public void WriteNamedIdReference(string aName, ulong aId, bool aNameAsElementName)
		{
			if (aNameAsElementName)
			{
				Begin(aName);

				AddIdRefProperty("IdRef", aId);
				End();
			}
			else
			{
				Begin("NamedReference");
				SetKey("Name");
				SetValue(aName);

				AddIdRefProperty("IdRef", aId);
				End();
			}
		}

		#endregion
		#region Custom type features

		/// <summary>
		/// Writes a Count attribute, then one EnumValue child per entry holding the numeric value,
		/// the technical name and the localized DisplayName read from the entry.
		/// </summary>
		public void WriteEnumTraitValueDefinition(string aName, EnumTraitValueDefinition aEnumTraitValueDefinition, bool aIsLocalizable)
		{
			Begin(aName);
			AddProperty("Count", aEnumTraitValueDefinition.Entries.Count);

			foreach (var entry in aEnumTraitValueDefinition.Entries)
			{
				Begin("EnumValue");
					WriteNumber("Value", entry.Value);
					WriteString("TechnicalName", entry.TechnicalName);
					WriteLocalizedText(entry, "DisplayName");
				End();
			}

			End();
		}

		/// <summary>
		/// Writes a References element with a Name attribute. A null collection gives Count="0".
		/// Otherwise Count includes only dependencies that CheckModelDependency accepts, and each
		/// dependency is passed to WriteModelDependency.
		/// </summary>
		public void WriteReferenceStripTraitValueModelDependencyCollection(string aName, ReferenceStripTraitValueModelDependencyCollection aReferenceStripTraitValueModelDependencyCollection)
		{
			Begin("References");
			AddProperty("Name", aName);

			if (aReferenceStripTraitValueModelDependencyCollection == null)
			{
				AddProperty("Count", 0);
			}
			else
			{
				var modelDependencies = aReferenceStripTraitValueModelDependencyCollection.ModelDependencies;
				WriteCollection(modelDependencies, (aCtx, aX) => WriteModelDependency(aCtx, aX as ModelDependency), aX => CheckModelDependency(aX as ModelDependency));
			}
				
			End();
		}

		/// <summary>
		/// Copies only the X and Y of each world point into WPF points, keeping the order.
		/// </summary>
		public List<Point> WorldPointsToPoints(IList<WorldPoint> aWorldPoints)
		{
			var points = new List<Point>(aWorldPoints.Count);
			foreach (var worldPoint in aWorldPoints)
			{
				points.Add(new Point(worldPoint.X, worldPoint.Y));
			}

			return points;
		}

		/// <summary>
		/// Applies the matrix first and then the offset, replacing each point in place. For
		/// example, with the identity matrix and offset (10, 5), point (1, 2) becomes (11, 7).
		/// </summary>
		public void TransformPoints(ref List<Point> aPoints, Matrix aMatrix, double aOffsetX, double aOffsetY)
		{
			for (int i = 0; i < aPoints.Count; ++i)
			{
				var lTransformedPoint = aMatrix.Transform(aPoints[i]);
				// Point is a value type, so Offset changes only this local copy; the assignment
				// below stores it back into the list.
				lTransformedPoint.Offset(aOffsetX, aOffsetY);
				aPoints[i] = lTransformedPoint;
			}
		}

		/// <summary>
		/// Writes all points as one text value "x,y x,y" using ExportCulture, and trims the
		/// trailing space. For example, (1.5, 2) and (3, 4) give "1.5,2 3,4". The builder capacity
		/// assumes nine characters per vertex.
		/// </summary>
		public void WriteVertices(IList<Point> aVertices, string aType)
		{
			Begin("Vertices");
			AddProperty("Reference", aType);
			AddProperty("Count", aVertices.Count);
			var sb = new StringBuilder(aVertices.Count * 9);

			foreach (var vertex in aVertices)
			{
				sb.AppendFormat(ExportCulture, "{0},{1} ", vertex.X, vertex.Y);
			}

			SetValue(sb.ToString().Trim());
			End();
		}

		/// <summary>
		/// Writes a Transformation element holding rotation, pivot and both axes, plus a
		/// Translation for diagram items only. It then adds the shape's own matrix as text and, for
		/// shapes, the transformed bounding box. It returns the same matrix it wrote.
		/// </summary>
		public Matrix WriteTransformationInfo(IModelWithTransform aModel)
		{
			var diagramItem = aModel as IDiagramItem;

			Begin("Transformation");
			WriteNumber("Rotation", aModel.TransformRotation);
			Begin("Pivot");
			AddProperty("X", aModel.TransformPivotX);
			AddProperty("Y", aModel.TransformPivotY);
			End();

			Begin("XAxis");
			AddProperty("X", aModel.TransformXAxisX);
			AddProperty("Y", aModel.TransformXAxisY);
			End();

			Begin("YAxis");
			AddProperty("X", aModel.TransformYAxisX);
			AddProperty("Y", aModel.TransformYAxisY);
			End();

			// we need X and Y since the shape has an own x/y
			if (diagramItem != null)
			{
				Begin("Translation");
				AddProperty("X", diagramItem.Position.X);
				AddProperty("Y", diagramItem.Position.Y);
				End();
			}

			// we export the shape's own transformation matrix only (diagram item's localToParentMatrix will contain its translation only)
			var matrix = TransformationHelper.BuildMatrix(aModel);

			// A row-major 3x3 affine matrix with a fixed third column; for example, the identity
			// matrix is written as "1 0 0.0 0 1 0.0 0 0 1.0".
			var matrixText = string.Format(ExportCulture, "{0} {1} 0.0 {2} {3} 0.0 {4} {5} 1.0",
				matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY);

			WriteNamedElement(true, "TransformMatrix", "TransformMatrix", matrixText);

			// write bounds for shapes
			var shape = aModel as ICShape;
			if (shape != null)
			{
				var bounds = LocationHelper.CalcTransformedBoundingBox(shape);
			    WriteRect("Bounds", bounds);
			}

			End();

			return matrix;
		}

		public void WritePosition(IDiagramItem aModel)
		{
			Begin("Position");
			AddProperty("X", aModel.Position.X);
			AddProperty("Y", aModel.Position.Y);
			End();
		}

		public void WriteSize(IDiagramItem aModel)
		{
			Begin("Size");
			AddProperty("Width", aModel.Size.Width);
			AddProperty("Height", aModel.Size.Height);
			End();
		}

		/// <summary>
		/// Maps Left, Top, Right and Bottom to MinX, MinY, MaxX and MaxY. For example, Rect(10, 20,
		/// 30, 40) gives 10, 20, 40 and 60.
		/// </summary>
		public void WriteRect(string aName, Rect aRect)
		{
			Begin(aName);
			AddProperty("MinX", aRect.Left);
			AddProperty("MinY", aRect.Top);
			AddProperty("MaxX", aRect.Right);
			AddProperty("MaxY", aRect.Bottom);
			End();
		}

		public void WriteZIndex(IDiagramItem aModel)
		{
			WriteNumber("ZIndex", aModel.ZIndex);
		}

		/// <summary>
		/// Containers that also carry a preview image asset are written by the asset overload. Any
		/// other container references itself by its own id, which is recorded as a reference, with
		/// Mode "Auto" and a ViewBox only when the box is not empty.
		/// </summary>
		public void WritePreviewImage(IModelWithPreviewImageViewBox aContainer)
		{
			if (aContainer is IModelWithPreviewImage)
			{
				WritePreviewImage(aContainer as IModelWithPreviewImage);
				return;
			}

			Begin("PreviewImage");
				AddIdRefProperty("IdRef", aContainer.Id);
				AddProperty("Mode", "Auto");

				var viewBox = aContainer.PreviewImageViewBox;
				if (!viewBox.IsEmpty)
				{
					Begin("ViewBox");
						AddProperty("MinX", viewBox.Left);
						AddProperty("MinY", viewBox.Top);
						AddProperty("MaxX", viewBox.Right);
						AddProperty("MaxY", viewBox.Bottom);
					End();
				}
			End();
		}

		/// <summary>
		/// Nothing is written when there is no asset model. The reference points at the asset's
		/// current model, the mode is written in its text form, and the view box is written only
		/// when it is not empty.
		/// </summary>
		public void WritePreviewImage(IModelWithPreviewImage aContainer)
		{
			// skip if no asset set
			if (aContainer.PreviewImageAsset == null || aContainer.PreviewImageAsset.CurrentModel == null)
				return;

			Begin("PreviewImage");
				AddIdRefProperty("IdRef", aContainer.PreviewImageAsset.CurrentModel != null ? aContainer.PreviewImageAsset.CurrentModel.Id : aContainer.PreviewImageAsset.Id);
				AddProperty("Mode", aContainer.PreviewImageViewBoxMode);

				var viewBox = aContainer.PreviewImageViewBox;
				if (!viewBox.IsEmpty)
					WriteRect("ViewBox", viewBox);
			End();
		}

	    /// <summary>
	    /// Writes a References element with a Name attribute and a Count of the non-null models,
	    /// then one Reference element per model; a null list writes no Count.
	    /// </summary>
	    public void WriteQueryReferenceStripCollection(string aName, List<BaseModel> aModels)
		{
			Begin("References");
			AddProperty("Name", aName);

			WriteCollection(aModels, (aCtx, aX) =>
			{
				var model = aX as BaseModel;
				WriteNamedIdReference("Reference", model.Id, true);
			});

			End();
		}

		/// <summary>
		/// Writes flat child elements into the open element, one group per object kind. Spots and
		/// links write style kind and size as enum names instead of a numeric display-name size;
		/// text writes only its drop shadow.
		/// </summary>
		public void WriteLocationSettings(ILocationSettings aLocationSettings)
		{
			WriteBoolean("ShowDisplayNameForZone", aLocationSettings.ShowDisplayNameForZone);
			WriteBoolean("DropShadowForZone", aLocationSettings.DropShadowForZone);
			WriteNumber("DisplayNameSizeForZone", aLocationSettings.DisplayNameSizeForZone);
			WriteColor("DisplayNameColorForZone", aLocationSettings.DisplayNameColorForZone);

			WriteBoolean("ShowDisplayNameForPath", aLocationSettings.ShowDisplayNameForPath);
			WriteBoolean("DropShadowForPath", aLocationSettings.DropShadowForPath);
			WriteNumber("DisplayNameSizeForPath", aLocationSettings.DisplayNameSizeForPath);
			WriteColor("DisplayNameColorForPath", aLocationSettings.DisplayNameColorForPath);

			WriteBoolean("ShowDisplayNameForImage", aLocationSettings.ShowDisplayNameForImage);
			WriteBoolean("DropShadowForImage", aLocationSettings.DropShadowForImage);
			WriteNumber("DisplayNameSizeForImage", aLocationSettings.DisplayNameSizeForImage);
			WriteColor("DisplayNameColorForImage", aLocationSettings.DisplayNameColorForImage);

			WriteBoolean("ShowDisplayNameForSpot", aLocationSettings.ShowDisplayNameForSpot);
			WriteBoolean("DropShadowForSpot", aLocationSettings.DropShadowForSpot);
			WriteColor("DisplayNameColorForSpot", aLocationSettings.DisplayNameColorForSpot);
			WriteString("SpotStyleKind", aLocationSettings.SpotStyleKind.ToString());
			WriteString("SpotStyleSize", aLocationSettings.SpotStyleSize.ToString());

			WriteBoolean("ShowDisplayNameForLink", aLocationSettings.ShowDisplayNameForLink);
			WriteBoolean("DropShadowForLink", aLocationSettings.DropShadowForLink);
			WriteColor("DisplayNameColorForLink", aLocationSettings.DisplayNameColorForLink);
			WriteString("LinkStyleKind", aLocationSettings.LinkStyleKind.ToString());
			WriteString("LinkStyleSize", aLocationSettings.LinkStyleSize.ToString());

			WriteBoolean("DropShadowForText", aLocationSettings.DropShadowForText);
		}

		/// <summary>
		/// The background image reference is written only in Image mode and the background color
		/// only in Color mode. The modes, the positioning, the gradient and the duration are always
		/// written.
		/// </summary>
		public void WriteJourneyPointSettings(IJourneyPointSettings aSettings)
		{
			var bgImageMode = aSettings.GetBackgroundImageMode();
			WriteString("BackgroundImageMode", bgImageMode.ToString());
			if (bgImageMode == JourneyPointBackgroundImageModes.Image)
				WriteNamedModelReference(aSettings.GetBackgroundImage(), "BackgroundImage");
			WriteString("BackgroundImagePositioningMode", aSettings.GetBackgroundImagePositioningMode().ToString());

			var bgColorMode = aSettings.GetBackgroundColorMode();
			WriteString("BackgroundColorMode", bgColorMode.ToString());
			if (bgColorMode == JourneyPointBackgroundColorModes.Color)
				WriteColor("BackgroundColor", aSettings.GetBackgroundColor());
			WriteString("BackgroundColorGradientMode", aSettings.GetBackgroundColorGradientMode().ToString());

			WriteNumber("Duration", aSettings.GetDuration());
		}

		/// <summary>
		/// Writes the point settings first, then the transition mode.
		/// </summary>
		public void WriteJourneySettings(IJourneySettings aSettings)
		{
			WriteJourneyPointSettings(aSettings);
			WriteString("TransitionMode", aSettings.GetTransitionMode().ToString());
		}

		/// <summary>
		/// The outline color includes alpha, as "#AARRGGBB"; size and style are formatted with
		/// ExportCulture.
		/// </summary>
		public void WriteOutlineProps(IModelWithOutline aModel)
		{
			Begin("Outline");
				AddProperty("Color", aModel.OutlineColor, true);
				AddProperty("Size", aModel.OutlineSize);
				AddProperty("Style", aModel.OutlineStyle);
			End();
		}

		/// <summary>
		/// The model must also implement IModelWithBackgroundColor; otherwise the as-cast yields
		/// null and reading BackgroundColor throws. The color is written with alpha.
		/// </summary>
		public void WriteFillProps(IBackgroundColorAsFillColor aModel)
		{
			Begin("Fill");
				AddProperty("Color", (aModel as IModelWithBackgroundColor).BackgroundColor, true);
			End();
		}

		/// <summary>
		/// Writes a Count attribute, then one Anchor per anchor, with the color written without
		/// alpha as "#RRGGBB".
		/// </summary>
		public void WriteAnchors(IModelWithAnchors aModel)
		{
			Begin("Anchors");
				AddProperty("Count", aModel.Anchors.Count);
				foreach (var anchor in aModel.Anchors)
				{
					Begin("Anchor");
						AddProperty("X", anchor.AnchorPosition.X);
						AddProperty("Y", anchor.AnchorPosition.Y);
						AddProperty("Color", anchor.AnchorColor, false);
						AddProperty("Size", anchor.AnchorSize);
					End();
				}
			End();
		}

		/// <summary>
		/// Each flag suppresses one value. Display-name values are written only for models with a
		/// customizable display name, and drop shadow only for models that support it. For shapes
		/// that are also diagram items, the display-name position is the pivot shifted by the item
		/// position; for example, pivot (5, 5) at position (100, 200) gives (105, 205).
		/// </summary>
		public void WriteDisplayNameSettings(BaseModel aModel, bool aWriteShowDisplayName = true, bool aWriteColor = true, bool aWriteSize = true, bool aWriteDropShadow = true)
		{
			var model = aModel as ICModelWithCustomizableDisplayName;
			if (model != null)
			{
				if (aWriteShowDisplayName)
				{
					WriteBoolean("ShowDisplayName", model.ShowDisplayName);
				}

				if (aWriteColor)
				{
					WriteColor("DisplayNameColor", model.DisplayNameColor);
				}

				if (aWriteSize)
				{
					WriteNumber("DisplayNameSize", model.DisplayNameSize);
				}
			}

			var dropShadowModel = aModel as ICModelWithDropShadow;
			if (dropShadowModel != null)
			{
				if (aWriteDropShadow)
				{
					WriteBoolean("DropShadow", dropShadowModel.DropShadow);
				}
			}

			var shape = aModel as ICShape;
			var diagramItem = aModel as DiagramItem;
			if (shape != null && diagramItem != null)
			{
				Begin("DisplayNamePosition");
				AddProperty("X", shape.PivotX + diagramItem.Position.X);
				AddProperty("Y", shape.PivotY + diagramItem.Position.Y);
				End();
			}
		}

		#endregion

		/// <summary>
		/// Caches the detected data type per trait id. The cache is not cleared by Reset, so each
		/// trait is detected once per ExportContext, even across documents.
		/// </summary>
		public ModelTypeRegistry.TypeInfo GetTypeInfo(TraitOverride aTrait)
		{
			ModelTypeRegistry.TypeInfo lTypeInfo;
			if (mFeatureTypeInfos.TryGetValue(aTrait.Id, out lTypeInfo))
				return lTypeInfo;

			lTypeInfo = ModelTypeRegistry.DetectTraitDataType(aTrait);
			mFeatureTypeInfos[aTrait.Id] = lTypeInfo;
			return lTypeInfo;
		}
	}
}
