/*
 * Stand-in for the editor host: features and their traits, the values that traits hold, and the
 * trait manager with the basic traits.
 */
using System.Collections.Generic;
using Elravo.ModelFramework;

namespace Elravo.Models.General.ModelCustomization
{
    public class FeatureOverride : HierarchicalModel
    {
    }

    public class TraitOverride : HierarchicalModel
    {
        public object Value { get; set; }
    }

    public class EnumTraitValueEntry : HierarchicalModel
    {
        public int Value { get; set; }
    }

    public class EnumTraitValueDefinition
    {
        public List<EnumTraitValueEntry> Entries { get; } = new List<EnumTraitValueEntry>();

        public EnumTraitValueEntry DefaultValue { get; set; }
    }

    public class ReferenceStripTraitValueModelDependencyCollection
    {
        public List<ModelDependency> ModelDependencies { get; } = new List<ModelDependency>();
    }
}

namespace Elravo.Models.General.ModelCustomization.Tools
{
    public class TraitManager
    {
        public static TraitManager Instance { get; } = new TraitManager();

        public List<ModelReference> BasicTraitsReferences { get; } = new List<ModelReference>();
    }

    public static class CustomizationExtensions
    {
        public static string GetCmtTechnicalName(this BaseModel aModel)
        {
            return aModel.TechnicalName;
        }
    }
}
