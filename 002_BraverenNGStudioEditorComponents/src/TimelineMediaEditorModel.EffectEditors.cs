/*
 * Rebuilds the effect panels of the timeline media editor for the clip being edited. RefreshEditor
 * copies the current sequence, track and source into the shared _effects object, fills the fx list
 * for the current CurEditEffect mode, binds an effect editor to it and then updates section
 * properties. The list builders work on a TimelineFxCollection, either from the clip's effects or
 * from the default corrections for the asset type. Most of them update matching items in place
 * rather than replacing the whole list. EditEffect and EditCorrectionsEffect configure an
 * IEffectModel with timing, environment and parent objects, and RefreshFxStack then gives that
 * editor only to the list items it matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Drawing;

using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.AppCommon;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents.EnhanceEffects;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        #region Private Members
        /// <summary>
        /// Does nothing until both a sequence and a current edit ID are set. The clip context is
        /// copied into _effects before the mode switch, and the switch then reads its Effects and
        /// Corrections collections.
        /// </summary>
        private void RefreshEditor()
        {
            if (_seq == null || _curEditID == null)
                return;

            RefreshTime();
            RefreshWaveform();

            _effects._ParentSequence = _seq;
            _effects._ParentTrack = _track;
            _effects._Source = _source;
            _effects._iClip = _source.As<IBaseClip>();

            switch (CurEditEffect)
            {
                case CurEditEffectType.Property:
                    // Property and Effect read the same collection with the same usage. IsProperty
                    // keeps only the entry whose property has the property-effect ID, while the
                    // Effect case keeps every other entry and lets the user delete items.
                    RebuildFxStackImpl(_effects.Effects, EffectUsage.ProperyEffect, _fxProperty, IsProperty:true);
                    break;
                case CurEditEffectType.Effect:
                    RebuildFxStackImpl(_effects.Effects, EffectUsage.ProperyEffect, _fxEffect, bCanDelete: true);
                    break;
                case CurEditEffectType.Corrections:
                    RebuildCorrections();
                    break;
                case CurEditEffectType.Color:
                    RebuildColor();
                    // Color also raises RefreshVectorColorEvent with true, but only when a handler
                    // is attached.
                    if (RefreshVectorColorEvent != null)
                    {
                        RefreshVectorColorEvent(true);
                    }
                    break;
                case CurEditEffectType.Panorama:    RebuildPanorama();    break;
                case CurEditEffectType.PanAndZoom:  RebuildPanAndZoom();  break;
                case CurEditEffectType.TransitionIn:
                case CurEditEffectType.TransitionOut:
                    // Transition modes only refresh the transition time here and clear the
                    // transition editor. RebuildEffectEditor loads the actual fade later through
                    // RebuildTransition.
                    RefreshTransitionTime(false);
                    M_TransitionEditor.TheTransition = null;
                    break;
                case CurEditEffectType.TimeRemapping:  RebuildTimeRemapping();    break;
                case CurEditEffectType.ChannelMixer:
                    // With a corrections collection on the clip, the list is built from it (and
                    // may still fall back to the default). Without one, the list gets a single
                    // virtual default channel-mixer item.
                    if (_effects.Corrections != null)
                        RebuildChannelMixerStackImpl(_effects.Corrections, _fxChannelMixer);
                    else                        
                        RebuildDefaultChannelMixer(_fxChannelMixer);
                    break;
            }
            // The editor is bound only after the list for the mode has been rebuilt, because
            // binding looks items up in that list.
            RebuildEffectEditor();

            // Must be last because it uses the RebuildFxStack properties
            UpdateSectionProperties();
        }

        /// <summary>
        /// Clears the list and rebuilds it from scratch instead of updating items in place. Each
        /// effect whose property has the channel-mixer ID is inserted at index 0, so with several
        /// matches the last one in collection order ends up first. Items are created with the Audio
        /// category whatever category was derived for the effect.
        /// </summary>
        protected void RebuildChannelMixerStackImpl(
            IEffectCollection EffectsCollection, 
            TimelineFxCollection ChannelMixerStackCollection
            )
        {
            ChannelMixerStackCollection.Clear();

            if (EffectsCollection == null) return;
          
            for (int i = 0; i < EffectsCollection.Count; i++)
            {
                IEffect oEffect = EffectsCollection[i];
                // The category is Video when any VideoType bit is set in the effect's categories,
                // otherwise Audio. The override property is then fetched for that category.
                SourceCategories oCat = ((oEffect.Categories & Braveren.PinnacleServices.Categories.VideoType) != 0) ? SourceCategories.Video : SourceCategories.Audio; // Lets hope these are mut. ex.

                IOperatorProperty overrideProperty = oEffect.GetProperty(oCat);

                if (overrideProperty != null)
                {
                    if (overrideProperty.ID.Equals(channelMixerID))
                    {
                        string displayName = GetCorrectionEffectName(overrideProperty);
                        var fxItem = new TimelineFxItem(ChannelMixerStackCollection, _source, _seq, _track, _source.As<IBaseClip>(), oEffect.ObjectId,
                                                        CommandSequence, overrideProperty.ID, EffectUsage.AdditionalEffect, SourceCategories.Audio, displayName, EffectsCollection.IsActive(i), true);
                        fxItem.IsKeyframeExpand = IsKeyframeExpand;
                        fxItem.IsExpandEnable = IsExpandEnable;
                        ChannelMixerStackCollection.Insert(0, fxItem);
                    }
                }
            }
            
            // The list was cleared above, so a count of zero means no channel mixer was found and
            // the virtual default is used instead. A null collection returns earlier, leaving the
            // list empty without this fallback.
            if (ChannelMixerStackCollection.Count == 0) //temp change. default not always will be audible. i.e. hdv
                RebuildDefaultChannelMixer(ChannelMixerStackCollection);
            return;
        }

        /// <summary>
        /// Looks up the default corrections for the asset type of _dbObj.Record. If the channel
        /// mixer is among them, the whole list is replaced by one virtual item. A missing helper
        /// service, object or record, an empty default list, or no channel mixer among the defaults
        /// returns and leaves the list as it was.
        /// </summary>
        private void RebuildDefaultChannelMixer(TimelineFxCollection FxStackCollection)
        {
            var ph = PublicInterface.Get<IEffectPropertyHelper>();
            if (ph == null)
                return;
            if (_dbObj == null || _dbObj.Record == null)
                return;
            var iopList = ph.GetDefaultCorrections(_dbObj.Record.AssetType);

            if (iopList == null || iopList.Count == 0)
                return;

            EffectUsage usage = EffectUsage.AdditionalEffect;
            IOperatorProperty iep = null;

            foreach (IOperatorProperty property in iopList)
            {
                if (property.ID.Equals(channelMixerID))
                {
                    iep = property;
                    break;
                }
            }

            if (iep == null)
                return;

            {
                // The item has a null effect object ID and uses _effectCategories, so it stands
                // for a default correction rather than an effect stored on the clip. It is flagged
                // virtual to match that.
                TimelineFxItem item = new TimelineFxItem(FxStackCollection, _source, _seq, _track, _source.As<IBaseClip>(), 
                    null, CommandSequence, iep.ID, usage, _effectCategories, GetCorrectionEffectName(iep), true, true, false, false, null, false);
                item.IsVirtual = true;
                item.IsKeyframeExpand = IsKeyframeExpand;
                item.IsExpandEnable = IsExpandEnable;
                // Clearing before the insert leaves exactly one item in the list.
                FxStackCollection.Clear();
                FxStackCollection.Insert(0, item);
            }
        }

        /// <summary>
        /// Brings the list in line with the default corrections for the asset type. Only
        /// corrections that fit the current category are kept, and existing items are reused by
        /// position instead of the list being cleared.
        /// </summary>
        private void RebuildDefaultCorrections(TimelineFxCollection FxStackCollection)
        {
            var ph = PublicInterface.Get<IEffectPropertyHelper>();
            if (ph == null)
                return;

            if (_dbObj == null || _dbObj.Record == null)
                return;
            var iopList = ph.GetDefaultCorrections(_dbObj.Record.AssetType);

            if (iopList == null || iopList.Count == 0)
                return;

            int i = 0;
            EffectUsage usage = EffectUsage.AdditionalEffect;
            // The default list is reversed in place, so the last default correction that passes
            // the filter takes position 0.
            iopList.Reverse();

            foreach (IOperatorProperty iep in iopList)
            {
                // For Video, a correction is kept when its ID is in either the video or the
                // picture correction ID list. For Audio, only the audio list counts. Any other
                // category keeps nothing and the trim below empties the list.
                if ((_effectCategories == SourceCategories.Video
                && (_videoCorrectionsOperatorIdList.Contains(iep.ID) || _pictureCorrectionsOperatorIdList.Contains(iep.ID)))
                || (_effectCategories == SourceCategories.Audio && _audioCorrectionsOperatorIdList.Contains(iep.ID)))
                {
                    // Positions past the current end get a new virtual item, and existing
                    // positions are updated in place and flagged virtual. Example: with 2 items
                    // and 3 matching defaults, items 0 and 1 are updated and a new item is
                    // inserted at 2.
                    if (i >= FxStackCollection.Count())
                    {
                        TimelineFxItem item = new TimelineFxItem(FxStackCollection, _source, _seq, _track, _source.As<IBaseClip>(), null, CommandSequence, iep.ID, usage, _effectCategories, GetCorrectionEffectName(iep), true, true, false, false, null, false);
                        item.IsVirtual = true;
                        item.IsKeyframeExpand = IsKeyframeExpand;
                        item.IsExpandEnable = IsExpandEnable;
                        FxStackCollection.Insert(i, item);
                    }
                    else
                    {
                        FxStackCollection[i].IsVirtual = true;
                        FxStackCollection[i].Update(FxStackCollection, _source, _seq, _track, _source.As<IBaseClip>(), null, CommandSequence, iep.ID, usage, _effectCategories, GetCorrectionEffectName(iep), true, true, false, false, null, false);
                    }
                    i++;
                }
            }
            {
                // Trims the leftovers. Each RemoveAt(i) shifts the rest down, so removing at the
                // same index (count − i) times drops everything from i onward. Example: with 5
                // items and i = 3, two removals at index 3 leave 3 items.
                int sizeCorrection = FxStackCollection.Count();
                for (int j = i; j < sizeCorrection; j++) FxStackCollection.RemoveAt(i); // we removve the remaining items... probaably not the most performant way to do it 
            }
        }

        /// <summary>
        /// Known correction IDs map to fixed translated names. Any other ID falls back to the name
        /// in the effect manager's editor description, or an empty string when there is no
        /// description.
        /// </summary>
        private string GetCorrectionEffectName(IOperatorProperty iop)
        {
            if (iop.ID == redEyeID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_RedEye");
            if (iop.ID == image2DID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_Image2D");
            if (iop.ID == enhanceID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_Enhance");
            if (iop.ID == channelMixerID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_ChannelMixer");
            if (iop.ID == equalizerID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_Equalizer");
            if (iop.ID == compressorID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_Compressor");
            if (iop.ID == expanderID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_Expander");
            if (iop.ID == deEsserID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_DeEsser");
            if (iop.ID == denoiseID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_Denoise");
            if (iop.ID == stabilizeID) return StringTranslator.GetString("TimelineMediaEditorModel_CorrectionEffectName_Stabilize");

            IEffectManager manager = Braveren.AppFramework.PublicInterface.Get<IEffectManager>(); 
            IOperatorEditorDescription oed = manager.GetEditorDescription(iop.ID);
            if (oed != null)
            {
                return oed.name;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Copies the current keyframe-expand and expand-enable flags onto every item in the
        /// property, corrections and effect lists, so all visible rows follow the model's setting.
        /// </summary>
        private void RefreshExpandState()
        {
            foreach (var fxItem in FxProperty)
            {
                fxItem.IsKeyframeExpand = IsKeyframeExpand;
                fxItem.IsExpandEnable = IsExpandEnable;
            }

            foreach (var fxItem in FxCorrections)
            {
                fxItem.IsKeyframeExpand = IsKeyframeExpand;
                fxItem.IsExpandEnable = IsExpandEnable;
            }

            foreach (var fxItem in FxEffect)
            {
                fxItem.IsKeyframeExpand = IsKeyframeExpand;
                fxItem.IsExpandEnable = IsExpandEnable;
            }
        }

        /// <summary>
        /// Updates the list in place to match the effect collection. It first builds the expected
        /// entries, then removes stale items for non-correction lists, then for each expected
        /// position reuses an existing item (updated and moved to that position) or inserts a new
        /// one. Reusing items keeps the objects already bound to the UI.
        /// </summary>
        protected void RebuildFxStackImpl(IEffectCollection EffectsCollection, EffectUsage usage, TimelineFxCollection FxStackCollection, bool IsProperty = false, bool IsCorrection = false, bool bCanDelete = false)
        {
            // A null collection simply empties the list.
            if (EffectsCollection == null)
            {
                FxStackCollection.Clear();
                return;
            }

            // Get the expected FxStack
            var manager = PublicInterface.Get<IEffectManager>();
            var expectedCollection = new List<Tuple<IEffect, SourceCategories, IOperatorProperty, bool>>();

            // Each expected entry is inserted at index 0, so the expected order is the reverse of
            // the collection order.
            for (int i = 0; i < EffectsCollection.Count; i++)
            {
                SourceCategories oCat = ((EffectsCollection[i].Categories & Braveren.PinnacleServices.Categories.VideoType) != 0) ? SourceCategories.Video : SourceCategories.Audio;

                // Making sure the category is what we expect
                if (EffectCategories != oCat)
                    continue;
                IOperatorProperty overrideProperty = EffectsCollection[i].GetProperty(oCat);

                if (overrideProperty == null)
                    continue;

                // With IsProperty true only the property-effect entry is expected. With IsProperty
                // false every entry except that one is expected. Entries in another category or
                // without an override property are skipped above.
                if (overrideProperty.ID == BraverenStudio.PropertyEffectID && IsProperty)
                    expectedCollection.Insert(0, new Tuple<IEffect, SourceCategories, IOperatorProperty, bool>(EffectsCollection[i], oCat, overrideProperty, EffectsCollection.IsActive(i)));
                else if (overrideProperty.ID != BraverenStudio.PropertyEffectID && !IsProperty)
                    expectedCollection.Insert(0, new Tuple<IEffect, SourceCategories, IOperatorProperty, bool>(EffectsCollection[i], oCat, overrideProperty, EffectsCollection.IsActive(i)));
            }

            // Stale items are removed only for non-correction lists. Here, an item whose object ID
            // matches no expected effect goes away.
            if (!IsCorrection)
            {
                // Remove the FxStack if no longer required
                var removedFX = FxStackCollection.Where(stack => expectedCollection.FirstOrDefault(effect => effect.Item1.ObjectId == stack.ObjectID) == null).ToList();

                foreach (var fx in removedFX)
                {
                    FxStackCollection.Remove(fx);
                }
            }
            for (int i = 0; i < expectedCollection.Count; i++)
            {
                IEffect expectedEffect = expectedCollection[i].Item1;
                SourceCategories oCat = expectedCollection[i].Item2;
                IOperatorProperty iEP = expectedCollection[i].Item3;
                bool isActive = expectedCollection[i].Item4;
                IEffectModel keyframeExpander = null;
                // The unity dot is enabled only when the effect manager has an editor description
                // for the property's ID.
                bool enableUnityDot = (manager.GetEditorDescription(iEP.ID) != null);
                bool isRequired = false;
                // Effects are labelled by their own name, while corrections use the translated
                // correction name below.
                string label = expectedEffect.Name;

                TimelineFxItem item = null;
                // Correction items are found by operator ID and other items by effect object ID,
                // because the two kinds are keyed differently.
                if (IsCorrection)
                {
                    label = GetCorrectionEffectName(iEP);
                    item = FxStackCollection.Where(stack => stack.EffectId == iEP.ID).FirstOrDefault();
                }
                else
                    item = FxStackCollection.Where(stack => stack.ObjectID == expectedEffect.ObjectId).FirstOrDefault();

                if (item == null)
                {
                    TimelineFxItem newFxItem = new TimelineFxItem(FxStackCollection, _source, _seq, _track, _source.As<IBaseClip>(), expectedEffect.ObjectId, CommandSequence, iEP.ID, usage, oCat, label, isActive, enableUnityDot,
                        bCanDelete, isRequired, keyframeExpander, false);
                    newFxItem.IsKeyframeExpand = IsKeyframeExpand;
                    newFxItem.IsExpandEnable = IsExpandEnable;

                    // because IdentityValue can be different for effects and corrections, we consider this as a locked time keyframe
                    newFxItem.IsKeyframeTimeLocked = iEP.LockTime != MTime.Unassigned;
                    // Inserting at i keeps the list in expected order. Example: with expected [B,
                    // A] and list [A], B is not found and goes in at 0, giving [B, A]; then A is
                    // found at 1 and stays.
                    FxStackCollection.Insert(i, newFxItem);
                }
                else
                {
                    item.Update(FxStackCollection, _source, _seq, _track, _source.As<IBaseClip>(), expectedEffect.ObjectId, CommandSequence, iEP.ID, usage, oCat, label, isActive, enableUnityDot,
                        bCanDelete, isRequired, keyframeExpander, false);
                    // A matched item is backed by a real effect on the clip, so any virtual flag
                    // left by the default-corrections path is cleared.
                    item.IsVirtual = false;
                    // because IdentityValue can be different for effects and corrections, we consider this as a locked time keyframe
                    item.IsKeyframeTimeLocked = iEP.LockTime != MTime.Unassigned;
                    // Move items around to correct order
                    int oldIndex = FxStackCollection.IndexOf(item);
                    // Moves the item only when it is out of place. Example: with list [A, B] and
                    // expected [B, A], at i = 0 B is found at index 1 and moved to 0.
                    if (oldIndex != i)
                        FxStackCollection.Move(oldIndex, i);
                }
            }
        }

        /// <summary>
        /// When the editor starts changing properties, the effect it edits is activated in _effects
        /// for the current category, with change notification.
        /// </summary>
        protected void EffectEditor_ChangingProperties(object sender, EventArgs e)
        {
            if (EffectEditor.TheEffect != null)
                _effects.Activate_AnyEffect(EffectCategories, EffectEditor.TheEffect, activate: true, notifyChange: true);   
        }

        /// <summary>
        /// The editor's position is relative to the clip, so adding RecIn turns it back into a
        /// timeline position. EditEffect does the reverse by subtracting _recIn.
        /// </summary>
        protected void OnEffectEditorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
                Position = (double)((sender as EffectModel).CurrentPos + RecIn);
            }
        }

        /// <summary>
        /// Supplies a preset command only while a property override is selected (the index is not
        /// -1). The command carries the source's object ID when there is a source. Otherwise
        /// e.Command is left as it was, and a missing command registry also leaves it untouched.
        /// </summary>
        protected void M_EffectEditor_EffectPresetApplying(object sender, EffectPresetApplyingEventArgs e)
        {
            if (SelectedPropertyOverridesIdx != -1)
            {
                var fact = PublicInterface.Get<ICommandRegistry>();
                if (fact == null)
                    return;
                IAdjustmentsEffectPropertyPresetCommand command = fact.CreateCommand<IAdjustmentsEffectPropertyPresetCommand>();

                if (_source != null)
                {
                    command.SourceId = _source.ObjectId;
                }
                e.Command = command;
            }
        }

        /// <summary>
        /// Starts from a default environment and takes the stereoscopic type from the source's
        /// video info at time zero. In effect-editor mode, the sequence's stereoscopic type then
        /// overrides it. Missing resolution info or no stereoscopic value leaves the earlier
        /// setting in place.
        /// </summary>
        private ConditionEnvironment GetEnviroment()
        {
            var environment = new ConditionEnvironment();
            var resolution = (_source != null) 
                ? _source.As<IResolution>() 
                : null;
            VideoSourceInfo videoSourceInfo;

            if (resolution != null && resolution.GetVideoSourceInfo(MTime.Zero, out videoSourceInfo))
            {
                if (videoSourceInfo.VideoFormat.StereoscopicType.HasValue)
                    environment.Stereoscopic = videoSourceInfo.VideoFormat.StereoscopicType.Value;
            }

            if (_seq != null)
            {
                resolution = _seq.As<IResolution>();
                VideoSourceInfo videoSourceInfoSeq;

                if (resolution != null && resolution.GetVideoSourceInfo(MTime.Zero, out videoSourceInfoSeq))
                {
                    if (IsEffectEditorMode)
                    {
                        if (videoSourceInfoSeq.VideoFormat.StereoscopicType.HasValue)
                            environment.Stereoscopic = videoSourceInfoSeq.VideoFormat.StereoscopicType.Value;
                    }
                }
            }
            return environment;
        }

        /// <summary>
        /// Sets an editor up for a real effect on the clip. It clears any virtual property, turns
        /// on extended parameters and sets duration, environment and a clip-relative position.
        /// Keyframes use the extended mode only when enableKeyframe is true. setVirtualFirst
        /// decides whether IsVirtual is cleared before or after TheEffect is assigned.
        /// </summary>
        protected void EditEffect(IEffect effect, IEffectModel EffectEditor, bool setVirtualFirst = true, bool enableKeyframe = false)
        {
            EffectEditor.VirtualProperty = null;
            EffectEditor.ExtendedParameters = true;
            EffectEditor.Duration = Duration;
            EffectEditor.Environment = GetEnviroment();
            EffectEditor.CurrentPos = _position - _recIn;
            EffectEditor.AllowKeyframes = enableKeyframe? 
                EffectModelKeyframeMode.Extended : EffectModelKeyframeMode.Disabled;
            if (setVirtualFirst)
                EffectEditor.IsVirtual = false; // Need to make sure this changes first, if we want to change the effect.

            EffectEditor.TheEffect = effect; // setting this will order the effect editor to build the UI
            if (!setVirtualFirst)
                EffectEditor.IsVirtual = false; // We set it off here so that it can make sure that the PinnacleConsumer handles this right
            EffectEditor.ParentSequence = _seq;
            EffectEditor.ParentTrack = _track;
            EffectEditor.ParentClip = _source.As<IBaseClip>();
            // Keyframe expansion is applied to the editor's bag after the effect is assigned.
            SetValuePropertyKeyframeExpand(EffectEditor.TheBag, IsKeyframeExpand);            
        }

        /// <summary>
        /// Sets an editor up for a default correction rather than a clip effect: TheEffect is null,
        /// IsVirtual is true, and VirtualProperty is the default correction whose ID equals the
        /// item's EffectId. Find returns null when there is none. A missing helper, object, item or
        /// record, or no defaults, returns without touching the editor.
        /// </summary>
        protected void EditCorrectionsEffect(TimelineFxItem item, IEffectModel EffectEditor)
        {
            var qh = PublicInterface.Get<IEffectPropertyHelper>();
            if (qh == null)
                return;
            if (_dbObj == null || item == null)
                return;

            if (_dbObj.Record == null)
                return;
            var corrections = qh.GetDefaultCorrections(_dbObj.Record.AssetType);

            if (corrections == null || corrections.Count == 0)
                return;

            // Extended parameters are turned off only for the channel mixer.
            EffectEditor.ExtendedParameters = !(item.EffectId.Equals(channelMixerID)); //do not build advanced parms for channel mixer
            EffectEditor.Duration = Duration;
            EffectEditor.Environment = GetEnviroment();
            EffectEditor.CurrentPos = _position - _recIn;
            EffectEditor.TheEffect = null; // setting this will order the effect editor to build the UI
            EffectEditor.IsVirtual = true; // We have to set this always since we are editing correction levels   
            EffectEditor.VirtualProperty = corrections.Find(iEP => iEP.ID == item.EffectId);
            EffectEditor.ParentSequence = _seq;
            EffectEditor.ParentTrack = _track;
            EffectEditor.ParentClip = _source.As<IBaseClip>();
            SetValuePropertyKeyframeExpand(EffectEditor.TheBag, IsKeyframeExpand);            
        }

        /// <summary>
        /// Uses two passes: the first detaches the editor from every item that does not match, the
        /// second attaches it to every item that does. A non-virtual editor matches on the effect
        /// object ID and a virtual one on the property's operator ID. Items from a previous
        /// selection therefore lose the editor. More than one item can match.
        /// </summary>
        protected void RefreshFxStack(TimelineFxCollection FxStackCollection, IEffectModel EffectEditor)
        {
            // All not correct fx must be cleared out
            for (int i = 0; i < FxStackCollection.Count; i++)
            {
                if ((!EffectEditor.IsVirtual && (EffectEditor.TheEffect == null || EffectEditor.TheEffect.ObjectId != FxStackCollection[i].ObjectID)) ||
                    (EffectEditor.IsVirtual && (EffectEditor.VirtualProperty == null || EffectEditor.VirtualProperty.ID != FxStackCollection[i].EffectId)))
                    FxStackCollection[i].EffectEditor = null;
            }

            // All correct fx gets their editor
            for (int i = 0; i < FxStackCollection.Count; i++)
            {
                if ((!EffectEditor.IsVirtual && EffectEditor.TheEffect != null && EffectEditor.TheEffect.ObjectId == FxStackCollection[i].ObjectID) ||
                    (EffectEditor.IsVirtual && EffectEditor.VirtualProperty != null && EffectEditor.VirtualProperty.ID == FxStackCollection[i].EffectId))
                    FxStackCollection[i].EffectEditor = EffectEditor;
            }
        }

        protected void RebuildEffectEditor_ChannelMixer()
        {
            if (EffectEditor == null)
                return;

            // The bounds check on Corrections.Count runs only for a non-negative position, because
            // of short-circuit evaluation.
            int iPosInEffectList = EffectCollectionHandler.FindCorrectionPos(_source, channelMixerID, SourceCategories.Audio);

            if (iPosInEffectList >= 0 && iPosInEffectList < _effects.Corrections.Count)
            {
                // The clip has its own channel mixer, so the initialized flag is reset and
                // InitChannelMixer runs again.
                _ChannelMixerInitialized = false;
                InitChannelMixer();
            }
            else
            {
                // Otherwise the editor is set up for the default through the first list item. With
                // an empty list a null item is passed, and EditCorrectionsEffect then returns
                // without changing the editor.
                EditCorrectionsEffect(FxChannelMixer.Count == 0 ? null : FxChannelMixer[0], ChannelMixer);
                OnPropertyChanged("AudioLevelValueProperty");
            }

            // In either branch the list items are then rebound to the ChannelMixer editor.
            RefreshFxStack(FxChannelMixer, ChannelMixer);
        }

        /// <summary>
        /// Clears the seamless-transition and fish-eye flags when the mode is not theirs. Most
        /// modes hand off to their own rebuild method and return. Property and Effect go on to the
        /// shared path below with keyframes allowed: Property uses item 0 of FxProperty, and Effect
        /// uses the selected index in FxEffect.
        /// </summary>
        protected void RebuildEffectEditor()
        {
            if (EffectEditor == null)
                return;

            IEffectCollection EffectsCollection = _effects.Effects;
            TimelineFxCollection FxStackCollection = FxProperty;
            int iFxIdx = 0;
            bool allowKeyframe = false;
            switch (_curEditEffect)
            {
                case CurEditEffectType.TransitionIn:
                case CurEditEffectType.TransitionOut:
                    break;
                default:
                    IsEditSeamlessTransition = false;
                    break;
            }
            if (_curEditEffect != CurEditEffectType.Panorama)
                IsEditFishEye = false;

            switch (_curEditEffect)
            {
                case CurEditEffectType.Property:
                    allowKeyframe = true;
                    break;
                case CurEditEffectType.Corrections:    RebuildEffectEditor_Corrections();    return;
                case CurEditEffectType.Color:          RebuildEffectEditor_Color();          return;
                case CurEditEffectType.Panorama:       RebuildEffectEditor_Panorama();       return;
                case CurEditEffectType.Effect:
                    FxStackCollection = FxEffect;
                    iFxIdx = _selectedEffectIdx;
                    allowKeyframe = true;
                    break;
                case CurEditEffectType.PanAndZoom:     RebuildEffectEditor_PanAndZoom();  RefreshPAZKeyframe();     return;
                case CurEditEffectType.TransitionIn:
                case CurEditEffectType.TransitionOut:  RebuildTransition();            return;
                case CurEditEffectType.ChannelMixer:   RebuildEffectEditor_ChannelMixer(); return;
                case CurEditEffectType.TimeRemapping:  RebuildEffectEditor_TimeRemapping(); return;
            }

            SourceCategories oCat;
            OperatorId opId;
            Int32 MatchPos;
            EffectUsage usage;

            // GetEffectIDIdx returns the operator ID, match position, usage and category of the
            // chosen item. FindOperatorPos maps those to an index in the clip's effect collection
            // on the track. A result of -1 leaves the editor unchanged.
            if (EffectsCollection != null && FxStackCollection.Count > 0 && FxStackCollection.GetEffectIDIdx(iFxIdx, out opId, out MatchPos, out usage, out oCat))
            {
                int iPosInEffectList = -1;
                iPosInEffectList = EffectCollectionHandler.FindOperatorPos(
                                                           _track,
                                                           _source.As<IBaseClip>(),
                                                           opId,
                                                           MatchPos,
                                                           oCat
                                                           );

                if (iPosInEffectList == -1)
                    return;

                EditEffect(EffectsCollection[iPosInEffectList], EffectEditor, true, allowKeyframe);
                RefreshFxStack(FxStackCollection, EffectEditor);
            }
        }


        protected void RebuildTransition()
        {
            // Both transition modes load a transition. IsEditTransIn, set with the mode, chooses
            // between the fade-in and the fade-out of the clip.
            if (CurEditEffect != CurEditEffectType.TransitionIn && CurEditEffect != CurEditEffectType.TransitionOut)
                return; // We don't do any more

            ITransition transition = null;

            // Both fades are taken from the current track using the clip's index.
            if (IsEditTransIn)
            {
                transition = _track.GetFadeIn(_clipIndex);
            }
            else
            {
                transition = _track.GetFadeOut(_clipIndex);
            }
            EditTransition(transition);
        }
        #endregion
    }
}
