/*
 * Builds a small project on the host stand-in: a document with ordered children and a connection,
 * a hero carrying a feature with traits, a location with items, a journey and global variables.
 */
using System.Windows;
using Elravo.ModelFramework;
using Elravo.Models;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.Journeys;
using Elravo.Models.Notes;
using Elravo.Models.Scripting;
using Elravo.Models.Worlds;
using Elravo.Utils;
using Color = Elravo.ModelFramework.Types.Color;

namespace Elravo.Reporting.XmlContentExport.Example
{
    /// <summary>
    /// Builds the tree that Program puts under RootModel; each model gets its repository id when
    /// constructed, so ids follow creation order.
    /// </summary>
    public static class ExampleProject
    {
        /// <summary>
        /// Language id of the intro's marked-up text.
        /// </summary>
        public const int sEnglish = 1033;

        public static ProjectRoot Build()
        {
            var lProject = Named(new ProjectRoot(), "ExampleProject");
            var lStory = lProject.AddChild(Named(new Folder(), "Story"));

            var lIntro = lStory.AddChild(Named(new Document(), "Intro"));
            lIntro.SetText("Text", sEnglish, "<b>Once</b> upon a time");
            // Hero is added before Door but gets the higher Ordering and ZIndex, so child order
            // and Ordering run opposite ways.
            var lHero = lIntro.AddChild(Item("Hero", 2, 0));
            lHero.Ordering = 2;
            var lDoor = lIntro.AddChild(Item("Door", 1, 1));
            lDoor.Ordering = 1;
            var lWalk = lIntro.AddChild(Named(new Connection(), "Walk"));
            // Both ends allow DiagramItem and point at diagram items, so the dependencies are
            // valid.
            lWalk.Source = new ModelDependency(lWalk, lHero.Id, typeof(DiagramItem));
            lWalk.Target = new ModelDependency(lWalk, lDoor.Id, typeof(DiagramItem));
            lWalk.Color = new Color(System.Drawing.Color.Red);

            var lStats = lHero.AddFeature(Named(new FeatureOverride(), "Stats"));
            // The traits hold an int, a bool, an enum definition and a reference strip, giving the
            // trait converter's switch several cases.
            lStats.AddChild(Named(new TraitOverride { Value = 100 }, "Health"));
            lStats.AddChild(Named(new TraitOverride { Value = true }, "Brave"));
            var lMood = new EnumTraitValueDefinition();
            lMood.Entries.Add(Named(new EnumTraitValueEntry { Value = 0 }, "Calm"));
            lMood.Entries.Add(Named(new EnumTraitValueEntry { Value = 1 }, "Angry"));
            // TraitConverter writes this default, Calm, as EnumName when AddEnumName is set.
            lMood.DefaultValue = lMood.Entries[0];
            lStats.AddChild(Named(new TraitOverride { Value = lMood }, "Mood"));
            var lFriends = new ReferenceStripTraitValueModelDependencyCollection();
            lFriends.ModelDependencies.Add(new ModelDependency(lHero, lDoor.Id));
            lStats.AddChild(Named(new TraitOverride { Value = lFriends }, "Friends"));

            var lTown = lProject.AddChild(Named(new Location(), "Town"));
            lTown.PreviewImageViewBox = new Rect(0, 0, 400, 300);
            // Well gets ZIndex 2 at x 200, Market ZIndex 1 at x 300.
            lTown.AddChild(Item("Well", 2, 2));
            lTown.AddChild(Item("Market", 1, 3));

            var lTour = lProject.AddChild(Named(new Journey(), "Tour"));
            lTour.Duration = 2.5;

            var lVariables = lProject.AddChild(Named(new GlobalVariablesFolder(), "Variables"));
            // Written only when WriteAllVariables is set, with 10 formatted as text in the export
            // culture.
            lVariables.AddChild(Named(new GlobalVariable { Type = "int", Value = 10 }, "Gold"));
            return lProject;
        }

        /// <summary>
        /// A square shape of side 10 with its pivot in the middle.
        /// </summary>
        public static DiagramItem Item(string aName, int aZIndex, double aPosition)
        {
            // x is aPosition times 100 and y stays 50, so aPosition 2 gives (200, 50); pivot (5,
            // 5) is the square's middle.
            var lItem = Named(new DiagramItem { ZIndex = aZIndex, Position = new Point(aPosition * 100, 50), Size = new Size(10, 10), PivotX = 5, PivotY = 5 }, aName);
            // Corners in the item's own coordinates; DiagramItemConverter maps them through its
            // matrix and position.
            lItem.Points.Add(new WorldPoint(0, 0));
            lItem.Points.Add(new WorldPoint(10, 0));
            lItem.Points.Add(new WorldPoint(10, 10));
            lItem.Points.Add(new WorldPoint(0, 10));
            return lItem;
        }

        public static T Named<T>(T aModel, string aName) where T : HierarchicalModel
        {
            // Both values ConverterBase.Convert writes for every model: technical name, and
            // display name under the unlocalized language id.
            aModel.TechnicalName = aName;
            aModel.SetText("DisplayName", CommonConsts.sUnlocalizedStringLanguageId, aName);
            return aModel;
        }
    }
}
