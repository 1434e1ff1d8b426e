/*
 * Stand-in for the editor host: documents and connections, locations and their items, journeys,
 * global variables and the query complexity estimate, with the ordering and z-index helpers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Elravo.Editor.Journeys;
using Elravo.ModelFramework;
using Elravo.Models;
using Elravo.Models.Journeys;
using Elravo.Models.Tools;
using Color = Elravo.ModelFramework.Types.Color;

namespace Elravo.Models.Notes
{
    public class Document : HierarchicalModel, IModelWithPreviewImage
    {
        public ModelDependency PreviewImageAsset { get; set; }
        public PreviewImageViewBoxModes PreviewImageViewBoxMode { get; set; }
        public Rect PreviewImageViewBox { get; set; } = Rect.Empty;
    }

    public class Connection : HierarchicalModel
    {
        public ModelDependency Source { get; set; }
        public ModelDependency Target { get; set; }
        public Color Color { get; set; }

        public override IEnumerable<KeyValuePair<string, BaseModel>> GetReferences()
        {
            yield return new KeyValuePair<string, BaseModel>("Source", Source != null ? Source.CurrentModel.Model : null);
            yield return new KeyValuePair<string, BaseModel>("Target", Target != null ? Target.CurrentModel.Model : null);
        }
    }
}

namespace Elravo.Models.Notes.Tools
{
    public static class DocumentHelper
    {
        public static long GetOrderingFor(HierarchicalModel aModel)
        {
            return aModel.Ordering;
        }
    }
}

namespace Elravo.Models.Worlds
{
    public class WorldPoint
    {
        public WorldPoint(double aX, double aY)
        {
            X = aX;
            Y = aY;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
    }

    public interface IWorldsItem
    {
        int ZIndex { get; }
    }

    public enum SpotStyleKinds { Circle, Square }
    public enum SpotStyleSizes { Small, Medium, Large }
    public enum LinkStyleKinds { Arrow, Line }
    public enum LinkStyleSizes { Small, Medium, Large }

    public interface ILocationSettings
    {
        bool ShowDisplayNameForZone { get; }
        bool DropShadowForZone { get; }
        double DisplayNameSizeForZone { get; }
        Color DisplayNameColorForZone { get; }
        bool ShowDisplayNameForPath { get; }
        bool DropShadowForPath { get; }
        double DisplayNameSizeForPath { get; }
        Color DisplayNameColorForPath { get; }
        bool ShowDisplayNameForImage { get; }
        bool DropShadowForImage { get; }
        double DisplayNameSizeForImage { get; }
        Color DisplayNameColorForImage { get; }
        bool ShowDisplayNameForSpot { get; }
        bool DropShadowForSpot { get; }
        Color DisplayNameColorForSpot { get; }
        SpotStyleKinds SpotStyleKind { get; }
        SpotStyleSizes SpotStyleSize { get; }
        bool ShowDisplayNameForLink { get; }
        bool DropShadowForLink { get; }
        Color DisplayNameColorForLink { get; }
        LinkStyleKinds LinkStyleKind { get; }
        LinkStyleSizes LinkStyleSize { get; }
        bool DropShadowForText { get; }
    }

    public class Location : HierarchicalModel, ILocationSettings, IModelWithPreviewImageViewBox
    {
        public Rect PreviewImageViewBox { get; set; } = Rect.Empty;

        public bool ShowDisplayNameForZone { get; set; }
        public bool DropShadowForZone { get; set; }
        public double DisplayNameSizeForZone { get; set; }
        public Color DisplayNameColorForZone { get; set; }
        public bool ShowDisplayNameForPath { get; set; }
        public bool DropShadowForPath { get; set; }
        public double DisplayNameSizeForPath { get; set; }
        public Color DisplayNameColorForPath { get; set; }
        public bool ShowDisplayNameForImage { get; set; }
        public bool DropShadowForImage { get; set; }
        public double DisplayNameSizeForImage { get; set; }
        public Color DisplayNameColorForImage { get; set; }
        public bool ShowDisplayNameForSpot { get; set; }
        public bool DropShadowForSpot { get; set; }
        public Color DisplayNameColorForSpot { get; set; }
        public SpotStyleKinds SpotStyleKind { get; set; }
        public SpotStyleSizes SpotStyleSize { get; set; }
        public bool ShowDisplayNameForLink { get; set; }
        public bool DropShadowForLink { get; set; }
        public Color DisplayNameColorForLink { get; set; }
        public LinkStyleKinds LinkStyleKind { get; set; }
        public LinkStyleSizes LinkStyleSize { get; set; }
        public bool DropShadowForText { get; set; }
    }
}

namespace Elravo.Models.Worlds.Tools
{
    using Elravo.Models.Worlds;

    public static class LocationHelper
    {
        public static int CompareLocationItemsZIndex(IWorldsItem aLeft, IWorldsItem aRight)
        {
            return aLeft.ZIndex.CompareTo(aRight.ZIndex);
        }

        /// <summary>
        /// Box around the shape's points after its own matrix and, for diagram items, its position.
        /// </summary>
        public static Rect CalcTransformedBoundingBox(ICShape aShape)
        {
            var lTransform = aShape as IModelWithTransform;
            var lMatrix = lTransform != null ? TransformationHelper.BuildMatrix(lTransform) : new Matrix(1, 0, 0, 1, 0, 0);
            var lItem = aShape as IDiagramItem;
            if (lItem != null)
                lMatrix = new Matrix(lMatrix.M11, lMatrix.M12, lMatrix.M21, lMatrix.M22, lMatrix.OffsetX + lItem.Position.X, lMatrix.OffsetY + lItem.Position.Y);
            var lPoints = aShape.Points.Select(aPoint => lMatrix.Transform(new Point(aPoint.X, aPoint.Y))).ToList();
            if (lPoints.Count == 0)
                return Rect.Empty;
            return new Rect(new Point(lPoints.Min(aPoint => aPoint.X), lPoints.Min(aPoint => aPoint.Y)),
                new Point(lPoints.Max(aPoint => aPoint.X), lPoints.Max(aPoint => aPoint.Y)));
        }
    }
}

namespace Elravo.Models.Journeys
{
    public enum JourneyPointBackgroundImageModes { None, Image }
    public enum JourneyPointBackgroundImagePositioningModes { Stretch, Center }
    public enum JourneyPointBackgroundColorModes { None, Color }
    public enum JourneyPointBackgroundColorGradientModes { None, Vertical }
    public enum JourneyTransitionModes { Cut, Fade }

    public class Journey : HierarchicalModel, IJourneySettings
    {
        public JourneyPointBackgroundImageModes BackgroundImageMode { get; set; }
        public IModelReference BackgroundImage { get; set; } = new ModelReference(0);
        public JourneyPointBackgroundImagePositioningModes BackgroundImagePositioningMode { get; set; }
        public JourneyPointBackgroundColorModes BackgroundColorMode { get; set; }
        public Color BackgroundColor { get; set; }
        public JourneyPointBackgroundColorGradientModes BackgroundColorGradientMode { get; set; }
        public double Duration { get; set; }
        public JourneyTransitionModes TransitionMode { get; set; }

        public JourneyPointBackgroundImageModes GetBackgroundImageMode() { return BackgroundImageMode; }
        public IModelReference GetBackgroundImage() { return BackgroundImage; }
        public JourneyPointBackgroundImagePositioningModes GetBackgroundImagePositioningMode() { return BackgroundImagePositioningMode; }
        public JourneyPointBackgroundColorModes GetBackgroundColorMode() { return BackgroundColorMode; }
        public Color GetBackgroundColor() { return BackgroundColor; }
        public JourneyPointBackgroundColorGradientModes GetBackgroundColorGradientMode() { return BackgroundColorGradientMode; }
        public double GetDuration() { return Duration; }
        public JourneyTransitionModes GetTransitionMode() { return TransitionMode; }
    }
}

namespace Elravo.Editor.Journeys
{
    public interface IJourneyPointSettings
    {
        JourneyPointBackgroundImageModes GetBackgroundImageMode();
        IModelReference GetBackgroundImage();
        JourneyPointBackgroundImagePositioningModes GetBackgroundImagePositioningMode();
        JourneyPointBackgroundColorModes GetBackgroundColorMode();
        Color GetBackgroundColor();
        JourneyPointBackgroundColorGradientModes GetBackgroundColorGradientMode();
        double GetDuration();
    }

    public interface IJourneySettings : IJourneyPointSettings
    {
        JourneyTransitionModes GetTransitionMode();
    }
}

namespace Elravo.Models.Scripting
{
    public class GlobalVariablesFolder : HierarchicalModel
    {
    }

    public class GlobalVariable : HierarchicalModel
    {
        public string Type { get; set; }
        public object Value { get; set; }
    }

    public static class QueryTools
    {
        public enum Complexity
        {
            Trivial,
            Simple,
            Intermediate,
            Complex,
            VeryComplex,
        }

        public static bool ResultCacheEnabled { get; set; }

        /// <summary>
        /// Rates the work of the queries by the number of the given ids that resolve to models.
        /// </summary>
        public static Complexity EstimateComplexity(List<ulong> aModelIds, bool aRecursive, object aContext)
        {
            var lCount = aModelIds.Count(aId => ModelRepository.Instance.GetModel(aId) != null);
            if (lCount < 10) return Complexity.Trivial;
            if (lCount < 100) return Complexity.Simple;
            if (lCount < 500) return Complexity.Intermediate;
            if (lCount < 2000) return Complexity.Complex;
            return Complexity.VeryComplex;
        }
    }
}
