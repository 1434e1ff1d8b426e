/*
 * Stand-in for the editor host: the parts of its WPF framework and editor that the settings screen
 * and the export call. Message box and file dialog answer what their caller set; the picker keeps
 * the checked model; commands run their action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Elravo.Editor.Dialogs.ModelPicker;
using Elravo.ModelFramework;

namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }
    public enum MessageBoxImage { None, Question, Warning, Error, Information }
}

namespace Elravo.Wpf.Framework.Windows
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// The answer to give; null gives the default result.
        /// </summary>
        public static MessageBoxResult? Answer { get; set; }

        public static string LastText { get; private set; }

        public static MessageBoxResult Show(string aText, string aCaption, MessageBoxButton aButton, MessageBoxImage aImage, MessageBoxResult aDefault)
        {
            LastText = aText;
            return Answer ?? aDefault;
        }
    }
}

namespace Elravo.Wpf.Framework.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> mAction;

        public DelegateCommand(Action<object> aAction)
        {
            mAction = aAction;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object aParameter)
        {
            return true;
        }

        public void Execute(object aParameter)
        {
            mAction(aParameter);
        }
    }
}

namespace Elravo.Wpf.Framework.Dialogs
{
    public static class FileDialog
    {
        /// <summary>
        /// The file name to answer; null answers as if the dialog was cancelled.
        /// </summary>
        public static string Answer { get; set; }

        public static string ShowSave(string aTitle, string aFilter, string aDefaultExtension)
        {
            return Answer;
        }
    }
}

namespace Elravo.Editor.Dialogs.ModelPicker
{
    public interface IModelPickerSingle
    {
        BusinessModel CheckedModel { get; }
        void SetCheckedModels(IEnumerable<ulong> aIds);
    }
}

namespace Elravo.Wpf.Framework.Dialogs.ModelPicker
{
    public class ModelPickerSingleViewModel : IModelPickerSingle
    {
        public ModelPickerSingleViewModel(ObservableList<BusinessModel> aSelected, ObservableList<BusinessModel> aAvailable,
            bool aAllowNone, bool aExpandAll, Action<ModelPickerSingleViewModel> aConfigure)
        {
            Selected = aSelected;
            Available = aAvailable;
            aConfigure?.Invoke(this);
        }

        public ObservableList<BusinessModel> Selected { get; private set; }
        public ObservableList<BusinessModel> Available { get; private set; }
        public bool ShowSearch { get; set; } = true;
        public bool ShowHeader { get; set; } = true;
        public bool IsHierarchical { get; set; }
        public bool SortAlphabetical { get; set; } = true;
        public bool IsSortingEnabled { get; set; } = true;

        public BusinessModel CheckedModel { get; private set; }

        public void SetCheckedModels(IEnumerable<ulong> aIds)
        {
            CheckedModel = Available.FirstOrDefault(aModel => aIds.Contains(aModel.Id));
        }
    }
}

namespace Elravo.Editor.Tools
{
    public class ProjectData
    {
        public string DisplayName { get; set; }
    }

    public class ProjectManifest
    {
        public ProjectData MainProjectData { get; } = new ProjectData();
    }

    public class ProjectEntry
    {
        public ProjectManifest Manifest { get; } = new ProjectManifest();
    }

    public class UserSettingsStorage
    {
        public static UserSettingsStorage Instance { get; } = new UserSettingsStorage();

        /// <summary>
        /// The open project; null when none is open.
        /// </summary>
        public ProjectEntry CurrentProjectEntry { get; set; }
    }
}
