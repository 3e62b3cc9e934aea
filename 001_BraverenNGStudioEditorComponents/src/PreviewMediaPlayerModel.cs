/*
 * Coordinates a preview player: it creates a player model and a transport model through
 * ClassTypeImplementingInterface, nests both, and relays their property changes to its own
 * bindable properties. A source can be a file name, a document, a clip, a track with a clip, a
 * snapshot with a clip, or a database object. The database path opens or creates a document and
 * hands it to SetDocument. For each clip Guid it keeps the mark in/out, the source category and
 * the position in a dictionary, with a list that records the order of insertion and caps the
 * history at 1000 entries. The history is loaded when SettingsSection is set, and written on
 * Shutdown and before each database clip's settings are read. Initialize must run before
 * SetClip(IDbObject) and Shutdown, because it creates the command sequence and fetches the asset
 * type registry that both depend on.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.AssetWatcherService;
using Braveren.NGStudio.EditorComponents.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Model class to coordinate between MediaPlayerView and its model's,
    /// MediaPlayerPlayer - wraps the media engine player
    /// MediaPlayerTransport - transport controls (buttons like Play, Stop etc.)
    /// </summary>
    public class PreviewMediaPlayerModel : Model, IPreviewMediaPlayerModel, IPreviewEWPInputPlayerModel
    {
        /// <summary>
        /// Cap on remembered clips: once the order list holds more than this many Guids,
        /// UpdatePreviewClipSettings removes the oldest Guid from both the list and the dictionary,
        /// so adding the 1001st new clip evicts the first one.
        /// </summary>
        private const int iHistoryEntries = 1000;
        /// <summary>
        /// Created in Initialize; Shutdown unsubscribes from it without a null check, so Shutdown
        /// expects Initialize to have run.
        /// </summary>
        private ICommandSequence CommandSequence;

        /// <summary>
        /// Each nested model may come back null from ClassTypeImplementingInterface, and only a
        /// non-null one is nested and subscribed. The flags at the end are set after the transport
        /// exists, because the EnableMarkInOut setter writes its combined value into M_Transport.
        /// </summary>
        public PreviewMediaPlayerModel()
        {
            _M_Player = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
            if (_M_Player != null)
            {
                AddNestedModel(_M_Player as Model);
                _M_Player.PropertyChanged += PlayerPropertyChanged;
                _M_Player.ForceRescaleForPreview = true;
            }
            _M_Transport = ClassTypeImplementingInterface.CreateInstance<ITransportModel>();
            if (_M_Transport != null)
            {
                AddNestedModel(_M_Transport as Model);
                _M_Transport.PropertyChanged += TransportPropertyChanged;
            }
            _toggleAudioCmd = new ModelCommand(ExecuteToggleAudio, null);
            // The content control model starts disabled, and OnContentControlModelPropertyChanged
            // re-raises each of its property changes under the same name on this model.
            _contentControlModel = new EditorCanvasContentControlModel();
            if (ContentControlModel != null)
            {
                ContentControlModel.IsEnable = false;
                ContentControlModel.PropertyChanged += OnContentControlModelPropertyChanged;
            }
            // These go through their setters, so each raises its change notification.
            // EnableMarkInOut turns from its false default to true and pushes true, combined with
            // the fx flag, into the transport.
            EnableWavePreviewScrubZoom = true;
            IsJumpToStartAllowed = true;
            EnableMarkInOut = true;
        }

        /// <summary>
        /// Description of this component.
        /// </summary>
        public virtual string Description
        {
            get { return "Preview Media Player Model"; }
        }

        public override void Initialize(MVCInfo info)
        {
            // The command sequence gets a name with this instance's hash code appended, and its
            // notifications are dispatched on the WPF application dispatcher. Its CommandExecuted
            // event signals the wait handle used by Shutdown and SetClip(IDbObject).
            base.Initialize(info);
            var csMgr = PublicInterface.Get<ICommandSequenceManager>();
            var commandSequence = csMgr.CreateCommandSequence("Preview command sequence " + this.GetHashCode(), new WPFCommandNotificationDispatcher(System.Windows.Application.Current.Dispatcher));
            CommandSequence = commandSequence;
            CommandSequence.CommandExecuted += OnCommandExecuted;

            // This registry is needed by SetClip(IDbObject) to read asset type options and type
            // names; that method uses it without a null check.
            _assetTypeReg = PublicInterface.Get<IAssetTypeRegistry>();
        }
        /// <summary>
        /// Set by SetDocument. When true, CloseDocument asks the document manager to close the
        /// document; when false, it only drops the reference. SetClip(IDbObject) always passes true
        /// because it opened the document itself.
        /// </summary>
        private bool _bCloseDocument;
        /// <summary>
        /// Overwrite to dispose of resources before this component is unloaded.
        /// Returning false from this function will cancel unloading this component which may or may not successfull cancel unloading the dependent host.
        /// </summary>
        public override bool Shutdown()
        {
            // Shutdown works in order: pause playback, persist the clip history, wait for the
            // command handle, detach the source, close any document, unsubscribe the handlers, and
            // finally defer to the base class.
            if(_M_Player != null && _M_Player.Player != null) _M_Player.Player.Pause();
            SaveSettings();
            // Blocks the calling thread until the manual-reset handle is signaled. The handle
            // starts signaled and is set again by OnCommandExecuted.
            eLastCommandExecuted.WaitOne();
            if (_M_Player != null && _M_Player.Player != null) 
            {
                // A source loaded through SetFile is detached with SetFile(""), and any other
                // source with SetClip(null). _Filename tells the two apart.
                if (string.IsNullOrEmpty(_Filename)) 
                    _M_Player.SetClip(null);
                else 
                    _M_Player.SetFile("");
            }
            if (_document != null)
                CloseDocument(); 

            CommandSequence.CommandExecuted -= OnCommandExecuted;
            if (_M_Player != null)
            {
                _M_Player.PropertyChanged -= PlayerPropertyChanged;
            }
            if (_M_Transport != null)
            {
                _M_Transport.PropertyChanged -= TransportPropertyChanged;
            }
            if (ContentControlModel != null)
            {
                ContentControlModel.PropertyChanged -= OnContentControlModelPropertyChanged;
            }
            // If the base refuses, false is returned, but by then the handlers are already
            // detached and the source is already cleared.
            if (!base.Shutdown())
                    return false;
            return true;
        }

        /// <summary>
        /// Name is cleared even when no document is held. The document manager is asked to close
        /// the document only for documents handed over with bCloseDocument set.
        /// </summary>
        public void CloseDocument()
        {
            if (_document != null)
            {
                if (_bCloseDocument)
                {
                    IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
                    if (docMgr != null)
                    {
                        docMgr.CloseDocument(_document.DocumentId);
                    }
                }
                _document = null;
            }
            this.Name = "";
        }

        #region Simple Filename setter

        /// <summary>
        /// Puts the marks back to the player's full range and derives the category from what the
        /// player reports. For example, video without audio gives Video, audio alone gives Audio,
        /// and neither gives Both. Setting SourceCategoryMode runs UpdatePreviewClipSettings, which
        /// writes an entry only while ClipGuid is non-empty.
        /// </summary>
        private void ResetPreviewClipSettings()
        {
            if (this._M_Player != null && this._M_Transport != null)
            {
                // reset old markin and markout points
                _M_Transport.MarkIn = _M_Player.StartPos;
                _M_Transport.MarkOut = _M_Player.EndPos;

                if (_M_Player.IsVideo && _M_Player.HasAudio)
                    SourceCategoryMode = SourceCategories.Both;
                else if (_M_Player.IsVideo)
                    SourceCategoryMode = SourceCategories.Video;
                else if (_M_Player.HasAudio)
                    SourceCategoryMode = SourceCategories.Audio;
                else
                    SourceCategoryMode = SourceCategories.Both;
            }
        }

        /// <summary>
        /// Non-empty only while a plain file is loaded through SetFile; Shutdown reads it to choose
        /// how to detach the player.
        /// </summary>
        private string _Filename = "";

        /// <summary>
        /// Sets the player to play the asset given by filename.
        /// </summary>
        /// <param name="Filename"></param>
        public void SetFile(string Filename)
        {
            // ClipGuid is cleared first, which also blanks DBAssetTypeName. With no Guid, mark and
            // position changes caused by loading a file are not recorded in the history.
            ClipGuid = Guid.Empty;
            // Any previous file is unloaded before the new one. A null or empty argument only
            // unloads, and Name keeps its previous value.
            if (!string.IsNullOrEmpty(_Filename))
            {
                if (this._M_Player != null) _M_Player.SetFile("");
                _Filename = "";
            }
            if (!string.IsNullOrEmpty(Filename))
            {
                _Filename = Filename;
                // The transport is bound to the engine player after the load, so IsPlayable
                // reflects the new file. Both nested models are used without null checks here.
                _M_Player.SetFile(_Filename);
                _M_Transport.SetPlayer(_M_Player.Player, _M_Player.IsPlayable);
                _M_Transport.IsPlayable = _M_Player.IsPlayable;
                // A file has no history entry, so marks always reset to the full range and the
                // category follows the player's video and audio flags.
                ResetPreviewClipSettings();
                // Set Player Name
                Name = Filename;
            }
        }
        #endregion

        #region Document and Player methods
        private IDocument _document;
        private IAssetTypeRegistry _assetTypeReg;

        /// <summary>
        /// Returns null when the document is null or no player controller is registered; otherwise
        /// it returns the controller's default info for that document.
        /// </summary>
        protected object GetCustomInfoForDocument(IDocument doc)
        {
            object customPlayerInfo = null;
            if (null != doc)
            {
                var playerController = PublicInterface.Get<IPlayerController>();
                if (playerController != null)
                {
                    customPlayerInfo = playerController.GetDefaultCustomInfo(doc);
                }
            }
            return customPlayerInfo;
        }

        /// <summary>
        /// Sets the mainplayer to a document. eg. for pluginplayers
        /// </summary>
        /// <param name="document"></param>
        public void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument, MTime initialPos)
        {
            // If the player or the document is null, only the fx flag and ClipGuid are reset. The
            // previously held document is not closed here; SetClip(IDbObject) closes it before
            // calling.
            IsFxClip = false;
            ClipGuid = Guid.Empty;
            if (_M_Player != null && document != null)
            {
                _bCloseDocument = bCloseDocument;
                _document = document;
                Name = "";
                // The player inherits the transport's display mode only while it has none of its
                // own.
                if (_M_Player.PlaybackDisplayMode == PlaybackDisplayMode.None)
                    _M_Player.PlaybackDisplayMode = _M_Transport.PlaybackDisplayMode;
                // With an assigned initial position, both the player and the transport start
                // there. Otherwise the overloads without a position are used, and the seek below
                // moves to StartPos.
                if(initialPos.IsAssigned)
                {
                    _M_Player.SetDocument(document, null, initialPos, customPlayerInfo);
                    _M_Transport.SetPlayer(_M_Player.Player, _M_Player.IsPlayable, initialPos);
                }
                else
                {
                    _M_Player.SetDocument(document, customPlayerInfo);
                    _M_Transport.SetPlayer(_M_Player.Player, _M_Player.IsPlayable);
                }
                _M_Transport.IsPlayable = _M_Player.IsPlayable;
                // A Play call made while nothing was loaded sets this flag. It is tried here once
                // the document is set and then cleared, so a pending play is consumed by the first
                // document.
                if (_bPlayScheduled)
                {
                    Play();
                    _bPlayScheduled = false;
                }

                // hide start frame of fx plugins provided they have non-zero length
                if (!initialPos.IsAssigned)
                {
                    // Without an initial position, the engine player seeks to StartPos. StartPos
                    // follows the player's StartPos change notifications.
                    _M_Player.Player.Seek(StartPos, false);
                }
            }
        }
        public void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument)
        {
            // Forwards with MTime.Unassigned, so the document starts at StartPos.
            SetDocument(document, customPlayerInfo, bCloseDocument, MTime.Unassigned);
        }
        public void SetDocument(IDocument document)
        {
            // Looks up the custom info from the player controller. The document is not closed
            // through the manager later.
            SetDocument(document, GetCustomInfoForDocument(document), false);
        }
        public void SetDocument(IDocument document, bool bCloseDocument)
        {
            // Like the single-argument overload, but the caller decides whether CloseDocument
            // should close the document through the manager.
            SetDocument(document, GetCustomInfoForDocument(document), bCloseDocument);
        }
        public void SetDocument(IDocument document, object customPlayerInfo)
        {
            // Uses the given custom info, and the document stays open in the manager after this
            // model lets go of it.
            SetDocument(document, customPlayerInfo, false);
        }

        #endregion

        #region Clip and Track methods

        /// <summary>
        /// Sets the specified clip as the source of the player
        /// </summary>
        /// <param name="Clip">The clip to playback.</param>
        public void SetClip(IBaseClip Clip)
        {
             // Forwards with MTime.Unassigned, so the transport is placed at StartPos after the
             // load.
             SetClip(Clip, MTime.Unassigned);
        }

        /// <summary>
        /// Sets the specified clip as the source of the player
        /// </summary>
        /// <param name="Clip">The clip to playback.</param>
        public void SetClip(IBaseClip Clip, MTime InitialPosition)
        {
            // A null clip only unloads the player, leaving Name and ClipGuid as they are. A clip
            // whose Valid is false changes nothing except the fx flag.
            IsFxClip = false;
            if (Clip == null)
            {
                _M_Player.SetClip(null);
            }
            else if (Clip.Valid && _M_Player != null)
            {
                // The player is cleared with SetClip(null) before the new clip is loaded into it.
                _M_Player.SetClip(null);
                if (InitialPosition.IsUnassigned)
                {
                    _M_Player.SetClip(Clip);
                }
                else
                {
                    _M_Player.SetClip(Clip, InitialPosition);                
                }
                _M_Transport.SetPlayer(_M_Player.Player, _M_Player.IsPlayable);
                _M_Transport.IsPlayable = _M_Player.IsPlayable;
                if (InitialPosition.IsUnassigned)
                {
                    // Moving the transport position normally raises its Position change.
                    // TransportPropertyChanged then pushes the value to the player and updates the
                    // history when a ClipGuid is set.
                    _M_Transport.Position = StartPos;
                }
                else
                {
                    _M_Transport.Position = InitialPosition;
                }
                IMediaObject mediaObj = null;
                // The name comes from the clip's external media object when the clip exposes both
                // categories and external media. The object is requested for Video whenever the
                // video bit is set, for example Video|Audio gives Video, and otherwise for the
                // categories as they are. The file name of its target path is used, or else the
                // clip's own name.
                var cat = Clip.As<ICategories>();
                if (null != cat)
                {
                    var extMedia = Clip.As<IMediaExtern>();
                    if (null != extMedia && null != cat)
                    {
                        SourceCategories category = cat.Categories;
                        if ((category & SourceCategories.Video) > 0)
                            category = SourceCategories.Video;
                        mediaObj = extMedia.GetMediaObject(category);
                    }
                }
                if (mediaObj != null)
                    Name = System.IO.Path.GetFileName(mediaObj.TargetPath);
                else
                    Name = Clip.Name;
            }
        }
        /// <summary>
        /// Called by PreviewTrackUserAction to track preview usages
        /// </summary>
        /// <param name="dbObject"></param>
        private void PreviewTrackUserAction(IDbObject dbObject)
        {
            // Reports a preview of a purchased music item to the purchase manager, using the
            // record's PurchasedID as the single item id. Nothing happens if no item can be
            // created from the object or no manager is registered.
            var purchasedMusic = PurchaseMusicItem.Create(dbObject);
            if (purchasedMusic != null)
            {
                var pmm = PublicInterface.Get<IPurchaseMusicManager>();
                if(pmm != null)
                {
                    List<string> itemIds = new List<string>();
                    itemIds.Add(dbObject.Record.PurchasedID);
                    pmm.TrackUserAction("purchaseItem", itemIds, 0, "UIState=preview");
                }
            }
        }

        public void SetClip(IDbObject dbObject)
        {
            // Computed first because it decides both whether a top-level record may be opened as a
            // document and whether the stored history is read back at the end.
            var purchasedMusic = PurchaseMusicItem.Create(dbObject);
            IsFxClip = false;
            // Waits on the same handle as Shutdown before the previous document is torn down.
            eLastCommandExecuted.WaitOne();
            if (_document != null)
            {
                // The player is detached before the document it plays is closed.
                if (_M_Player != null) _M_Player.SetClip(null);
                CloseDocument();
            }
            // Clearing ClipGuid also blanks DBAssetTypeName. A null object, a null record or a
            // missing player returns here with the old source already unloaded.
            ClipGuid = Guid.Empty;
            if (dbObject == null || dbObject.Record == null || _M_Player == null) 
                return;
            DbRecord record = dbObject.Record;
            // If the AssetType is playable then it has contents we can load as a document
            if ((_assetTypeReg.GetAssetTypeOptions(record.AssetType) & (AssetTypeOptions.AssetTypePlayable | AssetTypeOptions.AssetTypeLoadable)) != 0)
            {
                var dm = PublicInterface.Get<IDocumentManager>();
                if (dm != null)
                {
                    IDocument document = null;
                    // A sub-record is resolved to its super record. A missing super record aborts
                    // the whole method, leaving ClipGuid empty and Name unchanged.
                    DbRecord SuperRecord = record;
                    DbSubRecord SubRecord = record as DbSubRecord;
                    if (SubRecord != null)
                    {
                        SuperRecord = SubRecord.SuperRecord;
                    }
                    if (SuperRecord == null)
                        return;

                    // Setting the fx flag runs its setter, which turns mark in/out off on the
                    // transport for fx records.
                    IsFxClip = (SuperRecord is DbFxRecord);

                    if (SuperRecord.AssetType == _assetTypeReg.GetTypeIdByName("Transition") || SuperRecord.AssetType == _assetTypeReg.GetTypeIdByName("Filter"))
                    {
                        //--! We don't really know if this is a transition or a plugin. 
                        //--! So let's just create a composition.
                        var fxDb = SuperRecord as DbFxRecord;
                        // For a sub-record, the track index is the first element of its SubIdPath;
                        // otherwise it is 0. Transitions and filters both become a new playable fx
                        // document built from the fx record's engine, effect and UI Guids.
                        int iTrack = (SubRecord == null) ? 0 : SubRecord.SubIdPath[0];
                        uint docid = dm.NewPlayableFXDocument(fxDb.EngineGuid, fxDb.EffectGuid, fxDb.UIGuid, iTrack);
                        document = dm.GetDocument(docid);
                    }
                    else if (SuperRecord.AssetType == _assetTypeReg.GetTypeIdByName(Util.EffectCompositionModel.AssetTypeString))
                    {
                        // An effect composition becomes a new playable collection document
                        // identified by the super record's Guid.
                        uint docid = dm.NewPlayableFXCollectionDocument(SuperRecord.Guid);
                        document = dm.GetDocument(docid);
                    }
                    else if (SubRecord != null)
                    {
                        // Any other sub-record is opened read-only through its super record id and
                        // sub path.
                        document = dm.OpenReadOnlyDocument(SubRecord.SuperRecordId, SubRecord.SubIdPath);
                    }
                    else if (purchasedMusic == null || purchasedMusic.IsHttpWebConnection())
                    {
                        // A top-level record is opened read-only unless it is a purchased music
                        // item whose IsHttpWebConnection returns false. In that case no document
                        // is opened and nothing is loaded.
                        document = dm.OpenReadOnlyDocument(dbObject.Record.Guid);
                    }
                    if (document != null)
                    {
                        MTime initialPos = MTime.Unassigned;
                        // A stored position is reused only when a settings section exists and the
                        // record's own Guid is non-empty and present in the history map.
                        if(!string.IsNullOrEmpty(this.SettingsSection) && record.Guid != Guid.Empty)
                        {
                            if (this.mapMarkInOut != null && this.mapMarkInOut.ContainsKey(record.Guid))
                                initialPos = this.mapMarkInOut[record.Guid].Position;
                        }
                        object cpInfo = GetCustomInfoForDocument(document);
                        // A direct cast, so the controller's info must be null or a
                        // CustomPlayerInfo; any other type throws InvalidCastException.
                        CustomPlayerInfo customPlayerInfo = (CustomPlayerInfo)cpInfo;
                        // Ignore any LogEntryMenus for the PreviewPlayer when loading logging compositions
                        if (customPlayerInfo != null && customPlayerInfo.PType == PlayerType.Logging)
                        {
                            // For logging compositions, IgnoreFirstMenu is raised only around the
                            // SetDocument call and lowered again right after it.
                            _M_Player.IgnoreFirstMenu = true;
                            if (initialPos.IsAssigned)
                                SetDocument(document, cpInfo, true, initialPos);
                            else
                                SetDocument(document, cpInfo, true);
                            _M_Player.IgnoreFirstMenu = false;
                        }
                        else
                        {
                            if(initialPos.IsAssigned)
                                SetDocument(document, cpInfo, true, initialPos);
                            else
                                SetDocument(document, cpInfo, true);
                        }
                    }
                }
            }
            // If the AssetType is not playable then it does not have contents we can load as a document.
            if ((_assetTypeReg.GetAssetTypeOptions(record.AssetType) & AssetTypeOptions.AssetTypePlayable) == 0)
            {
                _M_Player.IsPlayable = false;
                if (_M_Transport != null)
                {
                    _M_Transport.IsPlayable = _M_Player.IsPlayable;
                }
            }
            // Sub-records are keyed by their super record id, so every sub-record of one asset
            // shares a single history entry.
            DbSubRecord sub = record as DbSubRecord;
            if (sub != null)
                ClipGuid = sub.SuperRecordId;
            else
                ClipGuid = record.Guid;
            // Set after ClipGuid, because setting ClipGuid to empty would blank it.
            DBAssetTypeName = _assetTypeReg.GetTypeNameById(record.AssetType);
            // The whole history is written to the settings store first. ReadPreviewClipSettings
            // then applies the stored marks and category for ClipGuid, or falls back to the full
            // range.
            if (purchasedMusic == null || purchasedMusic.IsHttpWebConnection())
            {
                // reset trim while not updating the preview settings file
                SaveSettings();
                ReadPreviewClipSettings();
            }
            // Raised so that views bound to the nested models and to IsMarkInOutEnabled refresh
            // after the source has changed.
            OnPropertyChanged("M_Player");
            OnPropertyChanged("M_Transport");
            OnPropertyChanged("IsMarkInOutEnabled");
            // Set last, so it replaces the empty name left by SetDocument with the record's
            // display name.
            Name = record.DisplayName;
        }

        /// <summary>
        ///  Sets the specified track with the specified clip as the source of the player.
        /// </summary>
        /// <param name="Track"></param>
        /// <param name="Clip"></param>
        public void SetClip(ITrack track, IBaseClip clip, bool bEntireTrackToPlay = false)
        {
            // Forwards with MTime.Unassigned; bEntireTrackToPlay is passed through unchanged to
            // the player.
            SetClip(track, clip, MTime.Unassigned, bEntireTrackToPlay);
        }
        /// <summary>
        ///  Sets the specified track with the specified clip and which part of the track to playback.
        /// </summary>
        /// <param name="Track"></param>
        /// <param name="Clip"></param>
        public void SetClip(ITrack track, IBaseClip clip, MTime InitialPosition, bool bEntireTrackToPlay = false)
        {
            IsFxClip = false;
            // A null track or clip clears the player's EWP input and blanks Name. The load
            // sequence that follows matches SetClip(IBaseClip, MTime), with the track passed along
            // to the player.
            if (track == null || clip == null)
            {
                _M_Player.SetEWPInput(null, null);
                Name = "";
            }
            else if (clip.Valid && _M_Player != null)
            {
                _M_Player.SetClip(null);
                if (InitialPosition.IsUnassigned)
                {
                    _M_Player.SetClip(track, clip, bEntireTrackToPlay);
                }
                else
                {
                    _M_Player.SetClip(track, clip, InitialPosition, bEntireTrackToPlay);
                }
                _M_Transport.SetPlayer(_M_Player.Player, _M_Player.IsPlayable);
                _M_Transport.IsPlayable = _M_Player.IsPlayable;
                if (InitialPosition.IsUnassigned)
                {
                    _M_Transport.Position = StartPos;
                }
                else
                {
                    _M_Transport.Position = InitialPosition;
                }
                IMediaObject mediaObj = null;
                var cat = clip.As<ICategories>();
                if (null != cat)
                {
                    var extMedia = clip.As<IMediaExtern>();
                    if (null != extMedia && null != cat)
                    {
                        SourceCategories category = cat.Categories;
                        if ((category & SourceCategories.Video) > 0)
                            category = SourceCategories.Video;
                        mediaObj = extMedia.GetMediaObject(category);
                    }
                }
                if (mediaObj != null)
                    Name = System.IO.Path.GetFileName(mediaObj.TargetPath);
                else
                    Name = clip.Name;
            }
        }
   
        /// <summary>
        /// Sets the specified track with the specified clip as the source of the player. The EWPIObjectSnapshot is need during playback to determine data like the fades and mix levels. 
        /// </summary>
        /// <param name="iEWP"></param>
        /// <param name="iBC"></param>
        public void SetEWPInput(IObjectSnapshot iEWP, IBaseClip iBC)
        {
            // Forwards with MTime.Unassigned, so the transport is placed at StartPos after the
            // load.
            SetEWPInput(iEWP, iBC, MTime.Unassigned);
        }

        public void SetEWPInput(IObjectSnapshot iEWP, IBaseClip Clip, MTime InitialPosition)
        {
            IsFxClip = false;
            // A null snapshot or clip clears the player's EWP input and blanks Name. Otherwise the
            // snapshot is passed to the player together with the clip, and the rest follows the
            // same load sequence as SetClip.
            if (iEWP == null || Clip == null)
            {
                _M_Player.SetEWPInput(null, null);
                Name = "";
            }
            else if (Clip.Valid && _M_Player != null)
            {
                _M_Player.SetClip(null);
                if (InitialPosition.IsUnassigned)
                {
                    _M_Player.SetEWPInput(iEWP, Clip);
                }
                else
                {
                    _M_Player.SetEWPInput(iEWP, Clip, InitialPosition);
                }
                _M_Transport.SetPlayer(_M_Player.Player, _M_Player.IsPlayable);
                _M_Transport.IsPlayable = _M_Player.IsPlayable;
                if (InitialPosition.IsUnassigned)
                {
                    _M_Transport.Position = StartPos;
                }
                else
                {
                    _M_Transport.Position = InitialPosition;
                }
                IMediaObject mediaObj = null;
                var cat = Clip.As<ICategories>();
                if (null != cat)
                {
                    var extMedia = Clip.As<IMediaExtern>();
                    if (null != extMedia && null != cat)
                    {
                        SourceCategories category = cat.Categories;
                        if ((category & SourceCategories.Video) > 0)
                            category = SourceCategories.Video;
                        mediaObj = extMedia.GetMediaObject(category);
                    }
                }
                if (mediaObj != null)
                    Name = System.IO.Path.GetFileName(mediaObj.TargetPath);
                else
                    Name = Clip.Name;
            }
        }

        private Guid _clipGuid = Guid.Empty;
        /// <summary>
        /// Key into the history map; an empty Guid stops UpdatePreviewClipSettings from recording
        /// anything. Changing it to empty also blanks DBAssetTypeName, and setting the same value
        /// raises nothing.
        /// </summary>
        public Guid ClipGuid
		{
            get { return _clipGuid; }
            set
            {
                if (value != _clipGuid)
                {
                    _clipGuid = value;
                    OnPropertyChanged("ClipGuid");
                    if (_clipGuid == Guid.Empty)
                        DBAssetTypeName = "";
                }
            }
        }

		private string _DBAssetTypeName = "";
		/// <summary>
		/// Type name looked up in the asset type registry for the current database record; it is
		/// empty whenever ClipGuid is empty.
		/// </summary>
		public string DBAssetTypeName
		{
			get { return _DBAssetTypeName; }
			protected set
			{
				if (value != _DBAssetTypeName)
				{
					_DBAssetTypeName = value;
					OnPropertyChanged("DBAssetTypeName");
				}
			}
		}
        #endregion

        #region Playback methods
        public void Play()
        {
            // When an asset is loaded and playback is stopped within one frame of the end,
            // playback rewinds to StartPos first. For example, with EndPos 10, a frame of 0.04 and
            // position 9.97, 9.97 >= 9.96 causes a rewind. With nothing loaded, play is only
            // scheduled, and only SetDocument acts on that.
            if(_M_Player != null)
            {
                if (_M_Player.IsAssetLoaded)
                {
                    if(!_M_Player.IsPlaying
                        && _M_Player.Position >= _M_Player.EndPos - _M_Player.FrameLength)
                        _M_Player.Position = _M_Player.StartPos;
                    _M_Player.Play();
                }
                else
                    _bPlayScheduled = true;
            }
        }

        public void Stop()
        {
            // Only pauses; the position stays where it is.
            if (_M_Player != null && _M_Player.Player != null)
                _M_Player.Player.Pause();
        }
        #endregion

        #region IPreviewMediaPlayerModel Members
        /// <summary>
        /// Starts signaled and is manual-reset. OnCommandExecuted sets it, and Shutdown and
        /// SetClip(IDbObject) wait on it.
        /// </summary>
        private EventWaitHandle eLastCommandExecuted = new EventWaitHandle(true, EventResetMode.ManualReset);

        /// <summary>
        /// Jump to start property.
        /// </summary>
        private bool _isJumpToStartAllowed;
        /// <summary>
        /// Read by the IsPlaying setter to decide whether finished playback jumps back to the
        /// start.
        /// </summary>
        public bool IsJumpToStartAllowed
        {
            get
            {
                return _isJumpToStartAllowed;
            }
            set
            {
                if (_isJumpToStartAllowed != value)
                {
                    _isJumpToStartAllowed = value;
                    OnPropertyChanged("IsJumpToStartAllowed");
                }
            }
        }
        /// <summary>
        /// Disable Mark In/Out property for FX lengthTrimmer
        /// </summary>
        private bool _isFxClip;
        /// <summary>
        /// Write-only. The transport's EnableMarkInOut is EnableMarkInOut and not fx, so with
        /// EnableMarkInOut true and an fx clip the transport gets false while this model still
        /// reports true. "EnableMarkInOut" is raised because the effective value may have changed.
        /// </summary>
        private bool IsFxClip
        {
            set
            {
                if (_isFxClip != value)
                {
                    _isFxClip = value;
                    M_Transport.EnableMarkInOut = _enableMarkInOut && !_isFxClip;

                    OnPropertyChanged("EnableMarkInOut");
                }
            }
        }
        /// <summary>
        /// Set this property to enable/disable setting mark in/out
        /// </summary>
        private bool _enableMarkInOut;
        /// <summary>
        /// Writes the same combination as IsFxClip into the transport, so the transport stays
        /// disabled for fx clips whatever this property holds.
        /// </summary>
        public bool EnableMarkInOut
        {
            get { return _enableMarkInOut; }
            set
            {
                if (_enableMarkInOut != value)
                {
                    _enableMarkInOut = value;
                    M_Transport.EnableMarkInOut = _enableMarkInOut && !_isFxClip;

                    OnPropertyChanged("EnableMarkInOut");
                }
            }
        }

        private bool _IsPlaying;
        /// <summary>
        /// Returns true if the player is playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _IsPlaying;
            }
            // Driven by the player's IsPlaying notifications. When playback stops while the
            // transport reports the end position and jumping is allowed, the transport's player
            // goes back to its Start.
            set
            {
                if (value != _IsPlaying)
                {
                    _IsPlaying = value;
                    // Jump back to the start of the playable range after normal playbback has finished
                    if (!_IsPlaying && this.IsPlayerAtEndPos && IsJumpToStartAllowed && _M_Player != null)
                    {
                        this.M_Transport.Player.Position = this.M_Transport.Player.Start;
                    }
                    OnPropertyChanged("IsPlaying");
                }
            }
        }

        /// <summary>
        /// Returns true if both video and audio are set.
        /// </summary>
        public bool IsAssetLoaded
        {
            // False when the player model could not be created.
            get
            {
                return _M_Player != null && _M_Player.IsAssetLoaded;
            }
        }

        private EditorCanvasContentControlModel _contentControlModel;
        /// <summary>
        /// Virtual, so a subclass can supply a different content control model.
        /// </summary>
        public virtual IEditorCanvasContentControlModel ContentControlModel
        {
            get { return _contentControlModel; }
        }
        /// <summary>
        /// Set by Play when nothing is loaded, and consumed once by the next SetDocument.
        /// </summary>
        private bool _bPlayScheduled;
        #endregion

        #region Properties

		/// <summary>
		/// Infinite values are stored as 0. Every set, even with an equal value, raises StartPos
		/// and Duration and runs ResetScale, which rewrites the transport range and the visible
		/// window.
		/// </summary>
		private MTime _startPos = MTime.Zero;
		public MTime StartPos
		{
			get { return _startPos; }
			set 
			{
				_startPos = value.IsInfinity ? 0 : value;
				OnPropertyChanged("StartPos");
				OnPropertyChanged("Duration");
				ResetScale();
			}
		}

		/// <summary>
		/// Follows the player's EndPos notifications. Infinity is stored as 0, and each set
		/// recomputes Duration and the visible window through ResetScale.
		/// </summary>
		private MTime _endPos = new MTime(1);
		public MTime EndPos
		{
			get { return _endPos; }
			set
			{
                _endPos = value.IsInfinity ? 0 : value;
				OnPropertyChanged("EndPos");
				OnPropertyChanged("Duration");
				ResetScale();
			}
		}

        /// <summary>
        /// Set the player in fullscreen mode or back
        /// </summary>
        public bool IsFullScreen
        {
            // False when there is no player; setting is ignored without a player.
            get 
            {
                return _M_Player != null && _M_Player.IsFullScreen;
            }
            set 
            {
                if (_M_Player != null)
                    _M_Player.IsFullScreen = value;
            }
        }

        #region NEW PROPERTIES

        /// <summary>
        /// Writes the engine player's Start directly. Nothing here updates StartPos or the
        /// transport range.
        /// </summary>
        public void SetPlayerStart(MTime startPos)
        {
            _M_Player.Player.Start = startPos;
        }
        /// <summary>
        /// Writes the engine player's End directly, bypassing EndPos and ResetScale.
        /// </summary>
        public void SetPlayerEnd(MTime endPos)
        {
            _M_Player.Player.End = endPos;
        }

        /// <summary>
        /// Both position checks delegate to the transport and read false when it is missing.
        /// </summary>
        public bool IsPlayerAtStartPos
        {
            get
            {
                return M_Transport != null && M_Transport.IsPlayerAtStartPos;
            }
        }

        public bool IsPlayerAtEndPos
        {
            get
            {
                return M_Transport != null && M_Transport.IsPlayerAtEndPos;
            }
        }

        /// <summary>
        /// Setting is ignored without a transport; changes come back through
        /// TransportPropertyChanged as "IsScrubbing".
        /// </summary>
        public bool IsScrubbing
        {
            get
            {
                return M_Transport != null && M_Transport.IsScrubbing;
            }
            set
            {
                if (M_Transport != null)
                {
                    M_Transport.IsScrubbing = value;
                }
            }
        }

        /// <summary>
        /// HW Enabled flag change (used to enable/disable the corresponding menu item)
        /// </summary>
        public bool IsHardwareModeActive
        {
            // The change notification for this comes from the transport's PlaybackDisplayMode
            // change in TransportPropertyChanged.
            get { return M_Transport != null && M_Transport.PlaybackDisplayMode == PlaybackDisplayMode.Hardware; }
        }

        /// <summary>
        /// End minus start, for example StartPos 2 and EndPos 12 give 10. An infinite bound has
        /// already been stored as 0.
        /// </summary>
        public MTime Duration
        {
            get
            {
                return _endPos - _startPos;
            }
        }

        private SourceCategories _sourceCategoryMode = SourceCategories.Both;
        /// <summary>
        /// Setting an equal value does nothing. Otherwise the history entry is updated before the
        /// notification. ReadPreviewClipSettings sets None first to force this setter to run.
        /// </summary>
        public SourceCategories SourceCategoryMode
        {
            get { return _sourceCategoryMode; }
            set
            {
                if (_sourceCategoryMode == value)
                    return;
                _sourceCategoryMode = value;
                UpdatePreviewClipSettings();
                OnPropertyChanged("SourceCategoryMode");
            }
        }

        /// <summary>
        /// ToggleAudio Command
        /// </summary>
        private ModelCommand _toggleAudioCmd;
        public System.Windows.Input.ICommand ToggleAudioCommand
        {
            get { return _toggleAudioCmd; }
        }
        private void ExecuteToggleAudio(object parameter)
        {
            // Toggles mute on the engine player, which must exist.
            _M_Player.Player.Mute = !_M_Player.Player.Mute;
        }

        /// <summary>
        /// Makes both the transport range and the visible window span the whole StartPos..EndPos.
        /// For example, 2..12 gives a visible start of 2 and a timespan of 10.
        /// </summary>
        private void ResetScale()
        {
            M_Transport.Range_Start = this.StartPos;
            M_Transport.Range_End = this.EndPos;
            this.VisibleStartTimeValue = this.StartPos;
            this.VisibleTimespanValue = (this.EndPos - this.StartPos);
        }

        /// <summary>
        /// VisibleStartTimeValue for nested timeline
        /// </summary>
        private double _visibleStartTimeValue;
        /// <summary>
        /// Set by ResetScale to StartPos; raises only when the value changes.
        /// </summary>
        public double VisibleStartTimeValue
        {
            get { return _visibleStartTimeValue; }
            set
            {
                if (_visibleStartTimeValue != value)
                {
                    _visibleStartTimeValue = value;
                    OnPropertyChanged("VisibleStartTimeValue");
                }
            }
        }

        /// <summary>
        /// VisibleTimespanValue for nested timeline
        /// </summary>
        private double _visibleTimespanValue;
        /// <summary>
        /// Set by ResetScale to EndPos minus StartPos; raises only when the value changes.
        /// </summary>
        public double VisibleTimespanValue
        {
            get { return _visibleTimespanValue; }
            set
            {
                if (_visibleTimespanValue != value)
                {
                    _visibleTimespanValue = value;
                    OnPropertyChanged("VisibleTimespanValue");
                }
            }
        }

        /// <summary>
        /// Mark In position
        /// </summary>
        public MTime MarkIn
        {
            // Pass-through to the transport; the change notification for MarkIn comes from
            // TransportPropertyChanged.
            get
            {
                return M_Transport.MarkIn;
            }
            set
            {
                M_Transport.MarkIn = value;
            }
        }
        /// <summary>
        /// Mark Out position
        /// </summary>
        public MTime MarkOut
        {
            // Pass-through to the transport; changes are recorded and re-raised in
            // TransportPropertyChanged.
            get
            {
                return M_Transport.MarkOut;
            }
            set
            {
                M_Transport.MarkOut = value;
            }
        }

        private System.Windows.Size _originalSize;
        /// <summary>
        /// Copied from the player's OriginalSize notifications.
        /// </summary>
        public System.Windows.Size OriginalSize
        {
            get { return _originalSize; }
            set
            {
                if (_originalSize != value)
                {
                    _originalSize = value;
                    OnPropertyChanged("OriginalSize");
                }
            }
        }

        /// <summary>
        /// Is Audio Scrubbing
        /// </summary>
        public bool IsAudioScrubbing
        {
            // Pass-through to the transport, used without a null check.
            get
            {
                return M_Transport.IsAudioScrubbing;
            }
            set
            {
                M_Transport.IsAudioScrubbing = value;
            }
        }

        /// <summary>
        /// Register to events that will be passed to M_Transport and M_Player.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void TransportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On a transport position change, the history is updated before the position is pushed
            // to the player; the entry stores the transport's position. Mark changes are recorded
            // and re-raised. The PlaybackDisplayMode change is re-raised as IsHardwareModeActive,
            // and the pass-through names keep their names.
            ITransportModel model = sender as ITransportModel;
            switch (e.PropertyName)
            {
                case "Position":
                    UpdatePreviewClipSettings();
                    _M_Player.Position = model.Position;
                    break;
                case "MarkIn":
                    UpdatePreviewClipSettings();
                    OnPropertyChanged("MarkIn");
                    break;
                case "MarkOut":
                    UpdatePreviewClipSettings();
                    OnPropertyChanged("MarkOut");
                    break;
                case "IsPlayerAtEndPos":
                    OnPropertyChanged("IsPlayerAtEndPos");
                    break;
                case "IsScrubbing":
                    OnPropertyChanged("IsScrubbing");
                    break;
                case "OnSeek":
                    OnPropertyChanged("OnSeek");
                    break;
                case "PlaybackDisplayMode":
                    OnPropertyChanged("IsHardwareModeActive");
                    break;
                        // Pass through properties
                case "MarkInState":
                case "MarkOutState":
                case "SetMarkIn":
                case "SetMarkOut":
                case "SetMarkInOut":
                    OnPropertyChanged(e.PropertyName);
                    break;
            }
        }
        private string _SettingsSection = "";
        /// <summary>
        /// Settings load only when the new value is non-empty and different; null or empty keeps
        /// the old section. The change notification is raised on every set.
        /// </summary>
        public string SettingsSection
        {
            get
            {
                return _SettingsSection;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && _SettingsSection != value)
                {
                    _SettingsSection = value;
                    LoadSettings();
                }

                OnPropertyChanged("SettingsSection");
            }
        }
        
        public virtual void SetMarkInOut(double MarkIn, double MarkOut, bool Simulation)
        {
            // NaN leaves that side untouched. MarkIn is clamped to at most one frame before the
            // player's end. If only MarkIn is given, MarkOut is pushed to one frame after it when
            // it would be closer. For example, with End 10, a frame of 0.04 and MarkIn 11, MarkIn
            // becomes 9.96 and a MarkOut below 10 becomes 10.
            if (!double.IsNaN(MarkIn))
            {
                MTime markInValue = Math.Min(MarkIn, (this.M_Transport.Player.End - this.M_Transport.FrameLength));
                if (double.IsNaN(MarkOut) && this.M_Transport.MarkOut < markInValue + this.M_Transport.FrameLength)
                {
                    this.M_Transport.MarkOut = markInValue + this.M_Transport.FrameLength;
                }
                this.M_Transport.MarkIn = markInValue;
                // In simulation, the transport moves to the unclamped requested value, and the
                // mark is then taken from wherever the transport's position ends up.
                if (Simulation)
                {
                    this.M_Transport.Position = new MTime(MarkIn);
                    this.M_Transport.MarkIn = this.M_Transport.Position;
                }
            }
            if (!double.IsNaN(MarkOut))
            {
                // Mirror of the MarkIn case: MarkOut is at least one frame after the player's
                // start. If only MarkOut is given, MarkIn is pulled back to one frame before it
                // when it would be closer.
                MTime markOutValue = Math.Max(MarkOut, (this.M_Transport.Player.Start + this.M_Transport.FrameLength));
                if (double.IsNaN(MarkIn) && this.M_Transport.MarkIn > markOutValue - this.M_Transport.FrameLength)
                {
                    this.M_Transport.MarkIn = markOutValue - this.M_Transport.FrameLength;
                }
                this.M_Transport.MarkOut = markOutValue;
                if (Simulation)
                {
                    this.M_Transport.Position = new MTime(MarkOut);
                    this.M_Transport.MarkOut = this.M_Transport.Position;
                }
            }
         }

        /// <summary>
        /// One history entry per clip Guid. MarkIn and MarkOut hold MInfinity and PInfinity when
        /// they sat at StartPos and EndPos when stored.
        /// </summary>
        [Serializable]
        public struct PreviewClipSettingsInfo
        {
            public MTime MarkIn;        
            public MTime MarkOut;
            public SourceCategories SourceCategory;
            public MTime Position;
        }
        /// <summary>
        /// The map holds the entries and the list holds their Guids in insertion order for
        /// eviction. Both are replaced by LoadSettings and must stay in step.
        /// </summary>
        private Dictionary<Guid, PreviewClipSettingsInfo> mapMarkInOut = new Dictionary<Guid, PreviewClipSettingsInfo>();
        private Collection<Guid> listMarkInOut = new Collection<Guid>();
        /// <summary>
        /// Load mark in out settings from ISettings interface
        /// </summary>
        private void LoadSettings()
        {
            // Without a section, the in-memory history stays as it is.
            if (string.IsNullOrEmpty(SettingsSection))
                return;

            var settingsManager = PublicInterface.Get<ISettings>();
            if (settingsManager != null)
            {
                // Both collections are read under fixed keys, replacing any entries collected in
                // memory so far. If either comes back null, both are reset to empty so the list
                // and the map still match.
                mapMarkInOut = settingsManager.ReadObjectBin(SettingsSection, "PreviewClipHistoryD", new Dictionary<Guid, PreviewClipSettingsInfo>());
                listMarkInOut = settingsManager.ReadObjectBin(SettingsSection, "PreviewClipHistoryL", new Collection<Guid>());
            }
            if (mapMarkInOut == null || listMarkInOut == null)
            {
                mapMarkInOut = new Dictionary<Guid, PreviewClipSettingsInfo>();
                listMarkInOut = new Collection<Guid>();
            }
        }

        /// <summary>
        /// Store mark in out settings in ISettings interface
        /// </summary>
        private void SaveSettings()
        {
            // Does nothing without a section. Otherwise both collections are written under the
            // same keys that LoadSettings reads.
            if (string.IsNullOrEmpty(SettingsSection))
                return;

            var settingsManager = PublicInterface.Get<ISettings>();
            if (settingsManager != null && !string.IsNullOrEmpty(SettingsSection))
            {
                settingsManager.WriteObjectBin(SettingsSection, "PreviewClipHistoryD", this.mapMarkInOut);
                settingsManager.WriteObjectBin(SettingsSection, "PreviewClipHistoryL", this.listMarkInOut);
            }
        }

        private void ReadPreviewClipSettings()
        {
            // Without a section, there is no history to apply, so marks go to the full range.
            if (string.IsNullOrEmpty(SettingsSection))
            {
                ResetPreviewClipSettings();
                return;
            }
            if (ClipGuid != Guid.Empty && mapMarkInOut != null && this.M_Transport != null && mapMarkInOut.ContainsKey(ClipGuid))
            {
                MTime markIn = this.mapMarkInOut[ClipGuid].MarkIn;
                MTime markOut = this.mapMarkInOut[ClipGuid].MarkOut;
                var sourceCategory = this.mapMarkInOut[ClipGuid].SourceCategory;
                MTime pos = this.mapMarkInOut[ClipGuid].Position;
                // ClipGuid is emptied while the marks and category are applied, so that the
                // updates they trigger cannot overwrite the entry being read. The Guid and the
                // asset name are saved first because clearing ClipGuid blanks the name.
                Guid saveClipGuid = ClipGuid;
                String asset = DBAssetTypeName;
                ClipGuid = Guid.Empty;

                // A stored mark is used only if it is assigned, finite and within
                // StartPos..EndPos. A full-range mark stored as an infinity fails and becomes
                // StartPos or EndPos, for whatever range the clip has now.
                if (markIn.IsAssigned && !markIn.IsInfinity && markIn >= StartPos && markIn <= EndPos) 
                {
                    this.M_Transport.MarkIn = markIn;
                    this.M_Transport.MarkInState = true;
                }
                else
                    this.M_Transport.MarkIn = StartPos;
                if (markOut.IsAssigned && !markOut.IsInfinity && markOut >= StartPos && markOut <= EndPos) 
                {
                    this.M_Transport.MarkOut = markOut;
                    this.M_Transport.MarkOutState = true;
                }
                else
                    this.M_Transport.MarkOut = EndPos;
                // Setting None first makes the setter run even when the stored category equals the
                // current one.
                SourceCategoryMode = SourceCategories.None;
                SourceCategoryMode = sourceCategory;
                ClipGuid = saveClipGuid;
                DBAssetTypeName = asset;
            }
			else
			{
				// With no stored entry, the reset runs while ClipGuid is still set, so the
				// category change it makes is recorded for this clip.
				ResetPreviewClipSettings();
			}
        }

        private void UpdatePreviewClipSettings()
        {
            // Marks at the range edges are stored as infinities, so the entry means full range
            // rather than fixed times. A new Guid is appended, and the oldest entries are evicted
            // once there are more than 1000.
            if (ClipGuid != Guid.Empty && this.M_Transport != null && _M_Player != null)
            {
                PreviewMediaPlayerModel.PreviewClipSettingsInfo settings = new PreviewClipSettingsInfo();
                settings.MarkIn = (M_Transport.MarkIn == StartPos ? MTime.MInfinity :  M_Transport.MarkIn);
                settings.MarkOut = (M_Transport.MarkOut == EndPos ? MTime.PInfinity :  M_Transport.MarkOut);
                settings.SourceCategory = SourceCategoryMode;
                settings.Position = M_Transport.Position;
                if (mapMarkInOut.ContainsKey(ClipGuid))
                {
                    mapMarkInOut[ClipGuid] = settings;
                }
                else
                {
                    mapMarkInOut.Add(ClipGuid, settings);
                    listMarkInOut.Add(ClipGuid);
                    while (listMarkInOut.Count > iHistoryEntries )
                    {
                        mapMarkInOut.Remove(listMarkInOut[0]);
                        listMarkInOut.RemoveAt(0);
                    }
                }
            }
        }

        public void Seek(MTime pos)
        {
            // Forwards with seek id 0 and bFirstSeek false; without a transport nothing happens.
            Seek(pos, 0, false);
        }

        public void Seek(MTime pos, int seekId, bool bFirstSeek)
        {
            if (M_Transport != null)
            {
                M_Transport.Seek(pos, seekId, bFirstSeek);
            }
        }

        private MTime _position = MTime.Zero;
        public MTime Position
        {
            // Returns the cached value, which only the player's Position notifications update.
            get 
            {
                return _position;
            }
            // Forwards to the transport and raises Position at once, before the cached value has
            // changed.
            set 
            {
                if (M_Transport != null)
                {
                    M_Transport.Position = value;
                    OnPropertyChanged("Position");
                }
            }
        }

        /// <summary>
        /// Start position of wave preview window
        /// </summary>
        private MTime _previewPosition = MTime.Zero;
        /// <summary>
        /// Start of the wave preview window, recomputed in PlayerPropertyChanged on every player
        /// position change.
        /// </summary>
        public MTime PreviewPosition
        {
            get
            {
                return _previewPosition;
            }
            set
            {
                if (_previewPosition != value)
                {
                    _previewPosition = value;
                    OnPropertyChanged("PreviewPosition");
                }
            }
        }

        /// <summary>
        /// Duration of wave preview window
        /// </summary>
        private MTime _previewTimeSpan = new MTime(2);
        /// <summary>
        /// Width of the wave preview window. The position handler centres the window on the
        /// playhead using half of this span.
        /// </summary>
        public MTime PreviewTimeSpan
        {
            get
            {
                return _previewTimeSpan;
            }
            set
            {
                if (value != _previewTimeSpan)
                {
                    _previewTimeSpan = value;
                    OnPropertyChanged("PreviewTimeSpan");
                }
            }
        }

        private IWaveData _wavData;
        public IWaveData WavData
        {
            get { return _wavData; }
            // Raises a notification on every set, even for an equal value.
            set 
            { 
                _wavData = value;
                OnPropertyChanged("WavData");
            }
        }

        private bool _enableWavePreviewScrubZoom = true;
        public bool EnableWavePreviewScrubZoom
        {
            get { return _enableWavePreviewScrubZoom; }
            set 
            {
                if (_enableWavePreviewScrubZoom != value)
                {
                    _enableWavePreviewScrubZoom = value;
                    OnPropertyChanged("EnableWavePreviewScrubZoom");
                }
            }
        }
        /// <summary>
        /// Refreshes the waveform
        /// </summary>
        private void RefreshWaveform()
        {
            // Wave data is built only when the player has a clip, is not in video mode and the
            // clip exposes categories. It is built from the clip's ISource. Any other case clears
            // WavData.
            if (M_Player.Clip != null && !M_Player.VideoMode)
            {
                // only waveform preview on source and record clips (no transitions, ...)
                var catInt = M_Player.Clip.As<ICategories>();
                if (null != catInt)
                {
                    var mExt = M_Player.Clip.As<IMediaExtern>();
                    GetWaveData(M_Player.Clip.As<ISource>());
                    return;
                }
            }
            WavData = null;
        }

        private void GetWaveData(IWavform wf)
        {
            // A null source returns without touching WavData, so any earlier waveform stays.
            if (null == wf)
                return;
            WavData = new Wavform2Wavedata(wf);
        }
        #endregion Properties

        #endregion

        #region Events

        /// <summary>
        /// Register to events that will be passed to Player Util.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void PlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsPlaying":
                    IsPlaying = _M_Player.IsPlaying;
                    break;
                case "Position":
                    // Positions beyond ±10,000,000 seconds count as 0, and nothing is raised if
                    // the cached value is already 0. The preview window start is the position
                    // minus half the span, clamped first up to StartPos and then down to EndPos
                    // minus the span. For example, with a span of 2 and range 0..10, position 5
                    // gives 4, 0.5 gives 0, and 9.8 gives 8. If the range is shorter than the
                    // span, the second clamp wins, so EndPos 1 gives -1.
                    if(_position != _M_Player.Position)
                    {
                        if (_M_Player.Position.Seconds < -10000000.0 || _M_Player.Position.Seconds > 10000000.0)
                        {
                            if (_position == 0.0)
                                break;
                            _position = new MTime(0.0);
                        }
                        else
                            _position = _M_Player.Position;
                        OnPropertyChanged("Position");
                        double visibleStartTime = (double)(_position - PreviewTimeSpan / 2.0);
                        if (visibleStartTime < StartPos)
                            visibleStartTime = this.StartPos;
                        if (visibleStartTime > EndPos - PreviewTimeSpan)
                            visibleStartTime = (double)(EndPos - PreviewTimeSpan);
                        PreviewPosition = visibleStartTime;
                    }
                    break;
                case "StartPos":
                    // Copying start and end runs each setter, which rescales the transport range
                    // and the visible window.
                    StartPos = _M_Player.StartPos;
                    break;
                case "EndPos":
                    EndPos = _M_Player.EndPos;
                    break;
                case "IsFullScreen":
                    OnPropertyChanged("IsFullScreen");
                    break;
                case "OriginalSize":
                    OriginalSize = _M_Player.OriginalSize;
                    break;
                // A new clip rebuilds the waveform. A VideoMode change does so only when there is
                // no waveform yet and video mode has been switched off.
                case "Clip":
                    RefreshWaveform();
                    break;
                case "VideoMode":
                    if (null == WavData && !_M_Player.VideoMode)
                    {
                        RefreshWaveform();
                    }
                    break;

                case "IsPlayable":
                    if (_M_Transport != null)
                    {
                        // Keeps the transport's playability in step with the player's.
                        _M_Transport.IsPlayable = _M_Player.IsPlayable;
                    }
                    break;

                case "IsAssetLoaded":
                    OnPropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Command executed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            try
            {
                var ci = e.CustomCommandInfo;
            }
            finally
            {
                // Set in finally, so the handle is signaled even if reading the event data throws.
                eLastCommandExecuted.Set();
            }
        }

        /// <summary>
        /// OnContentControlModelPropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnContentControlModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises each content control change under the same property name.
            OnPropertyChanged(e.PropertyName);
        }

        #endregion Events

        private string _name = "";
		/// <summary>
		/// Set by each load path: a file path, the media file name, a record display name, or
		/// empty.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set 
			{
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
			}
		}

        #region IPreviewMediaPlayerModel Members
        /// <summary>
        /// Created in the constructor and never replaced; it is null when creation failed.
        /// </summary>
        private IBasePlayerModel _M_Player;
        public IBasePlayerModel M_Player
        {
            get { return _M_Player; }
        }

        /// <summary>
        /// Protected field, so a subclass can reach the transport directly; it is null when
        /// creation failed.
        /// </summary>
        protected ITransportModel _M_Transport;
        public ITransportModel M_Transport
        {
            get { return _M_Transport; }
        }
        #endregion

        private Boolean _showDuration = false;
        /// <summary>
        /// Plain flag with a change notification; nothing in this model reads it.
        /// </summary>
        public Boolean ShowDuration
        {
            get
            {
                return _showDuration;
            }
            set
            {
                if (_showDuration != value)
                {
                    _showDuration = value;
                    OnPropertyChanged("ShowDuration");
                }
            }
        }
    }
}
