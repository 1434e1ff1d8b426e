/*
 * Stand-in for the editor host: the project's model classes and the interfaces they carry, with
 * the helpers that build a shape's matrix and its transformed bounding box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.Worlds;
using Elravo.Wpf.Framework.Controls;
using Color = Elravo.ModelFramework.Types.Color;

namespace Elravo.Models
{
    public class ProjectRoot : HierarchicalModel, IProjectRoot
    {
    }

    public class Folder : HierarchicalModel
    {
    }

    public interface IDiagramItem
    {
        Point Position { get; }
        Size Size { get; }
        int ZIndex { get; }
    }

    public interface IModelWithTransform
    {
        double TransformRotation { get; }
        double TransformPivotX { get; }
        double TransformPivotY { get; }
        double TransformXAxisX { get; }
        double TransformXAxisY { get; }
        double TransformYAxisX { get; }
        double TransformYAxisY { get; }
    }

    public interface ICShape
    {
        double PivotX { get; }
        double PivotY { get; }
        List<WorldPoint> Points { get; }
    }

    public interface IModelWithOutline
    {
        Color OutlineColor { get; }
        double OutlineSize { get; }
        LineStyle OutlineStyle { get; }
    }

    public interface IBackgroundColorAsFillColor
    {
    }

    public interface IModelWithBackgroundColor
    {
        Color BackgroundColor { get; }
    }

    public class Anchor
    {
        public Point AnchorPosition { get; set; }
        public Color AnchorColor { get; set; }
        public double AnchorSize { get; set; }
    }

    public interface IModelWithAnchors
    {
        List<Anchor> Anchors { get; }
    }

    public interface ICModelWithCustomizableDisplayName
    {
        bool ShowDisplayName { get; }
        Color DisplayNameColor { get; }
        double DisplayNameSize { get; }
    }

    public interface ICModelWithDropShadow
    {
        bool DropShadow { get; }
    }

    public enum PreviewImageViewBoxModes
    {
        FromAsset,
        Custom,
    }

    public interface IModelWithPreviewImageViewBox
    {
        ulong Id { get; }
        Rect PreviewImageViewBox { get; }
    }

    public interface IModelWithPreviewImage : IModelWithPreviewImageViewBox
    {
        ModelDependency PreviewImageAsset { get; }
        PreviewImageViewBoxModes PreviewImageViewBoxMode { get; }
    }

    /// <summary>
    /// A shape placed on a document or a location, rotated by TransformRotation degrees about its
    /// pivot; it may carry features.
    /// </summary>
    public class DiagramItem : HierarchicalModel, IDiagramItem, IWorldsItem, IModelWithTransform, ICShape, IModelWithOutline,
        IBackgroundColorAsFillColor, IModelWithBackgroundColor, IModelWithAnchors, ICModelWithCustomizableDisplayName,
        ICModelWithDropShadow, IModelWithPreviewImage
    {
        public Point Position { get; set; }
        public Size Size { get; set; }
        public int ZIndex { get; set; }

        public double TransformRotation { get; set; }
        public double TransformPivotX { get { return PivotX; } }
        public double TransformPivotY { get { return PivotY; } }
        public double TransformXAxisX { get { return Math.Cos(TransformRotation * Math.PI / 180); } }
        public double TransformXAxisY { get { return Math.Sin(TransformRotation * Math.PI / 180); } }
        public double TransformYAxisX { get { return -TransformXAxisY; } }
        public double TransformYAxisY { get { return TransformXAxisX; } }

        public double PivotX { get; set; }
        public double PivotY { get; set; }
        public List<WorldPoint> Points { get; } = new List<WorldPoint>();

        public Color OutlineColor { get; set; }
        public double OutlineSize { get; set; }
        public LineStyle OutlineStyle { get; set; }
        public Color BackgroundColor { get; set; }
        public List<Anchor> Anchors { get; } = new List<Anchor>();

        public bool ShowDisplayName { get; set; }
        public Color DisplayNameColor { get; set; }
        public double DisplayNameSize { get; set; }
        public bool DropShadow { get; set; }

        public ModelDependency PreviewImageAsset { get; set; }
        public PreviewImageViewBoxModes PreviewImageViewBoxMode { get; set; }
        public Rect PreviewImageViewBox { get; set; } = Rect.Empty;

        public List<FeatureOverride> Features { get; } = new List<FeatureOverride>();

        public FeatureOverride AddFeature(FeatureOverride aFeature)
        {
            aFeature.Parent = this;
            Features.Add(aFeature);
            return aFeature;
        }

        public override IEnumerable<KeyValuePair<string, BaseModel>> GetReferences()
        {
            return Features.Select(aFeature => new KeyValuePair<string, BaseModel>("Features", aFeature));
        }
    }
}

namespace Elravo.Models.Tools
{
    public static class TransformationHelper
    {
        /// <summary>
        /// The model's axes with the offset that keeps its pivot in place.
        /// </summary>
        public static Matrix BuildMatrix(IModelWithTransform aModel)
        {
            double lPivotX = aModel.TransformPivotX, lPivotY = aModel.TransformPivotY;
            return new Matrix(aModel.TransformXAxisX, aModel.TransformXAxisY, aModel.TransformYAxisX, aModel.TransformYAxisY,
                lPivotX - aModel.TransformXAxisX * lPivotX - aModel.TransformYAxisX * lPivotY,
                lPivotY - aModel.TransformXAxisY * lPivotX - aModel.TransformYAxisY * lPivotY);
        }
    }

    public static class ModelDependencyHelper
    {
        /// <summary>
        /// Id that a dependency holds when it points at an entity that was never created.
        /// </summary>
        public const ulong sNonExistingReferenceGuid = ulong.MaxValue;
    }
}

namespace Elravo.Wpf.Framework.Controls
{
    public enum LineStyle
    {
        Solid,
        Dashed,
        Dotted,
    }
}
