/*
 * Exports a project under one root model. BuildTree first walks the project to fill an ExportNode
 * tree and a per-type set of model ids. ExportContext then writes an Export element holding
 * metadata, settings, a Content section from the registered converters, a Hierarchy section, and
 * any errors, including soft errors for dead references. The result is saved to FileName or,
 * failing that, to ExportStream. The converter registry decides which types are exported, under
 * what name and in what order. Log messages go through Progress, which may be null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Elravo.Api;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.Models.Notes;
using Elravo.Models.Notes.Tools;
using Elravo.Models.Scripting;
using Elravo.Models.Worlds;
using Elravo.Models.Worlds.Tools;
using Elravo.ModelFramework;
using Elravo.Reporting.Shared;
using Elravo.Reporting.XmlContentExport.Aggregators;
using Elravo.Reporting.XmlContentExport.Converters;
using Elravo.Tools.StaticUtils;
using Elravo.Utils;
using Elravo.Utils.Data;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;
using Elravo.Wpf.Framework.Windows;
using Elravo.ModelFramework.Utils;

namespace Elravo.Reporting.XmlContentExport
{
    /// <summary>
    /// One instance holds one traversal's state: BuildTree fills TypeDictionary, RootNode and the
    /// cursor mCurrentNode, and the write steps read them.
    /// </summary>
    public class XmlExport : IReportWorker
    {
        public IReportingPluginHandle ReportHandle
        {
            get; set;
        }

        public ProgressSegment Progress
        {
            get; set;
        }

        public QmlElementNode Configuration
        {
            get; set;
        }

        public string FileName
        {
            get; set;
        }

        public Stream ExportStream
        {
            get;
            set;
        }

        /// <summary>
        /// Only this property, not Settings.ExportQueries, triggers the complexity check in
        /// BuildTree.
        /// </summary>
        public bool ExportQueries
        {
            get; set;
        }

        public XmlReportSettingsModel Settings
        {
            get; set;
        }

        private ExportContext Context { get; set; }

        public BaseModel RootModel
        {
            get; private set;
        }

        /// <summary>
        /// Maps each exact runtime type to the ids registered for it. An id appears at most once
        /// per type.
        /// </summary>
        public Dictionary<Type, HashSet<ulong>> TypeDictionary { get; private set; }

        /// <summary>
        /// Holds no model itself. Its first child is the top of the written hierarchy, and objects
        /// added by RegisterAdditionalObject follow it as further children.
        /// </summary>
        public ExportNode RootNode { get; private set; }

        public XmlExport(BaseModel aRootModel)
        {
            TypeDictionary = new Dictionary<Type, HashSet<ulong>>();
            RootModel = aRootModel;
            Context = new ExportContext(this);
        }

        public virtual void Cancel()
        {
        }

        //
        // convert data
        //
        public bool Execute()
        {
            // Copied here rather than in the constructor, so a Progress assigned after
            // construction still reaches the context.
            Context.Progress = Progress;
            // The query result cache stays on for the whole run and is switched off in finally, on
            // success or failure.
            QueryTools.ResultCacheEnabled = true;
            try
            {
                if (RootModel == null || Context == null) { throw new ArgumentException("Processing error, export not initialized properly"); }
                // The converter registry is rebuilt and both aggregators are reset at the start of
                // every run.
                ConverterRegistration.Instance.Create();
                FeatureAggregator.Instance.Reset();
                TraitAggregator.Instance.Reset();

                LogInfo("Elravo.Export.Xml.OdtScanning.Info");

                // BuildTree returns false when the root is missing or the user declines an overly
                // complex query export. Nothing is then written or saved, yet Execute still
                // returns true.
                if (BuildTree())
                {
                    Context.Begin("Export");
                    // Metadata is added as properties of the Export element before any child
                    // element is opened.
                    WriteMetaInformation();
                    WriteSettings();

                    LogInfo("Elravo.Export.Xml.WriteFlatModels.Info");
                    WriteFlatModels();

                    LogInfo("Elravo.Export.Xml.WriteTopology.Info");

                    WriteHierarchy();

                    // Runs after content and hierarchy are written, so all references recorded
                    // while converting are known. It must also run before WriteExportErrors, which
                    // writes the soft errors it adds.
                    AddDeadReferences();

                    WriteExportErrors();
                    Context.End();

                    // FileName takes priority when both a file name and a stream are set.
                    if (!String.IsNullOrEmpty(FileName))
                    {
                        LogInfo("Elravo.Export.Xml.WriteExportFile.Info");
                        Context.SaveToFile(FileName);
                    }
                    else if (ExportStream != null)
                    {
                        LogInfo("Elravo.Export.Xml.WriteExportStream.Info");
                        Context.SaveToStream(ExportStream);
                    }
                    else
                    {
                        throw new ArgumentException("Processing error, neither filename nor stream are set to write data to");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogError("Elravo.Export.Xml.Unexpected.Error", e.Message);
                var lManifest = ApplicationManifest.Instance;
                if (lManifest.IsInteractive)
                {
                    ApplicationManifest.GetLogger().DumpException(e, "Failed to create XML Export");
                    return false;
                }
                throw;
            }
            finally
            {
                QueryTools.ResultCacheEnabled = false;
            }
        }

        /// <summary>
        /// Attaches a model found outside the traversal directly under the root node, and does so
        /// only on its first registration.
        /// </summary>
        internal void RegisterAdditionalObject(BaseModel aObject)
        {
            if (RegisterObject(aObject))
            {
                RootNode.NewChild(aObject);
            }
        }

        //
        // serialization
        //
        private void WriteMetaInformation()
        {
            if (Context.Settings.WriteNamespace)
            {
                Context.AddProperty("xmlns", "http://schemas.example/articydraft/2.4/XmlContentExport_FullProject.xsd");
            }

            Context.AddProperty("Version", "2.4");
            Context.AddProperty("CreatorTool", "elravo:draft");
            Context.AddProperty("CreatorVersion", GeneralUtils.GetAppVersionString());
            // Local time of the export run.
            Context.AddProperty("CreatedOn", DateTime.Now);
        }

        private void WriteSettings()
        {
            Context.Begin("Settings");
            Context.WriteBoolean("ExportMarkup", Settings.ExportMarkup);
            Context.WriteBoolean("ExportQueries", Settings.ExportQueries);
            Context.WriteBoolean("WriteNamespace", Settings.WriteNamespace);
            Context.WriteBoolean("WriteAllVariables", Settings.WriteAllVariables);
            Context.End();
        }

        /// <summary>
        /// Visits every registered model once, grouped by exporter in registration order and in set
        /// order within a type. Only models whose exact runtime type equals an exporter's
        /// ExportClassType are reached, and ids whose model no longer resolves are skipped.
        /// </summary>
        private void WriteFlatModels(Action<ConverterBase, BaseModel> aCallback)
        {
            var lExporters = ConverterRegistration.Instance.ExporterTypeInstances;
            // align write process to the registration order
            foreach (var lExporter in lExporters)
            {
                HashSet<ulong> lModelRefs;
                if (TypeDictionary.TryGetValue(lExporter.ExportClassType, out lModelRefs))
                {
                    foreach (var lModelRef in lModelRefs)
                    {
                        var lObj = ModelRepository.Instance.GetModel(lModelRef);
                        if (lObj != null)
                        {
                            aCallback(lExporter, lObj);
                        }
                    }
                }
            }
        }

        private void WriteFlatModels()
        {
            // The prepare pass finishes for all models before the Content element is opened and
            // the first model is written.
            WriteFlatModels((aConverter, aModelRef) => aConverter.PrepareConvert(aModelRef, Context));

            Context.Begin("Content");
            WriteFlatModels((aConverter, aModelRef) =>
            {
                if (Progress != null)
                {
                    // One step per model visited, measured against the maximum that BuildTree set
                    // from mRegisteredObjects.
                    Progress.Step(1.0);
                }
                // If ConvertBegin fails, Convert and ConvertEnd are skipped. If Convert fails,
                // ConvertEnd is skipped.
                if (!aConverter.ConvertBegin(aModelRef, Context))
                {
                    return;
                }
                if (!aConverter.Convert(aModelRef, Context))
                {
                    return;
                }
                aConverter.ConvertEnd(aModelRef, Context);
            });
            Context.End();
        }

        private void WriteHierarchy()
        {
            Context.Begin("Hierarchy");

            // Only the root's first child is written, so objects added later as further root
            // children appear in Content but not in Hierarchy.
            if (RootNode.Children.Count > 0)
            {
                WriteHierarchySimpleNode(RootNode.Children[0]);
            }
            Context.End();
        }

        /// <summary>
        /// A Document or Location node hands its whole subtree to its own writer. Other nodes write
        /// their children in traversal order.
        /// </summary>
        private void WriteHierarchySimpleNode(ExportNode aRootElement)
        {
            if (aRootElement.Object is Document)
            {
                WriteDocumentHierarchy(aRootElement);
                return;
            }

            if (aRootElement.Object is Location)
            {
                WriteLocationHierarchy(aRootElement);
                return;
            }

            Context.Begin("Node");
            Context.AddIdProperty("IdRef", aRootElement.Object.Id);
            Context.AddProperty("Type", GetTypeExportName(aRootElement.Object.GetType()));
            foreach (var lChildElement in aRootElement.Children)
            {
                WriteHierarchySimpleNode(lChildElement);
            }
            Context.End();
        }

        private void WriteDocumentHierarchy(ExportNode aRootElement)
        {
            Context.Begin("Node");
            Context.AddIdProperty("IdRef", aRootElement.Object.Id);
            Context.AddProperty("Type", GetTypeExportName(aRootElement.Object.GetType()));

            // Children are sorted by their document ordering value. Connections and models that
            // are not HierarchicalModel are left out of the hierarchy.
            var lSortedList = new ListDictionary<long, ExportNode>();

            foreach (var lChildElement in aRootElement.Children)
            {
                var lModel = lChildElement.Object as HierarchicalModel;
                if (lModel != null && !(lModel is Connection))
                {
                    var lOrdering = DocumentHelper.GetOrderingFor(lModel);
                    lSortedList.Add(lOrdering, lChildElement);
                }
            }
            lSortedList.Sort();

            for (var i=0; i<lSortedList.Count; i++)
            {
                WriteDocumentHierarchy(lSortedList[i]);
            }
            Context.End();
        }

        private void WriteLocationHierarchy(ExportNode aRootElement)
        {
            Context.Begin("Node");
            Context.AddIdProperty("IdRef", aRootElement.Object.Id);
            Context.AddProperty("Type", GetTypeExportName(aRootElement.Object.GetType()));

            // Sorts a copy, so the node's own Children list keeps its order. Every child object
            // must implement IWorldsItem for the cast in the comparison to succeed.
            var lChildren = aRootElement.Children.ToList();
            lChildren.Sort((aLeft, aRight) => LocationHelper.CompareLocationItemsZIndex((IWorldsItem)aLeft.Object, (IWorldsItem)aRight.Object));

            foreach (var lChildElement in lChildren)
            {
                WriteLocationHierarchy(lChildElement);
            }
            Context.End();
        }

        //
        // Error Handling
        //
        private void AddDeadReferences()
        {
            Context.CalculateDeadReferences();
            if (Context.DeadReferences == null || Context.DeadReferences.Count == 0)
            {
                return;
            }

            LogInfo("Elravo.Export.Xml.WriteDeadReferences.Info");

            // Each dead reference becomes one soft error naming the model's formatted long id.
            foreach (var lDeadRef in Context.DeadReferences)
            {
                Context.AddSoftError(String.Format("Model {0} is referenced but not exported!", lDeadRef.GetFormattedLongId()));
            }
        }

        private void WriteExportErrors()
        {
            // The ExportErrors element is written only when errors exist. Hard and soft errors are
            // counted for the summary warning, and any other severity is written but counted in
            // neither.
            if (Context.Errors.Count > 0)
            {
                LogInfo("Elravo.Export.Xml.WriteExportErrors.Info");
                Context.Begin("ExportErrors");
                int lSoftErrors = 0;
                int lHardErrors = 0;
                foreach (var lError in Context.Errors)
                {
                    Context.Begin("Error");
                    Context.AddProperty("Severity", lError.Severity); 
                    Context.SetValue(lError.Text);
                    Context.End();

                    if (lError.Severity == ExportContext.ExportErrorSeverity.Hard)
                    {
                        ++lHardErrors;
                    }
                    if (lError.Severity == ExportContext.ExportErrorSeverity.Soft)
                    {
                        ++lSoftErrors;
                    }
                }
                Context.End();
                AddLogEntry("Elravo.Export.Xml.ErrorSummary.Text", LogEntryType.Warning, lSoftErrors, lHardErrors);
            }
        }

        //
        // Logging
        //
        private void LogInfo(string aFormat, params object[] aParams)
        {
            AddLogEntry(aFormat, LogEntryType.Info, aParams);
        }

        /// <summary>
        /// Calls to this method exist only in DEBUG builds, arguments included.
        /// </summary>
        [Conditional("DEBUG")]
        private void LogTrace(string aFormat, params object[] aParams)
        {
            AddLogEntry(aFormat, LogEntryType.Trace, aParams);
        }

        private void LogError(string aFormat, params object[] aParams)
        {
            AddLogEntry(aFormat, LogEntryType.Error, aParams);
        }

        private void AddLogEntry(string aFormat, LogEntryType aType, params object[] aParams)
        {
            // Without Progress nothing is logged. Otherwise the id is localized and formatted
            // with the parameters, and reported.
            if (Progress == null)
                return;

            var lManifest = ApplicationManifest.Instance;

            var lText = lManifest.TextRepository.LocalizeString(aFormat, aParams);
            Progress.ReportProgress(lText, true, aType);
        }

        [Conditional("DEBUG")]
        private void ImplementationError(string aFormat, params object[] aParams)
        {
            if (Progress == null) return;     // ProgressSegment is nullable
            Progress.ReportProgress(aParams != null ? String.Format(aFormat, aParams) : aFormat, LogEntryType.Error);
        }

        //
        // Helper
        //
        private string GetTypeExportName(Type aType)
        {
            // A type without a converter is written under its CLR type name.
            var lConverter = ConverterRegistration.Instance.GetConverter(aType);
            return lConverter == null ? aType.Name : lConverter.ExportName;
        }

        /// <summary>
        /// Returns true only the first time an id is registered for its exact runtime type, and
        /// false for null. Registering the same model twice gives true then false, and
        /// mRegisteredObjects rises by one.
        /// </summary>
        private bool RegisterObject(BaseModel aObject)
        {
            if (aObject == null) { return false; }
            HashSet<ulong> lRegisteredIDs;
            if (!TypeDictionary.TryGetValue(aObject.GetType(), out lRegisteredIDs))
            {
                lRegisteredIDs = new HashSet<ulong>();
                TypeDictionary.Add(aObject.GetType(), lRegisteredIDs);
            }
            // Add object if not present...
            bool lAdded = !lRegisteredIDs.Contains(aObject.Id);
            if (lAdded)
            {
                lRegisteredIDs.Add(aObject.Id);
                mRegisteredObjects++;
            }
            return lAdded;
        }

        // tree structure synchronized with writer
        private int mRegisteredObjects; // for Progress max
        /// <summary>
        /// Cursor into the tree: PreConversion moves it down into a newly added node, and
        /// PostConversion moves it back to the parent.
        /// </summary>
        private ExportNode mCurrentNode;

        // Filter
        const SystemModelFinder.OdtTraversalFlags ParsingFlags = SystemModelFinder.OdtTraversalFlags.IncludeCustomizable
                                                            | SystemModelFinder.OdtTraversalFlags.ExcludeNonModels
                                                            | SystemModelFinder.OdtTraversalFlags.IncludeQueries;

        private bool BuildTree()
        {
            // Each call starts a fresh tree, resets the cursor and the counter, and then walks the
            // project from RootModel.
            if (RootModel == null) { return false; }
            RootNode = ExportNode.CreateRoot();
            mCurrentNode = RootNode;
            mRegisteredObjects = 0;
            SystemModelFinder.TraverseOdt(RootModel,
                ParsingFlags,
                null,
                PreConversion,
                null,
                PostConversion,
                Context);

            // When the user answers No to the complexity question, false is returned and Execute
            // writes nothing.
            if (ExportQueries && !CheckComplexity()) 
                return false;

            // Basic traits are added under the root even when the traversal never reached them,
            // and ones already registered are ignored.
            foreach (var lTraitRef in TraitManager.Instance.BasicTraitsReferences)
            {
                RegisterAdditionalObject(lTraitRef.Model);
            }


            if (Progress != null)
            {
                // The progress maximum is the count of models newly registered during this build.
                Progress.SetMaxProgress(mRegisteredObjects);
            }
            return true;
        }

        private bool CheckComplexity()
        {
            // Gathers every registered id across all types for the estimate.
            List<ulong> lIds = new List<ulong>();
            foreach (var lTypeIds in TypeDictionary)
            {
                lIds.AddRange(lTypeIds.Value);
            }
            var lComplexity = QueryTools.EstimateComplexity(lIds, true, null);
            // Only complexity above Intermediate prompts the user, and any answer other than No
            // continues the export.
            if (lComplexity > QueryTools.Complexity.Intermediate)
            {
                MessageBoxResult lResult = MessageBoxEx.Show(ApplicationManifest.Instance.TextRepository.LocalizeStringNoFormat("Elravo.Editor.Export.Common.QueriesTooComplex.Text"), null, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                return lResult != MessageBoxResult.No;
            }
            return true;
        }

        private bool IsHierarchyObject(BaseModel aModel, string aPropertyName)
        {
            // Only the start of the traversal (no property name) and models reached through the
            // Children property become tree nodes. Models reached through other properties are not
            // nested.
            if (string.IsNullOrEmpty(aPropertyName) || aPropertyName =="Children") { return true; } // relevant for tree
            return false;
        }

        private bool PreConversion(BaseModel aModel, string aPropertyName, object aPayload)
        {
            // Non-business models are neither registered nor attached.
            if (!(aModel is BusinessModel)) // Filter note objects for now
            {
                return false;
            }
            var lConverter = ConverterRegistration.Instance.GetConverter(aModel.GetType());
            // A node is added only for an exportable converter, a hierarchy path and a first
            // registration. The cursor then moves into that node, so later models nest beneath it.
            if (lConverter != null && lConverter.IsExportable && IsHierarchyObject(aModel, aPropertyName) && RegisterObject(aModel))
            {
                mCurrentNode = mCurrentNode.NewChild(aModel);
                // Children of a global variables folder are registered and attached as leaves
                // straight away, without a converter check.
                if (aModel is GlobalVariablesFolder)
                {
                    var lFolder = aModel as GlobalVariablesFolder;
                    foreach (var lChildModel in lFolder.Children)
                    {
                        if (RegisterObject(lChildModel))
                        {
                            mCurrentNode.NewChild(lChildModel);
                        }
                    }
                }
            }
            return false; // no early out
        }

        private bool PostConversion(BaseModel aModel, string aPropertyName, object aPayload)
        {
            if (!(aModel is BusinessModel)) // Filter note objects for now
            {
                return false;
            }
            var lConverter = ConverterRegistration.Instance.GetConverter(aModel.GetType());
            // Applies the same converter and hierarchy checks as PreConversion, and steps the cursor
            // back up only from the node that PreConversion added for this model.
            if (lConverter != null && lConverter.IsExportable && IsHierarchyObject(aModel, aPropertyName) && mCurrentNode.Object == aModel)
            {
                mCurrentNode = mCurrentNode.Parent;
            }
            return false; // no early out
        }
    }
}
