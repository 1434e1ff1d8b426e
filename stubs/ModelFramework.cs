/*
 * Stand-in for the editor host: the model framework. Models get an id and are kept by id in the
 * ModelRepository; hierarchical models hold children, an ordering and localized texts; model
 * dependencies and references resolve their target through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.Localization;
using Elravo.ModelFramework.Localization;

namespace Elravo.ModelFramework
{
    public class BaseModel
    {
        public BaseModel()
        {
            Id = ModelRepository.Instance.Add(this);
        }

        public ulong Id { get; private set; }

        public string TechnicalName { get; set; }

        public BaseModel Parent { get; set; }

        public virtual string GetDisplayName()
        {
            return TechnicalName;
        }

        /// <summary>
        /// Models this one refers to, each with the name of the property that holds it.
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, BaseModel>> GetReferences()
        {
            yield break;
        }
    }

    public class BusinessModel : BaseModel
    {
    }

    public class HierarchicalModel : BusinessModel, IModelWithLocalizedStrings
    {
        private readonly Dictionary<string, ElravoMultiLanguageText> mTexts = new Dictionary<string, ElravoMultiLanguageText>();

        public HierarchicalModel()
        {
            Children = new ObservableList<HierarchicalModel>();
        }

        public ObservableList<HierarchicalModel> Children { get; private set; }

        /// <summary>
        /// Position among its siblings, as documents order their children.
        /// </summary>
        public long Ordering { get; set; }

        public T AddChild<T>(T aChild) where T : HierarchicalModel
        {
            aChild.Parent = this;
            Children.Add(aChild);
            return aChild;
        }

        public void SetText(string aPropertyName, int aLanguageId, string aText)
        {
            ElravoMultiLanguageText lText;
            if (!mTexts.TryGetValue(aPropertyName, out lText))
            {
                lText = new ElravoMultiLanguageText();
                mTexts.Add(aPropertyName, lText);
            }
            lText.Strings[aLanguageId] = aText;
        }

        public ElravoMultiLanguageText GetPropertyValue(string aPropertyName)
        {
            ElravoMultiLanguageText lText;
            return mTexts.TryGetValue(aPropertyName, out lText) ? lText : null;
        }

        public override string GetDisplayName()
        {
            var lText = GetPropertyValue("DisplayName");
            return lText != null && lText.HasStrings ? lText.Strings.Values.First() : TechnicalName;
        }
    }

    public interface IProjectRoot
    {
    }

    public class ObservableList<T> : List<T>
    {
        public ObservableList()
        {
        }

        public ObservableList(IEnumerable<T> aItems) : base(aItems)
        {
        }
    }

    /// <summary>
    /// Keeps every model by its id; ids are handed out in creation order.
    /// </summary>
    public class ModelRepository
    {
        private readonly Dictionary<ulong, BaseModel> mModels = new Dictionary<ulong, BaseModel>();
        private ulong mLastId = 0x0100000000000000;

        public static ModelRepository Instance { get; } = new ModelRepository();

        internal ulong Add(BaseModel aModel)
        {
            mModels.Add(++mLastId, aModel);
            return mLastId;
        }

        public BaseModel GetModel(ulong aId)
        {
            BaseModel lModel;
            return mModels.TryGetValue(aId, out lModel) ? lModel : null;
        }

        public void Remove(ulong aId)
        {
            mModels.Remove(aId);
        }
    }

    /// <summary>
    /// Top of the model tree: the open projects.
    /// </summary>
    public class RootModel
    {
        public static RootModel Instance { get; } = new RootModel();

        public List<BaseModel> Children { get; } = new List<BaseModel>();

        public BaseModel DefaultModel()
        {
            return Children.FirstOrDefault(aModel => aModel is IProjectRoot);
        }
    }

    public interface IModelReference
    {
        ulong Id { get; }
        BaseModel BaseModel { get; }
    }

    public class ModelReference : IModelReference
    {
        public ModelReference(ulong aId)
        {
            Id = aId;
        }

        public ulong Id { get; private set; }

        public BaseModel BaseModel
        {
            get { return ModelRepository.Instance.GetModel(Id); }
        }

        public BaseModel Model
        {
            get { return BaseModel; }
        }
    }

    /// <summary>
    /// A reference held by a model; valid when its target has the allowed type.
    /// </summary>
    public class ModelDependency : BaseModel
    {
        private readonly Type mAllowedType;

        public ModelDependency(BaseModel aParent, ulong aTargetId, Type aAllowedType = null)
        {
            Parent = aParent;
            CurrentModel = new ModelReference(aTargetId);
            mAllowedType = aAllowedType;
        }

        public ModelReference CurrentModel { get; private set; }

        public bool IsCurrentModelValid
        {
            get { return mAllowedType == null || mAllowedType.IsInstanceOfType(CurrentModel.Model); }
        }
    }
}

namespace Elravo.ModelFramework.Localization
{
    public interface IModelWithLocalizedStrings
    {
        ElravoMultiLanguageText GetPropertyValue(string aPropertyName);
    }
}

namespace Elravo.Localization
{
    public class LanguageTextsDictionary : Dictionary<int, string>
    {
    }

    public class ElravoMultiLanguageText
    {
        public LanguageTextsDictionary Strings { get; set; } = new LanguageTextsDictionary();

        public bool HasStrings
        {
            get { return Strings != null && Strings.Count > 0; }
        }
    }
}

namespace Elravo.ModelFramework.Types
{
    using Elravo.Models.General.ModelCustomization;

    public struct Color
    {
        public Color(System.Drawing.Color aNativeColor)
        {
            NativeColor = aNativeColor;
        }

        public System.Drawing.Color NativeColor { get; private set; }
    }

    public static class ModelTypeRegistry
    {
        public class TypeInfo
        {
            public string Name { get; set; }
            public Type ValueType { get; set; }
        }

        /// <summary>
        /// Names the data type of a trait from the type of the value it holds.
        /// </summary>
        public static TypeInfo DetectTraitDataType(TraitOverride aTrait)
        {
            var lValue = aTrait.Value;
            string lName;
            if (lValue is bool) lName = "Boolean";
            else if (lValue is int || lValue is long || lValue is float || lValue is double || lValue is decimal) lName = "Number";
            else if (lValue is string) lName = "String";
            else if (lValue is DateTime) lName = "Date";
            else if (lValue is Color) lName = "Color";
            else if (lValue is ElravoMultiLanguageText) lName = "LocalizableText";
            else if (lValue is EnumTraitValueDefinition) lName = "Enum";
            else if (lValue is ReferenceStripTraitValueModelDependencyCollection) lName = "ReferenceStrip";
            else if (lValue is List<BaseModel>) lName = "QueryReferenceStrip";
            else lName = "Unknown";
            return new TypeInfo { Name = lName, ValueType = lValue != null ? lValue.GetType() : null };
        }
    }
}
