/*
 * Holds the automation choices, an output quality and an output folder, for binding. Qualities are
 * shown as enum descriptions, and folders as the saved recent folders followed by a trailing
 * browse entry. The constructor fills the enum cache first, because both the quality list and the
 * lookup from a description back to an AutoQuality read it. When TriggerAutomation is broadcast
 * through the mediator, as happens when a quality-select view closes, the folder list is reloaded
 * from settings unless automation is enabled. SaveAutomationParameters writes the choices back to
 * UserSettings.
 */
namespace VideoDownloader.ViewModels {
    #region

    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using VideoDownloader.Common.Mediator;
    using VideoDownloader.Common.ViewModels;
    using VideoDownloader.Model;
    using VideoDownloader.Model.Automation;
    using VideoDownloader.Resources;
    using VideoDownloader.Settings;
    using VideoDownloader.Tools;

    #endregion

    public class AutomationViewModel : ViewModelBase {
        private const int MAX_SAVED_FOLDERS_COUNT = 5;

        /// <summary>
        /// Every AutoQuality value in declaration order; both the Qualities display list and
        /// GetAutoQualityByString read it, so it must be filled before either runs.
        /// </summary>
        private readonly System.Collections.Generic.List<AutoQuality> _qualitiesEnumMembers;

        private bool _isAutomationEnabled;

        private string _selectedFolder;

        private AutoQuality _selectedQuality;

        public AutomationViewModel(bool isAutomationEnabled) {
            this.IsAutomationEnabled = isAutomationEnabled;
            this._qualitiesEnumMembers = Enum.GetValues(typeof(AutoQuality)).Cast<AutoQuality>().ToList();
            this.InitQualities();
            this.OutputFolders = new ObservableCollection<string>();
            this.UpdateFolders();
            Mediator<ViewModelMessage>.Instance.Register(
                this.UpdateOutputFolders,
                ViewModelMessage.TriggerAutomation);
            this.SetLastSelectedValues();
        }

        public ObservableCollection<string> AutoActions { get; set; }

        public AutomationParameters AutoParameters {
            get {
                // Builds a fresh snapshot on each read, so later changes to the selection do not
                // alter a value already handed out.
                return new AutomationParameters(this._selectedQuality, this._selectedFolder);
            }
        }

        public bool IsAutomationEnabled {
            get {
                return this._isAutomationEnabled;
            }
            set {
                this._isAutomationEnabled = value;
                this.OnPropertyChanged("IsAutomationEnabled");
            }
        }

        public ObservableCollection<string> OutputFolders { get; set; }

        public ObservableCollection<string> Qualities { get; set; }

        public string SelectedFolder {
            get {
                return this._selectedFolder;
            }
            set {
                if (this._selectedFolder == value) {
                    return;
                }

                this._selectedFolder = value;
                this.OnPropertyChanged("SelectedFolder");
            }
        }

        public string SelectedQuality {
            get {
                // Bindings work with description text, not the enum value; the setter maps the
                // text back through GetAutoQualityByString.
                return EnumDescriptionExtension.GetDescription(this._selectedQuality);
            }
            set {
                if (EnumDescriptionExtension.GetDescription(this._selectedQuality) == value) {
                    return;
                }

                this._selectedQuality = this.GetAutoQualityByString(value);
                this.OnPropertyChanged("SelectedQuality");
            }
        }

        /// <summary>
        /// Linear search for the first member whose description equals value; with duplicate
        /// descriptions the earlier member wins, and text matching nothing yields
        /// default(AutoQuality) rather than an error.
        /// </summary>
        private AutoQuality GetAutoQualityByString(string value) {
            return
                this._qualitiesEnumMembers.Where(qualitiesEnumMember => qualitiesEnumMember.GetDescription() == value)
                    .FirstOrDefault();
        }

        private void InitQualities() {
            this.Qualities = new ObservableCollection<string>();
            foreach (var qualitiesEnumMember in this._qualitiesEnumMembers) {
                this.Qualities.Add(qualitiesEnumMember.GetDescription());
            }
        }

        public void SaveAutomationParameters() {
            // The displayed description is mapped back to the enum before storing, so the setting
            // keeps an AutoQuality value.
            UserSettings.Instance.AutomationQuality = this.GetAutoQualityByString(this.SelectedQuality);
            UserSettings.Instance.AutomationOutputFolder = this.SelectedFolder;
            // The saved folders are replaced by the displayed list, then the browse entry appended
            // by UpdateFolders is removed so it is not stored as a folder; nothing in this method
            // writes to the registry.
            UserSettings.Instance.LastSelectedFolders.Clear();
            UserSettings.Instance.LastSelectedFolders.AddRange(this.OutputFolders);
            UserSettings.Instance.LastSelectedFolders.Remove(Resources.SSAudioBrowseDots);
        }

        private void SetLastSelectedValues() {
            // Goes through the SelectedQuality setter, which does nothing when the saved quality's
            // description already matches the current one.
            this.SelectedQuality = UserSettings.Instance.AutomationQuality.GetDescription();
        }

        private void UpdateFolders() {
            this.OutputFolders.Clear();
            foreach (var lastSelectedFolder in UserSettings.Instance.LastSelectedFolders) {
                this.OutputFolders.Add(lastSelectedFolder);
            }

            // The browse entry is appended after the saved folders, so it is always last.
            this.OutputFolders.Add(Resources.SSAudioBrowseDots);

            // Restores the saved folder as the selection after the list has been rebuilt.
            this.SelectedFolder = UserSettings.Instance.AutomationOutputFolder;
        }

        private void UpdateOutputFolders(object obj) {
            // While automation is enabled the displayed list and selection are left as they are;
            // otherwise both are reloaded from settings.
            if (!this.IsAutomationEnabled) {
                this.UpdateFolders();
            }
        }
    }
}
