/*
 * Stand-in for the editor host: the progress segment that records and prints what a job reports,
 * and the model finder that walks a project depth first.
 */
using System;
using System.Collections.Generic;
using Elravo.Models.General.ModelCustomization;
using Elravo.Utils;

namespace Elravo.ModelFramework.Utils
{
    public class ProgressSegment
    {
        public List<string> Lines { get; } = new List<string>();

        public double MaxProgress { get; private set; }

        public double Progress { get; private set; }

        public void SetMaxProgress(double aMax)
        {
            MaxProgress = aMax;
        }

        public void Step(double aStep)
        {
            Progress += aStep;
        }

        public void ReportProgress(string aMessage, bool aNewLine, LogEntryType aType)
        {
            ReportProgress(aMessage, aType);
        }

        public void ReportProgress(string aMessage, LogEntryType aType)
        {
            var lLine = string.Format("[{0}] {1}", aType, aMessage);
            Lines.Add(lLine);
            Console.WriteLine(lLine);
        }
    }

    public static class SystemModelFinder
    {
        [Flags]
        public enum OdtTraversalFlags
        {
            None = 0,
            IncludeCustomizable = 1,
            ExcludeNonModels = 2,
            IncludeQueries = 4,
        }

        /// <summary>
        /// Walks the tree under aRoot depth first. For each model it calls aPre, then aPre and aPost
        /// for each model it refers to (under the reference's property name, without descending),
        /// then walks its children under "Children", then calls aPost. A callback that returns true
        /// stops the walk.
        /// </summary>
        public static void TraverseOdt(BaseModel aRoot, OdtTraversalFlags aFlags,
            Func<BaseModel, bool> aPreFilter, Func<BaseModel, string, object, bool> aPre,
            Func<BaseModel, bool> aPostFilter, Func<BaseModel, string, object, bool> aPost, object aPayload)
        {
            Walk(aRoot, null, aFlags, aPreFilter, aPre, aPostFilter, aPost, aPayload);
        }

        private static bool Walk(BaseModel aModel, string aPropertyName, OdtTraversalFlags aFlags,
            Func<BaseModel, bool> aPreFilter, Func<BaseModel, string, object, bool> aPre,
            Func<BaseModel, bool> aPostFilter, Func<BaseModel, string, object, bool> aPost, object aPayload)
        {
            if (aModel == null || !IsIncluded(aModel, aFlags))
                return false;
            if ((aPreFilter == null || aPreFilter(aModel)) && aPre != null && aPre(aModel, aPropertyName, aPayload))
                return true;

            foreach (var lReference in aModel.GetReferences())
            {
                var lTarget = lReference.Value;
                if (lTarget == null || !IsIncluded(lTarget, aFlags))
                    continue;
                if ((aPreFilter == null || aPreFilter(lTarget)) && aPre != null && aPre(lTarget, lReference.Key, aPayload))
                    return true;
                if ((aPostFilter == null || aPostFilter(lTarget)) && aPost != null && aPost(lTarget, lReference.Key, aPayload))
                    return true;
            }

            var lHierarchical = aModel as HierarchicalModel;
            if (lHierarchical != null)
            {
                foreach (var lChild in lHierarchical.Children)
                {
                    if (Walk(lChild, "Children", aFlags, aPreFilter, aPre, aPostFilter, aPost, aPayload))
                        return true;
                }
            }

            return (aPostFilter == null || aPostFilter(aModel)) && aPost != null && aPost(aModel, aPropertyName, aPayload);
        }

        private static bool IsIncluded(BaseModel aModel, OdtTraversalFlags aFlags)
        {
            if ((aFlags & OdtTraversalFlags.ExcludeNonModels) != 0 && !(aModel is BusinessModel))
                return false;
            if ((aFlags & OdtTraversalFlags.IncludeCustomizable) == 0 && (aModel is FeatureOverride || aModel is TraitOverride))
                return false;
            return true;
        }
    }
}
