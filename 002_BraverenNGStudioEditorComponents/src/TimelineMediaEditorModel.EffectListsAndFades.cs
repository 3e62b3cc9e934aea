/*
 * Handles four jobs for the clip being edited: showing the right editing tabs, filtering and
 * filling the effect library, adding effects, transitions and effect lists, and moving the fade-in
 * and fade-out points. Library taps and executes go through the Add*Impl methods with commit set,
 * and they apply the item for real. Hovering over an item fills the name and description at once
 * and restarts a 250 ms timer. When the timer fires, the same methods run with commit cleared,
 * which only simulates the item. _SimulatingAddEffect records that a simulation is pending, so a
 * later hover over nothing can cancel it. The fade methods keep _fadeIn and _fadeOut inside
 * _recIn.._recOut, send the resulting durations as sequence commands, and then refresh the bound
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using EditorV2Cmds = Braveren.PinnacleServices.EditorV2.Commands;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Source;
using Braveren.PinnacleServices.Commands.Track;
using Braveren.PinnacleServices.EditorV2;
using Braveren.PinnacleServices.PinnacleClassFactories;
using Braveren.PinnacleServices.Utility;
using Braveren.PinnacleServices.AssetDb.UEIPCS;
using Braveren.NGStudio.EditorComponents.MediaEditorUtils;
using Braveren.PinnacleServices.Objects;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Works out video and audio ability from the source clip's object type and sets tab
        /// visibility from it. It then picks the current edit tab. If a category and tab were
        /// stored for _curEditID, they are restored. Otherwise the current tab is forced to one
        /// valid for this clip type, and that choice is stored for later refreshes.
        /// </summary>
        void RefreshVisible_Clip()
        {
            IBaseClip s = _source.As<IBaseClip>();
            ObjectType t = s.ObjectType;
            // A plain Video clip counts as both video and audio. kVideoWithEffect and kStreaming
            // count as video only, Audio counts as audio only, and a Transition counts as neither.
            bool isVideo = t == ObjectType.Video || t == ObjectType.kVideoWithEffect || t == ObjectType.kNestedVideo || t == ObjectType.kStreaming || t == ObjectType.kNestedAudioMixing || t == ObjectType.kNestedVideoWithEffect;
            bool isAudio = t == ObjectType.Video || t == ObjectType.kNestedVideo || t == ObjectType.kNestedAudioMixing || t == ObjectType.Audio;
            VideoVisible = isVideo;
            AudioVisible = isAudio;
            PanAndZoomVisible = CanDisplayPanAndZoom && isVideo;
            PanoramaVisible = isVideo;
            // Time remapping is off for streaming clips, all three nested types and transitions.
            TimeRemappingEnable = (t != ObjectType.kStreaming && t != ObjectType.kNestedVideoWithEffect && t != ObjectType.kNestedVideo && t != ObjectType.kNestedAudioMixing && t != ObjectType.Transition);
            IsColorVis = (t == ObjectType.kStreaming || t == ObjectType.kVideoWithEffect || t == ObjectType.Video);
            IsCorrectionsVis = (t != ObjectType.Transition && t != ObjectType.kNestedVideo && t != ObjectType.kNestedVideoWithEffect && t != ObjectType.kNestedAudioMixing);

            // A stored state takes priority over every forcing rule below. Item1 holds the
            // category and Item2 holds the tab, and this is reached only for an ID seen before.
            if (_curEditID != null && _clipEditStateDictonary.ContainsKey(_curEditID))
            {
                _curEditEffect = _clipEditStateDictonary[_curEditID].Item2;
                // A restored transition tab edits the fade it was left on, as the setter would tell.
                if (_curEditEffect == CurEditEffectType.TransitionIn || _curEditEffect == CurEditEffectType.TransitionOut)
                    IsEditTransIn = _curEditEffect == CurEditEffectType.TransitionIn;
                EffectCategories = _clipEditStateDictonary[_curEditID].Item1;
                // The tab is written to the backing field, so the change notification has to be
                // raised by hand here and in the else branch.
                OnPropertyChanged("CurEditEffect");
            }
            else
            {
                //Category:
                if (EffectCategories == SourceCategories.Source && isVideo)
                {
                    EffectCategories = SourceCategories.Master;

                    _curEditEffect = CurEditEffectType.Property;
                }
                else if (EffectCategories == SourceCategories.Master && !isVideo && isAudio)
                {
                    EffectCategories = SourceCategories.Source;

                    _curEditEffect = CurEditEffectType.ChannelMixer;
                }
                else if (_curEditEffect == CurEditEffectType.TimeRemapping && TimeRemappingEnable == false)
                {
                    // The fallback tab follows the category: Master gives Property and Source
                    // gives ChannelMixer.
                    _curEditEffect = EffectCategories == SourceCategories.Master
                                         ? CurEditEffectType.Property
                                         : CurEditEffectType.ChannelMixer;
                }
                else if (t == ObjectType.Transition)
                {
                    // A transition keeps the TransitionIn, TransitionOut or Effect tab, falls back
                    // to Effect otherwise, and always uses the Source category.
                    if (_curEditEffect != CurEditEffectType.TransitionIn &&
                        _curEditEffect != CurEditEffectType.Effect && _curEditEffect != CurEditEffectType.TransitionOut)
                    {
                        _curEditEffect = CurEditEffectType.Effect;
                    }

                    EffectCategories = SourceCategories.Source;
                }
                else if (IsColorVis == false && _curEditEffect == CurEditEffectType.Color)
                {
                    // If the Color tab is open where it is hidden, an audio-capable clip in Source
                    // goes to ChannelMixer. Every other case goes to Property.
                    if (EffectCategories == SourceCategories.Source && isAudio)
                        _curEditEffect = CurEditEffectType.ChannelMixer;
                    else
                        _curEditEffect = CurEditEffectType.Property;
                }
                else if (IsCorrectionsVis == false && _curEditEffect == CurEditEffectType.Corrections)
                {
                    // The Corrections tab uses the same fallback as Color.
                    if (EffectCategories == SourceCategories.Source && isAudio)
                        _curEditEffect = CurEditEffectType.ChannelMixer;
                    else
                        _curEditEffect = CurEditEffectType.Property;
                }
                else if (_curEditEffect == CurEditEffectType.TransitionIn || _curEditEffect == CurEditEffectType.TransitionOut)
                {
                    // Fade tabs are not kept for a clip that has no stored state. They fall back
                    // like the Color and Corrections tabs.
                    if (EffectCategories == SourceCategories.Source && isAudio)
                        _curEditEffect = CurEditEffectType.ChannelMixer;
                    else
                        _curEditEffect = CurEditEffectType.Property;
                }



                OnPropertyChanged("CurEditEffect");
                // Storing the chosen state here means the next refresh for the same ID takes the
                // restore branch. That branch guards this Add against a duplicate key.
                if (_curEditID != null)
                    _clipEditStateDictonary.Add(_curEditID, new Tuple<SourceCategories, CurEditEffectType>(EffectCategories, CurEditEffect));
            }

            // These visibilities are set after the tab choice and do not depend on it.
            IsPropertyVis = t != ObjectType.Transition;
            IsChannelMixerVis = t != ObjectType.Transition;
            IsEffectVis = true;

            // The video scope is only kept open while the Color tab is current.
            if (_isShowVideoScope && _curEditEffect != CurEditEffectType.Color)
            {
                IsShowVideoScope = false;
            }

            OnPropertyChanged("IsAudioGridShow");
        }

        /// <summary>
        /// Combines a media-kind flag with a category flag. For example, the effect editor in
        /// Master gives eVideoEffect | eMasterEffect, and the Property tab in Source gives
        /// eVideoAndAudioEffect | eSourceEffect.
        /// </summary>
        void SetEffectLibFilter()
        {
            if (M_EffectLib != null)
            {
                M_EffectLib.CurrentViewFilter.EffectFlags = (((IsEffectEditorMode || IsTransitionInMode || IsTransitionOutMode) ? DbEffectTypeFlags.eVideoEffect : DbEffectTypeFlags.eVideoAndAudioEffect) // video or video and audio fx
                                                            | ((EffectCategories == SourceCategories.Master) ? DbEffectTypeFlags.eMasterEffect : DbEffectTypeFlags.eSourceEffect));   // master ( video ) or source ( audio ) fx

                OnPropertyChanged("ShowEffectLibrary");
            }
        }

        /// <summary>
        /// Turns a library object into an operator id and a preset id. A sub-record is resolved
        /// through its super record, and the first entry of its SubIdPath becomes the preset. The
        /// preset is 0 for a plain effect record or an empty path. When no effect record can be
        /// found, nothing is added. dbo is dereferenced without a check, so it must not be null.
        /// </summary>
        void AddEffectImpl(IDbObject dbo, bool bCommit)
        {
            int subID = 0;
            DbRecord s = dbo.Record;
            DbFxRecord r = s as DbFxRecord;
            if (r == null)
            {
                DbSubRecord sr = s as DbSubRecord;
                if (sr != null)
                {
                    r = sr.SuperRecord as DbFxRecord;
                    if (sr.SubIdPath.Length > 0) {
                        subID = sr.SubIdPath[0];
                    }
                }
            }
            if (r != null)
            {
                OperatorId id = new OperatorId(r.EngineGuid, r.EffectGuid, r.UIGuid);

                AddEffectImpl(id, subID, bCommit);
            }
        }

        void AddEffectImpl(OperatorId effectId, int presetid, bool bCommit)
        {
            // A cleared commit flag marks a pending simulation. OnHoverTimerUp reads this flag to
            // decide whether to cancel.
            _SimulatingAddEffect = (!bCommit);

            if (bCommit)
            {
                // A real add in the effect editor rebuilds the category list and clears the
                // library filter. In every other mode it closes the quick-effects panel instead.
                if (IsEffectEditorMode == true)
                {
                    RebuildFxCategories();
                    SetFXLibraryFilter(null);
                }
                else
                    ShowingQuickEffects = false;
            }

            // This flag is set for previews as well as real adds.
            _UserInvokedAddEffect = true;
            AddEffect(effectId, presetid, bCommit);
        }

        void AddEffect(OperatorId effectId, int presetid, bool bCommit)
        {
            // The Effect tab and both fade tabs add through Add_Effect. Every other tab adds a
            // source effect.
            if (_curEditEffect == CurEditEffectType.Effect || _curEditEffect == CurEditEffectType.TransitionIn || _curEditEffect == CurEditEffectType.TransitionOut)
            {
                _effects.Add_Effect(effectId, presetid, bCommit);
            }
            else
            {
                _effects.Add_SourceEffect(effectId, presetid, bCommit);
            }
        }

        void AddTransitionImpl(IDbObject dbo, bool bCommit)
        {
            // Unlike the effect path, a null object or a record with an empty guid is ignored
            // here. The simulation flag is only touched once an effect record has been resolved.
            if (dbo == null || dbo.Record.Guid == Guid.Empty)
                return;


            int subID = 0;
            DbRecord s = dbo.Record;
            DbFxRecord r = s as DbFxRecord;
            if (r == null)
            {
                DbSubRecord sr = s as DbSubRecord;
                if (sr != null)
                {
                    r = sr.SuperRecord as DbFxRecord;
                    if (sr.SubIdPath.Length > 0) {
                        subID = sr.SubIdPath[0];
                    }
                }
            }
            if (r != null)
            {
                OperatorId id = new OperatorId(r.EngineGuid, r.EffectGuid, r.UIGuid);
                _SimulatingAddEffect = (!bCommit);

                if (bCommit)
                {                    
                    // On a real add, the category list is rebuilt only when a fade tab is open.
                    // Otherwise the quick-effects panel is closed.
                    if(_curEditEffect == CurEditEffectType.TransitionIn ||
                       _curEditEffect == CurEditEffectType.TransitionOut)
                    {
                        RebuildFxCategories();
                        SetFXLibraryFilter(null);
                    }
                    else
                        ShowingQuickEffects = false;
                }

                AddTransition(id, subID, bCommit);
            }
        }

        void AddEffectListImpl(IDbObject dbo, bool bCommit)
        {
            // An effect list is identified only by its record guid and carries no preset id.
            if (dbo == null || dbo.Record.Guid == Guid.Empty)
                return;

            _SimulatingAddEffect = (!bCommit);
            if (bCommit)
            {
                if (IsEffectEditorMode == true)
                {
                    RebuildFxCategories();
                    SetFXLibraryFilter(null);
                }
                else
                    ShowingQuickEffects = false;
            }

            _UserInvokedAddEffect = true;
            AddEffectList(dbo.Record.Guid, bCommit);
        }

        protected void AddEffectList(Guid dbEffectListGuid, bool bCommit)
        {
            _effects.Add_EffectList(dbEffectListGuid, bCommit);
        }

        protected void AddTransition(OperatorId effectId, int presetid, bool bCommit)
        {
            // The duration stays at its default when no project settings panel is registered. The
            // fade direction follows IsEditTransIn.
            MTime duration = default(MTime);
            IProjectSettingsInspectorControlPanelModel panel = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            if(panel != null)
                duration = (MTime)(double)panel.DefaultTransitionsDuration;
            TransitionType type = IsEditTransIn ? TransitionType.FadeIn : TransitionType.FadeOut;
            InvokeTransitionApply(type, effectId, presetid, duration, bCommit);
        }

        /// <summary>
        /// Builds a set-transition command for the stored track and clip indices and aligns the
        /// default duration to the frame length. It simulates rather than applies when commit is
        /// cleared. Any exception from running the command is caught and ignored, and a missing
        /// registry or command makes this return without doing anything.
        /// </summary>
        void InvokeTransitionApply(TransitionType type, OperatorId effectId, int presetid, MTime defaultDuration, bool bCommit)
        {
            if (_cmdRegistry == null)
                return;

            ISequenceSetTransitionCommand cmd = _cmdRegistry.CreateCommand<ISequenceSetTransitionCommand>();
            if (cmd == null)
                return;

            uint trackIndex = (uint)_trackIndex, objectIndex = (uint)_clipIndex;
            cmd.EngGuid = effectId.Engine;
            cmd.FxGuid = effectId.Operator;
            cmd.UiGuid = effectId.UI;
            cmd.PresetID = presetid;            
            cmd.ObjectIndex = objectIndex;
            cmd.TrackIndex = trackIndex;
            cmd.Type = type;
            cmd.DefaultDuration = defaultDuration.Aligned(FrameLength);
            cmd.Simulate = (!bCommit);
            cmd.SetEditMode(SequenceEditMode.kTransition);
            cmd.SetSequence(_seq.ObjectId);

            try
            {
                CommandSequence.Execute(cmd);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the displayed name and description and then tries to fill them from the current
        /// category. In the effect editor it searches FxCategoriesList, on a fade tab it searches
        /// FxTransitionsList, and in any other mode it leaves them empty. Each entry is a list
        /// holding the name at index 0 and an optional description at index 1.
        /// </summary>
        void ResetEffectDescription()
        {
            CurretEffectName = string.Empty;
            CurretEffectDescription = string.Empty;

            ArrayList categoriesList = null;
            if (IsEffectEditorMode == true) categoriesList = FxCategoriesList;
            else if (_curEditEffect == CurEditEffectType.TransitionIn ||
                _curEditEffect == CurEditEffectType.TransitionOut) categoriesList = FxTransitionsList;
            else
                return;

            // An empty category leaves both texts cleared.
            if (!string.IsNullOrEmpty(_CurrentCategory))
            {
                if (categoriesList != null)
                {
                    foreach (ArrayList cat in categoriesList)
                    {
                        if (cat[0] as string == _CurrentCategory)
                        {
                            CurretEffectName = cat[0] as string;
                            if (cat.Count > 1) CurretEffectDescription = cat[1] as string;
                            return;
                        }
                    }
                }

                // This is reached when no list entry matched or the list was null. The
                // effect-compositions entry keeps its description at index 3, not at index 1.
                if (FxCategoriesMyEffectCompositions != null &&
                    (FxCategoriesMyEffectCompositions[0] as string == _CurrentCategory))
                {
                    CurretEffectName = FxCategoriesMyEffectCompositions[0] as string;
                    if (FxCategoriesMyEffectCompositions.Count > 3)
                    {
                        CurretEffectDescription = FxCategoriesMyEffectCompositions[3] as string;
                    }
                }

            }
        }

        void EffectLibrary_SelectionModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void EffectsLibrary_BrowserItemExecute(object sender, BrowserItemExecuteEventArgs e)
        {
            // Stopping the timer keeps a pending hover preview from firing after the real add.
            if (_hoverTimer != null)
            {
                _hoverTimer.Stop();
            }

            // The executedPlayRecords should only have one item inside.
            if (ShowEffectLibrary == true)
            {
                // Only a single executed object is handled. With zero or several objects, nothing
                // happens.
                if (e.ExecutedDbObjects.Count == 1)
                {
                    IDbObject dbo = e.ExecutedDbObjects[0];
                    if (dbo != null)
                    {
                        if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter"))
                        {
                            AddEffectImpl(dbo, true);
                        }
                        else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Transition"))
                        {
                            AddTransitionImpl(dbo, true);
                        }
                        else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
                        {
                            AddEffectListImpl(dbo, true);
                        }
                    }
                }
            }
        }

        void EffectsLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A HoverRecord of UInt32.MaxValue means nothing is hovered. In that case the
            // description is left as it is and the timer is not restarted.
            if (e.PropertyName == "HoverRecord")
            {
                IMediaLibraryModel _lib = sender as IMediaLibraryModel;

                uint eRecord = _lib.HoverRecord;
                if (eRecord != UInt32.MaxValue)
                {
                    IDbObject dbo = _lib.GetDbObject(eRecord);
                    // Filters and transitions take their name and description from the effect
                    // manager's operator description. When the record or the description cannot be
                    // found, the category text from ResetEffectDescription is used instead.
                    if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter")
                        || dbo.Record.AssetType == AssetDbHelper.GetTypeId("Transition"))
                    {
                        DbRecord s = dbo.Record;
                        DbFxRecord r = s as DbFxRecord;
                        if (r == null)
                        {
                            DbSubRecord sr = s as DbSubRecord;
                            if (sr != null)
                            {
                                r = sr.SuperRecord as DbFxRecord;
                            }
                        }
                        bool UseDbValue = false;
                        if (r != null)
                        {
                            OperatorId opid = new OperatorId(r.EngineGuid, r.EffectGuid, r.UIGuid);
                            IEffectManager effMgr = PublicInterface.Get<IEffectManager>();
                            if(effMgr != null)
                            {
                                IOperatorTypeDescription opDesc = ((IOperatorBaseManager)effMgr).GetOperatorTypeDescription(opid);
                                if(opDesc != null)
                                {
                                    CurretEffectName = opDesc.name;
                                    CurretEffectDescription = opDesc.description;
                                    UseDbValue = true;
                                }
                            }
                        }


                        if (UseDbValue == false) ResetEffectDescription();

                        // The hovered library is saved so the timer tick can read its hover record
                        // again.
                        _hoverLibrary = _lib;

                        if (_hoverTimer == null)
                        {
                            // The timer is created once on the application dispatcher, and every
                            // later hover reuses it.
                            _hoverTimer = new DispatcherTimer(DispatcherPriority.Send, System.Windows.Application.Current.Dispatcher);
                            _hoverTimer.Interval = new TimeSpan(TimeSpan.TicksPerMillisecond * 250);
                            _hoverTimer.Tick += OnHoverTimerUp;
                        }

                        // Stopping before starting restarts the full 250 ms interval, so each new
                        // hover pushes the preview back. The preview runs only once the pointer
                        // rests on an item.
                        _hoverTimer.Stop();
                        _hoverTimer.Start();
                    }
                    else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
                    {
                        CurretEffectName = dbo.Record.DisplayName;

                        // The description is built from the record comment, then a created label
                        // with the short date, and then, if there are any, an effects label with
                        // the names joined by ", ". For example, names A, B and C give "A, B, C".
                        string desc = dbo.Record.Comment + "\r";
                        desc += System.Windows.Application.Current.Resources["MediaEditor.EffectComposition.Created"]
                                + dbo.Record.ModificationTime.ToShortDateString();

                        List<string> effs = EffectCompositionModel.EffectNamesFromDBItem(dbo.Record.Guid);
                        if (effs != null && effs.Count > 0)
                        {
                            desc += "\r";
                            desc += System.Windows.Application.Current.Resources["MediaEditor.EffectComposition.Effects"];
                            for(int i=0; i<effs.Count-1; i++)
                                desc += effs[i] + ", ";
                            desc += effs[effs.Count-1];
                        }
                        CurretEffectDescription = desc;

                        _hoverLibrary = _lib;

                        if (_hoverTimer == null)
                        {
                            _hoverTimer = new DispatcherTimer(DispatcherPriority.Send, System.Windows.Application.Current.Dispatcher);
                            _hoverTimer.Interval = new TimeSpan(TimeSpan.TicksPerMillisecond * 250);
                            _hoverTimer.Tick += OnHoverTimerUp;
                        }

                        _hoverTimer.Stop();
                        _hoverTimer.Start();
                    }
                    else
                    {
                        ResetEffectDescription();
                    }
                }
            }
        }

        /// <summary>
        /// Fires once per hover pause, because it stops itself. It reads the hover record at tick
        /// time rather than the one that started the timer, and it simulates adding that item. If
        /// nothing is hovered or the type matches none of the three asset types, a pending
        /// simulation is cancelled instead.
        /// </summary>
        void OnHoverTimerUp(object sender, EventArgs e)
        {
            _hoverTimer.Stop();

            bool canceled = true;

            if (_hoverLibrary != null && _hoverLibrary.HoverRecord != UInt32.MaxValue)
            {
                IDbObject dbo = _hoverLibrary.GetDbObject(_hoverLibrary.HoverRecord);

                if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter"))
                {
                    AddEffectImpl(dbo, false);
                    canceled = false;
                }
                else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Transition"))
                {
                    AddTransitionImpl(dbo, false);
                    canceled = false;
                }
                else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
                {
                    AddEffectListImpl(dbo, false);
                    canceled = false;
                }
            }

            // The saved library is cleared on every tick, so a later tick without a new hover does
            // nothing but the cancel check.
            _hoverLibrary = null;

            if (canceled)
            {
                if (_SimulatingAddEffect == true)
                {
                    CommandSequence.CancelSimulation(); // User has hovered someplace other than on a media item, so we are not simulating anything. Cancel the prev simulation.
                    _SimulatingAddEffect = false;
                }
            }
        }
        void EffectsLibrary_BrowserItemTapped(object sender, BrowserItemTappedEventArgs e)
        {
            // Handles a tap the same way as the execute handler, but for a single tapped object.
            if (_hoverTimer != null)
            {
                _hoverTimer.Stop();
            }


            if (ShowEffectLibrary == true)
            {
                IDbObject dbo = e.TappedDbObject;
                if (dbo != null)
                {
                    if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter"))
                    {
                        AddEffectImpl(dbo, true);
                    }
                    else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Transition"))
                    {
                        AddTransitionImpl(dbo, true);
                    }
                    else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
                    {
                        AddEffectListImpl(dbo, true);
                    }
                }
            }
        }

        /// <summary>
        /// A fade tab lists Transition assets. Every other tab lists Filter assets and appends the
        /// user's effect-compositions category. The Master category gives master effects and any
        /// other category gives source effects.
        /// </summary>
        public void RebuildFxCategories()
        {
            if (_curEditEffect == CurEditEffectType.TransitionIn || _curEditEffect == CurEditEffectType.TransitionOut)
            {
                uint tid = AssetDbHelper.GetTypeId("Transition");
                Categories = FxCategoriesCollection.GetCategories(_effectCategories == SourceCategories.Master ? DbEffectTypeFlags.eMasterEffect : DbEffectTypeFlags.eSourceEffect, tid, SelectCategoryCommand, FxTransitionsList, this.FxTransitionsAddon);
            }
            else
            {
                uint fid = AssetDbHelper.GetTypeId("Filter");
                FxCategoriesCollection cats = FxCategoriesCollection.GetCategories(_effectCategories == SourceCategories.Master ? DbEffectTypeFlags.eMasterEffect : DbEffectTypeFlags.eSourceEffect, fid, SelectCategoryCommand, FxCategoriesList, this.FxCategoriesAddon);
                cats.AddMyEffectCompositionsCategory(this.FxCategoriesMyEffectCompositions);
                Categories = cats;
            }
        }        

        void OnChannelMixerIsActiveChanged(object sender, EventArgs e)
        {
            // Runs the channel mixer add first and then rebuilds the mixer stack from the current
            // corrections.
            AddChannelMixer(null, null, true);
            RebuildChannelMixerStackImpl(_effects.Corrections, _fxChannelMixer);
        }   

        void ExecuteSeek(object parameter)
        {
            double time_offset = 0;
            if (parameter is string)
            {
                time_offset = Convert.ToDouble(parameter as string);
            }
            else
                return;
            if (CurEditEffect == CurEditEffectType.TransitionIn || CurEditEffect == CurEditEffectType.TransitionOut)
            {
                if (IsEditTransIn)
                {
                    UpdateFadeIn((MTime)(time_offset + _recIn), false);
                }
                else
                {
                    UpdateFadeOut((MTime)(_recOut - time_offset - _fadeIn), false);
                }
            }
        }

        /// <summary>
        /// The position is the offset from the mark-in, moved onto the record timeline: offset +
        /// _recIn - _markIn.
        /// </summary>
        void ExecuteMarkSeek(object parameter)
        {
            double time_offset = 0;
            if (parameter is string)
            {
                time_offset = Convert.ToDouble(parameter as string);
            }
            else
                return;
            SetPosition(time_offset + _recIn - _markIn);
        }

        /// <summary>
        /// Sends a new fade duration for the source clip. Unlike InvokeTransitionApply, it looks up
        /// the clip's track and index in the sequence and returns quietly when the clip is not
        /// found. bChanging turns the command into a simulation, so drag steps preview and a final
        /// call with false commits. Exceptions from running the command are not caught here.
        /// </summary>
        void InvokeTransitionUpdate(TransitionType type, MTime duration, bool bChanging)
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (registry == null)
                return;

            ISequenceSetTransitionDurationCommand cmd = registry.CreateCommand<ISequenceSetTransitionDurationCommand>();
            if (cmd == null)
                return;

            uint trackIndex, clipIndex;
            if (!_seq.GetTrackAndIndex(_source.ObjectId, out trackIndex, out clipIndex))
                return;
            cmd.ObjectIndex = clipIndex;
            cmd.TrackIndex = trackIndex;
            cmd.Type = type;
            cmd.Duration = duration;
            cmd.Simulate = bChanging;
            cmd.SetEditMode(SequenceEditMode.kTransition);
            cmd.SetSequence(_seq.ObjectId);
            CommandSequence.Execute(cmd);
        }

        /// <summary>
        /// start is an absolute time. It is clamped to at least _recIn and then to at most
        /// _fadeOut, so _fadeOut wins if the two cross. It is aligned to the frame and stored, and
        /// start - _recIn is sent as the fade-in length. For example, with _recIn 2 and _fadeOut 8,
        /// a start of 1 gives length 0 and a start of 10 gives length 6.
        /// </summary>
        public void UpdateFadeIn(MTime start, bool bChanging)
        {
            start = (MTime)Math.Max((double)start, _recIn);
            start = (MTime)Math.Min((double)start, _fadeOut);
            start.Align(FrameLength);
            _fadeIn = (double)start;

            InvokeTransitionUpdate(TransitionType.FadeIn, start - (MTime)_recIn, bChanging);

            UpdateSectionProperties();
        }

        /// <summary>
        /// The end is _fadeIn plus duration. It is clamped to at most _recOut and then to at least
        /// _fadeIn, so _fadeIn wins if the two cross. _recOut - end is sent as the fade-out length.
        /// For example, with _fadeIn 3 and _recOut 10, a duration of 5 gives an end of 8 and a
        /// length of 2, and a duration of 9 gives an end of 10 and a length of 0.
        /// </summary>
        public void UpdateFadeOut(MTime duration, bool bChanging)
        {
            MTime end = (MTime)_fadeIn + duration;
            end = (MTime)Math.Min((double)end, _recOut);
            end = (MTime)Math.Max((double)end, _fadeIn);
            end.Align(FrameLength);
            _fadeOut = (double)end;

            InvokeTransitionUpdate(TransitionType.FadeOut, (MTime)_recOut - end, bChanging);
            UpdateSectionProperties();
        }

        /// <summary>
        /// Raises change notifications for every bound section, fade and effect property after a
        /// fade moves. Transition-layout properties are added only while a fade tab is open.
        /// </summary>
        private void UpdateSectionProperties()
        {
            OnPropertyChanged("RecIn");
            OnPropertyChanged("RecOut");
            OnPropertyChanged("Duration");
            OnPropertyChanged("MarkIn");
            OnPropertyChanged("IntroStartTime");
            OnPropertyChanged("IntroDuration");
            OnPropertyChanged("EmphasisStartTime");
            OnPropertyChanged("EmphasisDuration");
            OnPropertyChanged("ExtroStartTime");
            OnPropertyChanged("ExtroDuration");
            OnPropertyChanged("FrameRate");

            OnPropertyChanged("TransitionDuration");
            
            OnPropertyChanged("OpacityFadeIn");
            OnPropertyChanged("OpacityFadeOut");
            OnPropertyChanged("AdjustFadeIn");
            OnPropertyChanged("AdjustFadeOut");

            OnPropertyChanged("EffectsActive");
            OnPropertyChanged("HasEffect");

            if (CurEditEffect == CurEditEffectType.TransitionIn || CurEditEffect == CurEditEffectType.TransitionOut)
            {
                UpdateTransitionProperties();
            }
        }

        /// <summary>
        /// Refreshes the bindings of the transition layout view: the clip before, the clip after,
        /// the transition itself and its alignment.
        /// </summary>
        private void UpdateTransitionProperties()
        {
            OnPropertyChanged("TransitionPreClipDuration");
            OnPropertyChanged("TransitionPreClipRecIn");
            OnPropertyChanged("TransitionPreClipRecOut");
            OnPropertyChanged("TransitionPreClipTransitionStartTime");
            OnPropertyChanged("TransitionPreClipStillStartOrEndMoment");
            OnPropertyChanged("TransitionThumbDuration");
            OnPropertyChanged("TransitionDuration");
            OnPropertyChanged("TransitionIn");
            OnPropertyChanged("TransitionOut");
            OnPropertyChanged("TransitionNextClipDuration");
            OnPropertyChanged("TransitionNextClipRecIn");
            OnPropertyChanged("TransitionNextClipRecOut");
            OnPropertyChanged("TransitionNextClipTransitionEndTime");
            OnPropertyChanged("TransitionNextClipStillStartOrEndMoment");
            OnPropertyChanged("TransitionCTDuration");
            OnPropertyChanged("TransitionCTIn");
            OnPropertyChanged("CurrentTransitionAlignmentIndex");
            OnPropertyChanged("IsAlignmentComboBoxEnable");
            OnPropertyChanged("IsOverlap");
        }    
    }    
}
