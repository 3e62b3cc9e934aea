// Stand-in for the host application's shell services that the components get from it: its
// settings, the project's and folders' settings panels, the engine's runtime, the error handler,
// the desktop, the input statistics, media import (the asset database of what it imports), the
// document manager and the media library's model. Each keeps what it is given and hands it back;
// none shows anything, renders or loads media.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.AppFramework
{
    /// <summary>The host's settings: each value kept under its section and key, in memory.</summary>
    public class HostSettings : ISettings
    {
        readonly Dictionary<Tuple<string, string>, object> _values = new Dictionary<Tuple<string, string>, object>();

        /// <summary>The value kept under the section and key; the caller's default when none of type T is.</summary>
        T Read<T>(string section, string key, T defaultValue)
        {
            object value;
            return _values.TryGetValue(Tuple.Create(section, key), out value) && value is T ? (T)value : defaultValue;
        }

        /// <summary>Keeps the value under the section and key, in place of the one kept before.</summary>
        void Write(string section, string key, object value)
        {
            _values[Tuple.Create(section, key)] = value;
        }

        public T ReadObjectBin<T>(string section, string key, T defaultValue) { return Read(section, key, defaultValue); }
        public void WriteObjectBin(string section, string key, object value) { Write(section, key, value); }
        public bool ReadSettingBool(string section, string key, bool defaultValue) { return Read(section, key, defaultValue); }
        public int ReadSettingInt(string section, string key, int defaultValue) { return Read(section, key, defaultValue); }
        public string ReadSettingString(string section, string key, string defaultValue) { return Read(section, key, defaultValue); }
        public void WriteSettingBool(string section, string key, bool value) { Write(section, key, value); }
        public void WriteSettingInt(string section, string key, int value) { Write(section, key, value); }
        public void WriteSettingString(string section, string key, string value) { Write(section, key, value); }
    }

    /// <summary>Keeps the reports it is given; it shows no message.</summary>
    public class HostErrorHandler : IErrorHandler
    {
        readonly List<string> _reports = new List<string>();

        /// <summary>The reports given so far, as "context: caption: text", oldest first.</summary>
        public IList<string> Reports { get { return _reports; } }

        public void ReportModalError(Window owner, string context, string text, string caption)
        {
            _reports.Add(context + ": " + caption + ": " + text);
        }

        public void ReportWarning(string context, string text, string caption)
        {
            _reports.Add(context + ": " + caption + ": " + text);
        }
    }

    /// <summary>Keeps the user from the application's main window while a modal tool runs.</summary>
    public class HostDesktop : IDesktop
    {
        public void DisableStudio() { SetStudioEnabled(false); }
        public void EnableStudio() { SetStudioEnabled(true); }

        /// <summary>Enables or disables the main window; there is nothing to do without one.</summary>
        static void SetStudioEnabled(bool enabled)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
                Application.Current.MainWindow.IsEnabled = enabled;
        }
    }

    /// <summary>The folders the application keeps its files in.</summary>
    public class HostFolderSettings : IFolderSettingsInspectorControlPanelModel
    {
        /// <summary>The user's documents folder.</summary>
        public string DefaultDocumentsFolder { get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); } }
    }

    /// <summary>
    /// Imports media files: each file prepared in a job becomes a record of the library, which
    /// the importer keeps and hands back, as the asset database it also is. A file that is not
    /// there cannot be imported; the stand-in reads no media, so a record's length is 0.
    /// </summary>
    public class HostMediaImport : EmptyAssetDbQuery, IMediaImportAccess
    {
        readonly List<DbFileRecord> _imported = new List<DbFileRecord>();
        string _preparedPath;

        /// <summary>The records of the files imported so far, oldest first.</summary>
        public IList<DbFileRecord> Imported { get { return _imported; } }

        public void BeginJob(MediaImportJobSummary summary) { _preparedPath = null; }

        /// <summary>The file that the next ImportFile imports.</summary>
        public void PrepareFileImport(string path, object options) { _preparedPath = path; }

        /// <summary>There is no progress bar to move.</summary>
        public void ReportProgress(long progress) { }

        /// <summary>A new record of the prepared file; MediaImportException when no file is prepared or it is not there.</summary>
        public DbFileRecord ImportFile(MediaImportFilePostMetaData metaData)
        {
            if (_preparedPath == null || !System.IO.File.Exists(_preparedPath))
                throw new MediaImportException();
            DbFileRecord record = new DbFileRecord { Guid = Guid.NewGuid(), FullLocation = _preparedPath, DisplayName = System.IO.Path.GetFileName(_preparedPath) };
            _imported.Add(record);
            _preparedPath = null;
            return record;
        }

        public void EndJob(bool cancelled, object result, bool showSummary) { _preparedPath = null; }

        /// <summary>The object of the imported record with the guid; null when none has it.</summary>
        public override IDbObject GetDbObject(Guid guid)
        {
            DbFileRecord record = _imported.FirstOrDefault(r => r.Guid == guid);
            return record == null ? null : new EngineDbObject(record);
        }
    }

    /// <summary>The host's input statistics. The stand-in counts no mouse moves: the mouse reads as still.</summary>
    public class HostStatistics : IStatistics
    {
        public void GetMouseStatistics(out double distance, out int movesPerSecond)
        {
            distance = 0;
            movesPerSecond = 0;
        }
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>The engine's runtime. The engine stand-in renders nothing, in the background or otherwise.</summary>
    public class EngineRuntime : IRuntime
    {
        /// <summary>No background rendering runs, so there is nothing to pause or resume.</summary>
        public void PauseBR(bool pause) { }

        /// <summary>The engine stand-in plays the sequence as it holds it: there is nothing to compile.</summary>
        public void Recompile() { }

        /// <summary>The engine stand-in renders no slices, so it reports none.</summary>
        public int RenderYellow { get { return 0; } }

        /// <summary>The floating preview thumbnail shows until the host turns it off.</summary>
        public bool FloatingPreviewThumbnail { get; set; } = true;
    }
}

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// The editing settings of the project, as the host's settings panel keeps them. The durations
    /// are in seconds; until the host sets them they are the 1 second the callers fall back to
    /// without the panel, and the project takes its format from its first clip.
    /// </summary>
    public class HostProjectSettings : IProjectSettingsInspectorControlPanelModel
    {
        public bool IsUseFirstClipSettings { get; set; } = true;
        public bool IsOverLapOrMaintainTimeline { get; set; }
        public bool IsDynamicTrimMode { get; set; }
        /// <summary>The project's format when it does not take its first clip's; none until the host sets one.</summary>
        public VideoFormat DefaultVideoFormat { get; set; }
        public double DefaultStillsDuration { get; set; } = 1;
        public double DefaultTitleDuration { get; set; } = 1;
        public double Default3DTitleDuration { get; set; } = 1;
        public double DefaultTransitionsDuration { get; set; } = 1;
        public double DefaultMasksDuration { get; set; } = 1;
    }

    /// <summary>
    /// Hands out the document the host has open (the engine stand-in's document). The engine
    /// stand-in loads no media and makes no new documents, so the manager opens none from records,
    /// effects or clips, and none is saved to or opened from a file.
    /// </summary>
    public class EngineDocumentManager : IDocumentManager
    {
        /// <summary>The document the host has open; null until it opens one.</summary>
        public IDocument Document { get; set; }

        /// <summary>The open document when the id is its own or that of its sequence or one of its clips; null otherwise.</summary>
        public IDocument GetDocument(uint documentId)
        {
            if (Document == null)
                return null;
            if (Document.DocumentId == documentId)
                return Document;
            // The engine stand-in's document answers for the objects its sequence holds.
            EngineDocument engineDocument = Document as EngineDocument;
            bool holds = engineDocument != null && (engineDocument.Sequence.ObjectId.Number == documentId
                || engineDocument.Sequence.Tracks.SelectMany(t => t.Clips).Any(c => c.ObjectId.Number == documentId));
            return holds ? Document : null;
        }

        /// <summary>No record's content is loaded: no document.</summary>
        public IDocument OpenReadOnlyDocument(Guid recordId) { return null; }
        public IDocument OpenReadOnlyDocument(Guid superRecordId, int[] subIdPath) { return null; }

        /// <summary>No effect is made playable: the id of no document.</summary>
        public uint NewPlayableFXDocument(Guid engine, Guid effect, Guid ui, int track) { return uint.MaxValue; }
        public uint NewPlayableFXCollectionDocument(Guid collection) { return uint.MaxValue; }

        /// <summary>The manager opened no document of its own, and the host's stays open.</summary>
        public void CloseDocument(uint documentId) { }

        /// <summary>No document is opened from a file, so none at the path has unsaved edits.</summary>
        public bool IsDocumentEdited(string path) { return false; }

        /// <summary>No document is made of the clips: the id of no document.</summary>
        public uint CreateDucumentBySelectedClips(ID sequenceId, uint documentId) { return uint.MaxValue; }

        /// <summary>Only documents the manager made are saved, and it makes none.</summary>
        public void SaveDocument(uint documentId, string path, bool a, bool b, bool c) { }
    }

    /// <summary>
    /// The media library's model: it keeps how it is to show its items and what it is to list,
    /// and gets records from the asset database. The browser's view is the host's; with none
    /// shown, nothing is hovered, tapped or picked, and the list is filled by no query.
    /// </summary>
    public class HostMediaLibraryModel : Model, IMediaLibraryModel
    {
        readonly MediaLibraryViewFilter _filter = new MediaLibraryViewFilter();
        readonly List<uint> _records = new List<uint>();
        readonly SelectionModel<uint> _selection = new SelectionModel<uint>();

        public ItemDisplayStyle ItemDisplay { get; set; }
        public int ItemDisplaySize { get; set; }
        public bool IsItemPlayEnabled { get; set; }
        public MediaLibraryViewFilter CurrentViewFilter { get { return _filter; } }
        public bool UseStoredSettings { get; set; }
        public BrowserSortKey GroupKey { get; set; }
        public ItemDisplayOptions ItemDisplayOptions { get; set; }
        public BrowserSortKey SortKey { get; set; }
        public IList<uint> AssetRecordView { get { return _records; } }
        public uint HoverRecord { get { return uint.MaxValue; } }
        public bool IsUpdateViewEnabled { get; set; }
        public SelectionModel<uint> SelectionModel { get { return _selection; } }

        public event EventHandler<BrowserSelectionChangedEventArgs> BrowserSelectionChanged { add { } remove { } }
        public event EventHandler<BrowserItemTappedEventArgs> BrowserItemTapped { add { } remove { } }
        public event EventHandler<BrowserItemExecuteEventArgs> BrowserItemExecute { add { } remove { } }

        /// <summary>The record's object from the asset database; null without one.</summary>
        public IDbObject GetDbObject(uint record)
        {
            IAssetDbQuery query = Braveren.AppFramework.PublicInterface.Get<IAssetDbQuery>();
            return query == null ? null : query.GetDbObject(record);
        }

        /// <summary>The asset database stand-in takes no query by filter: the list stays as it is.</summary>
        public void UpdateDbViewImmediate() { }
    }
}
