/*
 * Shared state and behaviour for dialogs that pick an output location and quality: a list of
 * candidate output paths, one per recently used folder; a current OutputFile kept in step with its
 * index in that list; and commands for choosing a folder, downloading and closing. Subclasses
 * supply sizes, brushes, extensions and the download itself through the abstract and virtual
 * members, which the setters here call whenever the output or the download-only option changes.
 * The name stored by SetOutputName or by the single-file save dialog becomes every entry's file
 * name when InitializeOutputFiles runs. Closing the view broadcasts TriggerAutomation so listeners
 * can reload the saved folders.
 */
namespace VideoDownloader.ViewModels {
    #region

    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Media;

    using Microsoft.Win32;

    using NLog;

    using VideoDownloader.Common;
    using VideoDownloader.Common.Commands;
    using VideoDownloader.Common.ViewModels;
    using VideoDownloader.Interface;
    using VideoDownloader.Model;
    using VideoDownloader.Resources;
    using VideoDownloader.Settings;
    using VideoDownloader.Tools;

    using ViewModelMessage = VideoDownloader.Tools.ViewModelMessage;

    using OutputPathViewModel = VideoDownloader.Common.OutputPathViewModel;

    using UserSettings = VideoDownloader.Settings.UserSettings;

    #endregion

    public abstract class BaseQualitySelectViewModel : ViewModelBase {
        #region Static Fields

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        /// <summary>
        /// Source of the recent folders that InitializeOutputFiles turns into OutputFiles entries.
        /// </summary>
        protected readonly IUserSettings Settings;

        private double _availableFreeSpace;

        private ICommand _beforeViewClosed;

        private ICommand _chooseFolder;

        private ICommand _downloadCommand;

        private Brush _downloadFileSizeBrush;

        private double _estimatedVideoSize;

        /// <summary>
        /// Set by SetViewClosedByRequest; when true, closing does not execute RequestClose again.
        /// </summary>
        private bool _isViewClosedByRequest;

        private bool _onlyDownloadOption;

        /// <summary>
        /// Base output name; written by SetOutputName and by the single-file save dialog, read by
        /// InitializeOutputFiles.
        /// </summary>
        private string _outName;

        private OutputPathViewModel _outputFile;

        /// <summary>
        /// Position of OutputFile within OutputFiles, or -1 until InitializeOutputFiles selects an
        /// entry.
        /// </summary>
        private int _outputFileIndex;

        private ICommand _updateNames;

        #endregion

        #region Constructors and Destructors

        protected BaseQualitySelectViewModel(IUserSettings settings) {
            this.Settings = settings;
        }

        #endregion

        #region Public Properties

        public double AvailableFreeSpace {
            get {
                return this._availableFreeSpace;
            }
            set {
                if (this._availableFreeSpace == value) {
                    return;
                }

                this._availableFreeSpace = value;
                this.OnPropertyChanged("AvailableFreeSpace");
            }
        }

        public ICommand BeforeViewClosedCommand {
            get {
                // Commands are created on first read and cached, so bindings always get the same
                // instance.
                return this._beforeViewClosed ?? (this._beforeViewClosed = new DelegateCommand(this.BeforeViewClosedExecute));
            }
        }

        public ICommand ChooseFolderCommand {
            get {
                return this._chooseFolder ?? (this._chooseFolder = new DelegateCommand<string>(this.ChooseFolderExecute));
            }
        }

        public Brush DownloadFileSizeBrush {
            get {
                return this._downloadFileSizeBrush;
            }
            set {
                if (Equals(this._downloadFileSizeBrush, value)) {
                    return;
                }

                this._downloadFileSizeBrush = value;
                this.OnPropertyChanged("DownloadFileSizeBrush");
            }
        }

        public ICommand DownloadCommand {
            get {
                return
                    this._downloadCommand
                    ?? (this._downloadCommand = new DelegateCommand(this.DownloadExecute, this.DownloadCanExecute));
            }
        }

        public double EstimatedVideoSize {
            get {
                return this._estimatedVideoSize;
            }
            set {
                if (this._estimatedVideoSize == value) {
                    return;
                }

                this._estimatedVideoSize = value;
                this.OnPropertyChanged("EstimatedVideoSize");
            }
        }

        public bool OnlyDownloadOption {
            get {
                return this._onlyDownloadOption;
            }
            set {
                // There is no equality check, so setting the same value again still reruns the
                // whole refresh below.
                this._onlyDownloadOption = value;
                // Only turning the option on updates the extension; in both directions brushes,
                // sizes and the size estimate are recomputed for the new mode.
                if (this._onlyDownloadOption) {
                    this.UpdateExtension();
                }

                this.UpdateBrushes();
                this.FillSizes();
                this.UpdateEstimatedVideoSize();
                this.OnPropertyChanged("ActionButtonText");
                this.OnPropertyChanged("OnlyDownloadOption");
            }
        }

        public OutputPathViewModel OutputFile {
            get {
                return this._outputFile;
            }
            set {
                // Reference comparison: an equal but separate OutputPathViewModel still counts as
                // a change.
                if (value == this._outputFile) {
                    return;
                }

                // Captured before the field is replaced; the first assignment, when the old value
                // is null, always counts as a name change and so triggers UpdateNamesExecute
                // below.
                var fileNameChanged = (this._outputFile == null) || (this._outputFile.FileName != value.FileName);

                this._outputFile = value;
                this.OnPropertyChanged("OutputFile");
                this.OnPropertyChanged("OutputFileEditablePath");
                // Subclass refreshes run after the notifications, with the new OutputFile already
                // in place.
                this.UpdateCollection();
                this.UpdateEstimatedVideoSize();

                if (fileNameChanged) {
                    this.UpdateNamesExecute();
                }

                // Finds the first entry in the same directory as the new output. The field is
                // written directly rather than through OutputFileIndex, whose setter would assign
                // OutputFile again. If no entry shares the directory, the index keeps its old
                // value. Example: folders C:\A and C:\B with a new output C:\B\x.mp4 give index 1.
                for (var i = 0; i < this.OutputFiles.Count; i++) {
                    var outputFile = this.OutputFiles[i];
                    if (!Equals(Path.GetDirectoryName(this._outputFile.FilePath), Path.GetDirectoryName(outputFile.FilePath))) {
                        continue;
                    }

                    this._outputFileIndex = i;
                    this.OnPropertyChanged("OutputFileIndex");
                    break;
                }
            }
        }

        public string OutputFileEditablePath {
            get {
                // Reads through the current OutputFile, so one must be assigned before this
                // binding is evaluated.
                return this._outputFile.FilePath;
            }

            set {
                if (this._outputFile.FilePath == value) {
                    return;
                }

                // Blank input keeps the current output; when the index is negative, it selects the
                // first entry.
                if (string.IsNullOrWhiteSpace(value)) {
                    if (this.OutputFileIndex < 0) {
                        this.OutputFileIndex = 0;
                    }

                    return;
                }

                // The typed text is split into a file name and a directory; any exception from
                // that or from the OutputFile setter is logged at Info level and swallowed instead
                // of reaching the binding.
                try {
                    this.OutputFile = new OutputPathViewModel(Path.GetFileName(value), Path.GetDirectoryName(value));
                    // Runs name propagation unconditionally; the OutputFile setter runs it only
                    // when the file name changed.
                    this.UpdateNamesExecute();
                }
                catch {
                    _logger.Info("Exception while setting output file");
                }
            }
        }

        public int OutputFileIndex {
            get {
                return this._outputFileIndex;
            }
            set {
                if (value == this._outputFileIndex) {
                    return;
                }

                this._outputFileIndex = value;

                // A negative index is stored without touching OutputFile. A non-negative one loads
                // that entry through the OutputFile setter, which may then move the index to the
                // first entry sharing its directory.
                if (this._outputFileIndex >= 0) {
                    this.OutputFile = this.OutputFiles[this._outputFileIndex];
                }

                this.OnPropertyChanged("OutputFileIndex");
            }
        }

        public ObservableCollection<OutputPathViewModel> OutputFiles { get; private set; }

        public ICommand RequestClose { get; set; }

        public string Title { get; set; }

        public ICommand UpdateNamesCommand {
            get {
                return this._updateNames ?? (this._updateNames = new DelegateCommand(this.UpdateNamesExecute));
            }
        }

        #endregion

        #region Public Methods and Operators

        // Public in order to be able to test it.
        public abstract bool IsSingleVideo();

        #endregion

        #region Methods

        protected abstract bool DownloadCanExecute();

        protected abstract void DownloadExecute();

        protected abstract void FillSizes();

        /// <summary>
        /// When this returns true, UpdateNamesExecute does nothing.
        /// </summary>
        protected abstract bool IsNothingSelected();

        protected abstract void UpdateBrushes();

        /// <summary>
        /// Called by the OutputFile setter after its change notifications.
        /// </summary>
        protected abstract void UpdateCollection();

        protected abstract void UpdateEstimatedVideoSize();

        private void BeforeViewClosedExecute() {
            // Skips RequestClose when the close was already requested through
            // SetViewClosedByRequest, so the close is not issued twice.
            if (!this._isViewClosedByRequest) {
                this.RequestClose.Execute(null);
            }

            // Broadcast on every close, with no payload; AutomationViewModel reloads its folder
            // list on this message while automation is off.
            Common.Mediator.Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.TriggerAutomation, null);
        }

        protected void ChangeOutputNames(string ext) {
            // Entries that already carry ext are skipped; the others get it through
            // Path.ChangeExtension, so "clip.flv" with ".mp4" becomes "clip.mp4", and "clip" gains
            // the extension.
            if (this.OutputFiles != null) {
                foreach (var outputFile in this.OutputFiles) {
                    if (Path.GetExtension(outputFile.FileName) == ext) {
                        continue;
                    }

                    outputFile.FileName = Path.ChangeExtension(outputFile.FileName, ext);
                }
            }

            // OutputFile is checked separately because it need not be one of the OutputFiles
            // entries; when it is, the extension test finds it already converted.
            if (this.OutputFile != null && Path.GetExtension(this.OutputFile.FileName) != ext) {
                this.OutputFile.FileName = Path.ChangeExtension(this.OutputFile.FileName, ext);
            }
        }

        private void ChooseFolderExecute(string path) {
            // Several videos need only a destination folder, while a single video gets a full
            // save-file dialog.
            if (!this.IsSingleVideo()) {
                this.ChooseMultipleFilesFolder();
                return;
            }

            this.ChooseSingleFileFolder(path);
        }

        private void ChooseMultipleFilesFolder() {
            // The title, or "No title" when it is blank, is cleaned of invalid path characters and
            // used as the output name inside the chosen folder; cancelling leaves OutputFile
            // unchanged.
            var name = string.IsNullOrWhiteSpace(this.Title) ? "No title" : this.Title;

            name = Common.Tools.FilenameTools.RemoveInvalidCharsFromPath(name);

            using (var folderBrowser = new System.Windows.Forms.FolderBrowserDialog()) {
                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    this.OutputFile = new OutputPathViewModel(name, folderBrowser.SelectedPath);
                }
            }
        }

        private void ChooseSingleFileFolder(string path) {
            var dialog = new SaveFileDialog();

            // Stores the base name from path as a side effect, so a later InitializeOutputFiles
            // uses it too; when path has no file name, the dialog proposes Title instead.
            this._outName = Path.GetFileNameWithoutExtension(path);

            var outputFileName = string.IsNullOrEmpty(this._outName) ? this.Title : this._outName;

            var initialDirectory = Path.GetDirectoryName(path);

            // A missing initial directory is created; if that throws, the user's Documents folder
            // is offered instead and the failure is only logged.
            try {
                if (initialDirectory != null) {
                    if (!Directory.Exists(initialDirectory)) {
                        Directory.CreateDirectory(initialDirectory);
                    }
                }
            }
            catch (Exception exception) {
                _logger.WarnException("Failed to set root directory from registry", exception);
                initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            //// Configure save file dialog box
            dialog.OverwritePrompt = true;
            dialog.FileName = outputFileName; // Default file name
            dialog.InitialDirectory = initialDirectory;
            var defaultExtension = this.GetExtensionForDialog();
            dialog.DefaultExt = defaultExtension;
            // The filter built from GetExtensionForDialog comes first, followed by an all-files
            // entry.
            dialog.Filter = defaultExtension.GetDialogFilter() + "|" + Resources.FilterAllFiles + "|*.*";

            // Show save file dialog box
            var dialogResult = dialog.ShowDialog();

            // ShowDialog returns a nullable bool, and processing continues only on an explicit
            // true, meaning the user confirmed.
            if (dialogResult != true) {
                return;
            }

            var filename = dialog.FileName;

            if (!string.IsNullOrEmpty(filename)) {
                this.OutputFile = new OutputPathViewModel(Path.GetFileName(filename), Path.GetDirectoryName(filename));
            }
        }

        /// <summary>
        /// By default the extension is empty; subclasses override this to set the dialog's default
        /// extension and filter.
        /// </summary>
        protected virtual string GetExtensionForDialog() {
            return string.Empty;
        }

        protected void InitializeOutputFiles() {
            // Reset to -1 so that the final OutputFileIndex = 0 is not skipped by the setter's
            // equality check and actually loads entry 0.
            this._outputFileIndex = -1;

            // A single video gets a file name with OutputType.FLV's extension appended, while
            // several videos share the bare name.
            var outName = !this.IsSingleVideo() ? this._outName : this._outName + OutputType.FLV.GetFileExtension();

            outName = Common.Tools.FilenameTools.RemoveInvalidCharsFromFileName(outName);
            // A null result from the cleanup becomes an empty name.
            if (string.IsNullOrEmpty(outName)) {
                outName = string.Empty;
            }

            this.OutputFiles = new ObservableCollection<OutputPathViewModel>();

            // Creates one entry per saved folder, in saved order, all with the same name.
            foreach (var folder in this.Settings.LastSelectedFolders) {
                this.OutputFiles.Add(new OutputPathViewModel(outName, folder));
            }

            this.OutputFileIndex = 0;
        }

        protected void SaveTypeAndFolders() {
            var directory = this.OutputFile.Directory;
            var list = UserSettings.Instance.LastSelectedFolders;
            // Moves the current directory to the front of the recent list, removing its old
            // position first so it appears only once. With [A, B, C], choosing B gives [B, A, C]
            // and a new D gives [D, A, B, C]. The list is not trimmed here before being saved.
            var index = list.IndexOf(directory);
            if (index >= 0) {
                list.RemoveAt(index);
            }

            list.Insert(0, directory);

            UserSettings.Instance.SaveToRegistry();
        }

        protected void SetLastAction() {
            // Goes through the OnlyDownloadOption setter, so the extension, brushes, sizes and
            // estimate are all refreshed.
            this.OnlyDownloadOption = true;
        }

        protected void SetOutputName(string name) {
            // Only stores the name; it takes effect when InitializeOutputFiles runs.
            this._outName = name;
        }

        protected void SetViewClosedByRequest() {
            this._isViewClosedByRequest = true;
        }

        protected virtual void UpdateExtension() {
        }

        protected void UpdateNamesExecute() {
            // Does nothing when there is no output file or when the subclass reports that nothing
            // is selected.
            if ((this.OutputFile == null) || this.IsNothingSelected()) {
                return;
            }

            // Copies the current file name, without its extension, to every entry, including
            // OutputFile when it is in the list; the Where filter only skips entries whose
            // FileName is null. UpdateExtension then lets the subclass add the extension back.
            // Example: with OutputFile "Movie.mp4", an entry "Old.mp4" becomes "Movie" before
            // UpdateExtension runs.
            var sameNamePart = Path.GetFileNameWithoutExtension(this.OutputFile.FileName);
            foreach (var outputFile in this.OutputFiles.Where(outputFile => Path.GetFileNameWithoutExtension(outputFile.FileName) != null)) {
                outputFile.FileName = sameNamePart;
            }

            this.UpdateExtension();
        }

        #endregion
    }
}
