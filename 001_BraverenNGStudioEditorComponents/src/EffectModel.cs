/*
 * Binds one effect to an editor, reads its property set (cached per effect object version) and
 * turns parameter, keyframe and preset edits into commands run through CommandSequence. Assigning
 * TheEffect runs Init, restores the expanded states saved for that effect's ObjectId, and checks
 * whether any parameter can be keyframed; clearing it runs Deinit. An edit takes one of several
 * paths. Virtual models raise VirtualPropertyChanged. A model with no track commands the effect
 * directly. On a track with virtual source categories, the change goes to the master effect and
 * then to the matching effect on each child track and clip. Otherwise the bound effect gets its
 * own command, after the real clip effect when the clip has an extern collection. Initialize
 * attaches the property bag's query handlers and Shutdown detaches them, so the two must be called
 * as a pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Windows; 
using System.Windows.Input; 
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents.EnhanceEffects;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Base class for all effects editor models. Exposes what is generic for all effect editor models.
    /// </summary>
    public class EffectModel : EffectPropertyModel, IEffectModel
    {
        #region Private variables
        /// <summary>
        /// Passed to Init together with the current property; changing it while an effect is bound
        /// re-runs Init straight away.
        /// </summary>
        private int _EditorDescriptorID = 0;
        /// <summary>
        /// Passed to Init as the extended-parameters flag; changing it does not re-initialize, so
        /// it takes effect on the next Init.
        /// </summary>
        private bool _ExtendedParameters = false;
        /// <summary>
        /// Enabled turns on the keyframe scans in TheEffect and TheEffectProperty; Extended is
        /// instead passed to Init as its last argument.
        /// </summary>
        private EffectModelKeyframeMode _AllowKeyframes;

        //is this keyframing being done by the Import Plugin - a very special case
        private bool _syncKeyframes = true;

        //Feature enabled will tell us if the user can use the following features
        private IPixieHelper _isFeatureEnabled;

        /// <summary>
        /// The ObjectVersion of the effect when _iEP was last fetched; TheEffectProperty compares
        /// against it to decide whether the cached property is stale.
        /// </summary>
        private ChangeCount _EffectObjectVersion;
        /// <summary>
        /// Recomputed by the TheEffect setter and set true as soon as one parameter supports an
        /// interpolation type other than none; it is one of the gates of CanEnableKeyframes.
        /// </summary>
        private bool _EffectHasKeyframableParameters = false;
        #endregion

        #region Public Properties

        /// <summary>
        /// Every command built in this class goes through this sequence after TryLockContext with a
        /// zero argument, so it must be assigned before any edit reaches the model.
        /// </summary>
        public ICommandSequence CommandSequence { get; set; }

        /// <summary>
        /// Expanded states are keyed by effect ObjectId. Switching away from an effect and back
        /// restores which groups were open: they are saved before iE changes and reapplied after
        /// Init.
        /// </summary>
        protected Dictionary<ID, IList<bool>> _expandedStates = new Dictionary<ID,IList<bool>>();

        public EffectModel()
        {
            // FrameLength becomes KeySnapTolerance on interpolation commands, so keys snap with
            // zero tolerance until the host assigns a real length.
            FrameLength = MTime.Zero;
        }

        public string Description
        {
            get { return "Effect Editor Model"; }
        }




        /// <summary>
        /// Deinitializes model.
        /// </summary>
        /// <remarks>No <see cref="MVCInfo"/> state can be assumed at this point.</remarks>
        public override bool Shutdown()
        {

            // Initialize attached these handlers only when the bag was non-null, so the same guard
            // keeps detaching symmetric.
            if (_EffectPropertyBag != null)
            {
                _EffectPropertyBag.QueryCustomUI -= OnQueryCustomUI;
                _EffectPropertyBag.QueryAuto -= OnQueryAuto;
                _EffectPropertyBag.QueryStabilize -= OnQueryStabilize;
                _EffectPropertyBag.QueryCustomUIModeless -= OnQueryCustomUIModeless;
                _EffectPropertyBag.QueryActivateTool -= OnActivateTool;
            }

            // Since we don't hold a reference to the IOperatorManager it is all ready to be released
            TheEffect = null;

            // The effect is released first: clearing TheEffect saves expanded states and runs
            // Deinit while base state still exists, and only then is the base torn down.
            base.Shutdown();
            return true;
        }

        /// <summary>
        /// The bag is read only after base.Initialize has run, and the handlers are attached only
        /// if the bag is non-null at that point.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            // If base class initialization fails, we must trigger failure
            base.Initialize(info);

            if (_EffectPropertyBag != null)
            {
                // Each bag query is re-raised as this model's own event with the model as sender,
                // so views subscribe to the model rather than to the bag.
                _EffectPropertyBag.QueryCustomUI += OnQueryCustomUI;
                _EffectPropertyBag.QueryAuto += OnQueryAuto;
                _EffectPropertyBag.QueryStabilize += OnQueryStabilize;
                _EffectPropertyBag.QueryCustomUIModeless += OnQueryCustomUIModeless;
                _EffectPropertyBag.QueryActivateTool += OnActivateTool;
            }
        }

        /// <summary>
        /// Copied onto the direct interpolation command and onto parameter commands; the setter
        /// raises no change notification.
        /// </summary>
        public bool SyncKeyframes
        {
            get
            {
                return _syncKeyframes;
            }
            set
            {
                if (_syncKeyframes != value)
                {
                    _syncKeyframes = value;
                }
            }
        }

        public int EditorDescriptorID
        {
            get
            {
                return _EditorDescriptorID;
            }
            set
            {
                if (_EditorDescriptorID != value)
                {
                    _EditorDescriptorID = value;

                    if (TheEffect != null)
                    {
                        // Re-initializes against the current property. On failure, clearing
                        // TheEffect goes through its setter, which saves expanded states and runs
                        // Deinit.
                        if (!Init(TheEffectProperty, EditorDescriptorID, ExtendedParameters, AllowKeyframes == EffectModelKeyframeMode.Extended))
                        {
                            TheEffect = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Video whenever the Video flag is present, otherwise Audio even if no audio flag
        /// is set, and None without an effect. For example, Video|Audio gives Video and an
        /// audio-only effect gives Audio.
        /// </summary>
        public SourceCategories EffectCategory
        {
            get
            {
                if (TheEffect != null)
                {
                    if ((TheEffect.Categories & SourceCategories.Video) != SourceCategories.Video)
                    { return SourceCategories.Audio; }
                    return SourceCategories.Video;
                }

                return SourceCategories.None;
            }
        }

        /// <summary>
        /// Plain storage; the value is read only when Init runs from EditorDescriptorID,
        /// VirtualProperty or TheEffect.
        /// </summary>
        public bool ExtendedParameters
        {
            get
            {
                return _ExtendedParameters;
            }
            set
            {
                _ExtendedParameters = value;
            }
        }

        /// <summary>
        /// CanEnableKeyframes depends on this mode, so both names are notified on a change.
        /// </summary>
        public EffectModelKeyframeMode AllowKeyframes
        {
            get
            {
                return _AllowKeyframes;
            }
            set
            {
                if (_AllowKeyframes != value)
                {
                    _AllowKeyframes = value;

                    OnPropertyChanged("AllowKeyframes");
                    OnPropertyChanged("CanEnableKeyframes");
                }
            }
        }

        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                // The helper is looked up on the first read and cached; the null-coalescing
                // assignment stores it and returns it in one step.
                return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>());
            }
        }

        /// <summary>
        /// All three conditions must hold. The cheap field checks run first, so the feature helper
        /// is fetched only when the mode is Enabled and a keyframable parameter exists. The feature
        /// is looked up by the enum member's name as a string.
        /// </summary>
        public bool CanEnableKeyframes
        {
            get
            {
                if (_AllowKeyframes != EffectModelKeyframeMode.Enabled)
                { return false; }
                if (!_EffectHasKeyframableParameters)
                { return false; }
                if (!IsFeatureEnabled[PixieFeatureenum.kFeature_AnimKey.ToString()])
                { return false; }

                return true;
            }
        }

        #region Virtual Effects

        private bool _isVirtual;
        /// <summary>
        /// Chosen before TheEffect is assigned, because the TheEffect setter branches on it and
        /// edits on a virtual model go to VirtualPropertyChanged instead of to commands.
        /// </summary>
        public bool IsVirtual
        {
            get { return _isVirtual; }
            set
            {
                if (_isVirtual != value)
                {
                    _isVirtual = value;
                    OnPropertyChanged("IsVirtual");
                }
            }
        }

        IOperatorProperty _virtualProperty;
        /// <summary>
        /// Initializes the editor from the given property with keyframe extension off. If Init
        /// fails, the nested assignment of null clears the field and raises the notification
        /// itself, and the outer call returns without raising it a second time.
        /// </summary>
        public IOperatorProperty VirtualProperty
        {
            get { return _virtualProperty; }
            set
            {
                // Casting one side to object forces reference comparison, so assigning a different
                // but equal property instance still re-initializes.
                if ((object)_virtualProperty != value)
                {
                    _virtualProperty = value;
                    if (null != _virtualProperty)
                    {
                        if (!Init(_virtualProperty, EditorDescriptorID, ExtendedParameters, false))
                        {
                            VirtualProperty = null;
                            return;
                        }
                        SetOperatorExpandedStates();
                    }
                    OnPropertyChanged("VirtualProperty");
                }
            }
        }

        #endregion

        /// <summary>
        /// Backing field of TheEffect; interface inequality in the setter compares references.
        /// </summary>
        IEffect iE = null;
        /// <summary>
        /// Assigning a new effect resets the cached property and the keyframable flag before Init.
        /// Reassigning the same effect only refreshes displayed values.
        /// </summary>
        public IEffect TheEffect
        {
            get
            {
                return (iE);
            }
            set
            {
                if (iE != value)
                {
                    // This must run before iE changes, because the states are filed under the
                    // outgoing effect's ObjectId.
                    GetOperatorExpandedStates();
                    iE = value;
                    // Dropping the cache forces the next TheEffectProperty read to fetch from the
                    // new effect even if its ObjectVersion equals the stored one.
                    _iEP = null;
                    _EffectHasKeyframableParameters = false;

                    if (iE != null)
                    {
                        // A virtual model was already initialized through VirtualProperty, so only
                        // the values are refreshed here.
                        if (_isVirtual)
                        {
                            // VIRTUAL EFFECTS
                            UpdateValues();
                        }
                        else if (!Init(TheEffectProperty, EditorDescriptorID, ExtendedParameters, (AllowKeyframes == EffectModelKeyframeMode.Extended)))
                        {
                            // The nested assignment of null runs Deinit and raises the
                            // CanEnableKeyframes notification, so this frame returns early.
                            TheEffect = null;
                            return;
                        }

                        SetOperatorExpandedStates();

                        // _iEP was refilled by the TheEffectProperty read inside Init or
                        // UpdateValues, and the scan stops at the first parameter that supports
                        // interpolation.
                        if (_AllowKeyframes == EffectModelKeyframeMode.Enabled)
                        {
                            //check whether any of the effect parameters supports keyframing
                            foreach (IParameter param in _iEP.Parameters)
                            {
                                if (param.SupportedInterpolationTypes != InterpolationTypes.eInterp_None)
                                {
                                    _EffectHasKeyframableParameters = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Deinit();
                    }
                }
                else { UpdateValues(); }
                  
                // Raised on both the change and the same-effect path, because keyframability may
                // differ after a new effect or an updated property.
                OnPropertyChanged("CanEnableKeyframes");

            }
        }
        /// <summary>
        /// Asks the effect for an editor description through its IAccessProperty interface, for the
        /// effect's own category. It yields null when there is no effect or the interface is not
        /// supported.
        /// </summary>
        protected override IOperatorEditorDescription GetAlternateEditorDescription()
        {
            if (null == iE) return null;
            IAccessProperty accessProperty = iE.As<IAccessProperty>();
            if (null == accessProperty) return null;
            return accessProperty.GetEditorDescription(EffectCategory);
        }

        /// <summary>
        /// The cached property of iE, valid while _EffectObjectVersion matches; several commands
        /// read its Duration directly, so a TheEffectProperty read must have filled it first.
        /// </summary>
        private IOperatorProperty _iEP = null;

        bool _KeyframesEnabled = false;
        /// <summary>
        /// When the UI sets this, an enable or disable keyframe command is sent for every parameter
        /// at the bag's current position. The TheEffectProperty getter instead updates the field
        /// directly, which raises the notification but sends no command.
        /// </summary>
        public bool KeyframesEnabled
        {
            get
            {
                return _KeyframesEnabled;
            }
            set
            {
                if (_KeyframesEnabled != value)
                {
                    _KeyframesEnabled = value;
                    OnPropertyChanged("KeyframesEnabled");

                    //force an enable/disable of key framing - a strange case where the blur effect does not send proper commands
                    //and some user interaction is not setup to send commands so something needs to do it
                    if (_EffectPropertyBag != null && _iEP != null && _iEP.Parameters != null && _iEP.Parameters.Count > 0)
                    {
                        // The action follows the new value. For example, turning keyframes on for
                        // parameters with IDs 5, 7 and 9 sends Enable_Keyframe with the array {5,
                        // 7, 9}.
                        OperatorParameterAction Action = value ? OperatorParameterAction.eUserPropActn_Enable_Keyframe : OperatorParameterAction.eUserPropActn_Disable_Keyframe;

                        int[] modifiedParamsID = new int[_iEP.Parameters.Count];
                        for (int i = 0; i < _iEP.Parameters.Count; i++)
                        {
                            modifiedParamsID[i] = _iEP.Parameters[i].ID;
                        }

                        OnEffectParametersChanged2(Action, _EffectPropertyBag.CurrentPos, modifiedParamsID);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the cached _iEP without refetching, so it reflects the property as of the last
        /// TheEffectProperty read.
        /// </summary>
        public bool AnyParameterKeyframeEnabled
        {
            get
            {
                if (_iEP == null || _iEP.Parameters == null || _iEP.Parameters.Count == 0)
                {
                    return false;
                }

                foreach (IParameter param in _iEP.Parameters)
                {
                    if (param.KeyframesEnabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The duration is cached here so it can be applied to each freshly fetched property; it
        /// starts Unassigned until the host sets it.
        /// </summary>
        MTime _Duration = MTime.Unassigned;


        /// <summary>
        /// Gets the effect's property object, whether the effect is real or virtual.
        /// Does not cache keyframing data.
        /// </summary>
        public IOperatorProperty TheEffectProperty
        {
            get
            {
                // With no effect bound, the keyframe flag is cleared, with notification, before
                // returning null, so bindings do not keep showing keyframes.
                if (iE == null)
                {
                    if (_KeyframesEnabled)
                    {
                        _KeyframesEnabled = false;
                        OnPropertyChanged("KeyframesEnabled");
                    }
                    return null;
                }

                // This is a cache hit: the same ObjectVersion and an existing property skip
                // GetProperty and the keyframe scan.
                if (iE.ObjectVersion.Equals(_EffectObjectVersion) && _iEP != null)
                {
                    return _iEP;
                }

                // The fresh property gets the cached duration, so duration-relative data on it
                // matches what Duration last set.
                _iEP = iE.GetProperty(EffectCategory);
                _iEP.Duration = _Duration;
                _EffectObjectVersion = iE.ObjectVersion;

                // KeyframesEnabled becomes true only if some parameter has keyframing switched on
                // and at least one keyframe. A parameter with keyframing on but an empty list does
                // not count.
                if (_AllowKeyframes == EffectModelKeyframeMode.Enabled)
                {          
                    //display blurb of some sort if this is actually a keyframing clip therefore readonly
                    bool keyframingEnabled = false;
                    IList<Keyframe> keyframeList;
                    foreach (IParameter param in _iEP.Parameters)
                    {
                        if (param.KeyframesEnabled)
                        {
                            keyframeList = param.Keyframes;
                            if (keyframeList != null && keyframeList.Count > 0)
                            {
                                keyframingEnabled = true;
                                break;
                            }
                        }
                    }
                    if (_KeyframesEnabled != keyframingEnabled)
                    {
                        _KeyframesEnabled = keyframingEnabled;
                        OnPropertyChanged("KeyframesEnabled");
                    }
                }

                return _iEP;
            }
            set
            {
                if (iE == null)
                    return;

                // The preset selection is reset before the whole property is replaced, since the
                // new values no longer match any preset.
                ResetCurrentPreset();

                ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();
                // The command may be null, in which case nothing is sent. The cache is not touched
                // here; it refreshes once iE.ObjectVersion differs.
                IEffectPropertySetCommand command = Registry.CreateCommand<IEffectPropertySetCommand>();

                if (command != null)
                {
                    command.EffectId = iE.ObjectId;
                    command.Simulate = false;

                    //This effect command does not like to have the MTime Duration set on the command.  
                    //It uses the duration on the properties as well so let's go with that one.
                    command.EffectDuration = _iEP.Duration;
                    
                    command.SetNewProp(value);
                                    
                    // If the context cannot be locked the command is dropped without an error, and
                    // the same holds for every TryLockContext call in this class.
                    if (CommandSequence.TryLockContext(command, 0))
                    {
                        CommandSequence.Execute(command);
                    }

                }
            }
        }

        /// <summary>
        /// Gets or sets the duration on the effect properties, which are the data relevant to the effect, mostly keyframed parameters
        /// </summary>
        public MTime Duration
        {
            get
            {
                return _Duration;
            }
            // The value is always cached, and it is pushed onto the current property only when one
            // is cached; otherwise the next fetch in TheEffectProperty applies it.
            set
            {
                //in case of the planar bug where editor components are not created
                //with values set from Pinnacle, a value of Unassigned MTime is passed here at 
                //times; and that is not a desirable result so I did the check
                if (_iEP != null)
                {
                    _iEP.Duration = value;   //our current effect bean
                    _Duration = value;
                }
                else
                {    //cache the duration, so that when the Ieffectproperty is set with the value, i
                    _Duration = value;
                }
                    
            }
        }

        /// <summary>
        /// Gets or sets frame length if clips.
        /// </summary>
        public MTime FrameLength { get; set; }

        /// <summary>
        /// Gets or sets the effects parent sequence.
        /// </summary>
        public ISequence ParentSequence { get; set; }

        /// <summary>
        /// Gets or set the effects parent track.
        /// </summary>
        public ITrack ParentTrack { get; set; }

        /// <summary>
        /// Gets or sets the effects parent clip.
        /// </summary>
        public IBaseClip ParentClip { get; set; }

        protected bool _DisableResetPresetOnParamChange = false;
        /// <summary>
        /// When true, parameter edits keep the current preset selection. The preset reset in the
        /// TheEffectProperty setter ignores this flag.
        /// </summary>
        public bool DisableResetPresetOnParamChange
        {
            get { return _DisableResetPresetOnParamChange; }
            set { _DisableResetPresetOnParamChange = value; }
        }

        #endregion


        bool _PanoramaUpdate = false;
        public bool PanoramaUpdate
        {
            get { return _PanoramaUpdate; }
            set { _PanoramaUpdate = value; }
        }

        #region Public Methods

        #region Update preset custom view when changing a parameter in the other view.



        /// <summary>
        /// Raises a change for the name "UpdatePreset", which has no backing property here, so
        /// listeners bound to that name refresh.
        /// </summary>
        public void NotifyUpdatePreset()
        {
            OnPropertyChanged("UpdatePreset");
        }
        #endregion

        /// <summary>
        /// Finds TheEffect in the parent clip's effect collection by ObjectId and returns its
        /// index, or -1 when the track or clip is missing or there is no match. For example, an
        /// effect third in the list returns 2.
        /// </summary>
        private int GetEffectPos()
        {
            if (ParentTrack == null || ParentClip == null)
                return -1;

            uint ClipIndex = ParentTrack.GetClipIndex(ParentClip.ObjectId);
            IEffectCollection EffectCol = ParentTrack.GetClipEffects(ClipIndex);

            if (EffectCol != null)
            {
                for (int i = 0; i < EffectCol.Count; i++)
                {
                    if (EffectCol[i].ObjectId == TheEffect.ObjectId)
                        return i;
                }
            }

            return -1; //not found...
        }

        /// <summary>
        /// Locates the effect on a child track and clip that corresponds to the master's position.
        /// A negative index means the effect lives in the correction storage, tried first, or else
        /// in the property-override storage. A non-negative index selects from the child's extern
        /// effects. Duration comes from the child clip, and on failure stays PInfinity with a null
        /// effect.
        /// </summary>
        private bool GetExternEffect(uint trackIndex, uint clipIndex, int effectIndex, out IEffect effect, out MTime duration)
        {
            duration = MTime.PInfinity;
            effect = null;
            if (ParentSequence == null)
                return false;

            ITrack track = ParentSequence.GetTrack(trackIndex);
            if (track == null)
                return false;

            if (effectIndex < 0)
            {
                // the storage is a correction OR a property override
                if (GetCorrections(track, clipIndex, out effect))
                {
                    duration = track.GetDuration(clipIndex);
                    return true;
                }
                if (GetPropertyOverrides(track, clipIndex, out effect))
                {
                    duration = track.GetDuration(clipIndex);
                    return true;
                }

                return false;
            }
            else // effectIndex >= 0
            {
                // the storage is an effect!
                IEffectCollection EffectCol = track.GetClipExternEffects(clipIndex);
                if (EffectCol != null && effectIndex < EffectCol.Count)
                {
                    duration = track.GetDuration(clipIndex);
                    effect = EffectCol[effectIndex];
                    return true;
                }
            } // else // effectIndex >= 0

            return false;
        }

        /// <summary>
        /// Matches the correction whose Video property ID equals the cached _iEP's ID. An inactive
        /// match is switched active through the handler before it is returned, so a lookup can
        /// change the clip.
        /// </summary>
        private bool GetCorrections(ITrack track, uint clipIndex, out IEffect effect)
        {
            effect = null;
            if (track == null)
                return false;

            IBaseClip clip = track.GetClip(clipIndex);
            ISource source = clip == null ? null : clip.As<ISource>();
            IEffectCollection EffectCol = EffectCollectionHandler.GetCollection(source, EffectUsage.Correction);

            if (EffectCol != null)
            {
                for (int i = 0; i < EffectCol.Count; i++)
                {
                    IOperatorProperty prop = EffectCol[i].GetProperty(SourceCategories.Video);
                    if (prop != null && prop.ID == _iEP.ID)
                    {
                        effect = EffectCol[i];

                        if (!EffectCol.IsActive(i))
                            EffectCollectionHandler.SetEffectActive(source, i, true, EffectUsage.Correction, CommandSequence, true);

                        return true;
                    }
                } // for i    
            }

            return false;
        }

        /// <summary>
        /// Same search and activation as GetCorrections, but in the property-override storage.
        /// </summary>
        private bool GetPropertyOverrides(ITrack track, uint clipIndex, out IEffect effect)
        {
            effect = null;
            if (track == null)
                return false;

            IBaseClip clip = track.GetClip(clipIndex);
            ISource source = clip == null ? null : clip.As<ISource>();
            IEffectCollection EffectCol = EffectCollectionHandler.GetCollection(source, EffectUsage.PropertyOverride);

            if (EffectCol != null)
            {
                for (int i = 0; i < EffectCol.Count; i++)
                {
                    // This only happens when the performing the custom UI because some other effects when added are squeezed into property overrides storage ?!?!?!?!?!?! 
                    // but they do not have video categories...
                    IOperatorProperty prop = EffectCol[i].GetProperty(SourceCategories.Video);
                    if (prop != null && prop.ID == _iEP.ID)
                    {
                        effect = EffectCol[i];

                        if (!EffectCol.IsActive(i))
                            EffectCollectionHandler.SetEffectActive(source, i, true, EffectUsage.PropertyOverride, CommandSequence, true);

                        return true;
                    }
                } // for i    
            }

            return false;
        }

        /// <summary>
        /// Applies the actions to the master effect first, then to each child clip of the virtual
        /// track. The master's index from GetEffectPos is reused as the child index, so -1 routes
        /// children to their correction or override storage.
        /// </summary>
        private void SetExternEffectParameters(OperatorInterpolationAction[] actions, bool commit)
        {
            if (actions.Length == 0 || ParentSequence == null || ParentTrack == null || ParentClip == null)
                return;

            if (!DisableResetPresetOnParamChange)
            {
                ResetCurrentPreset();
            }
            // Listeners are told before any command is built, and this happens once for the master
            // and all of its children.
            OnChangingProperties();

            // first set on the master
            EffectParametersCommand(actions, TheEffect, _iEP.Duration, commit);
                             
            // then on the children
            
            // get the effect pos in the master
            int pos = GetEffectPos();

            // The track and clip indexes of the master feed CreateVirtualTrackClipLists, which
            // returns the child lists.
            uint trackIndex = ParentSequence.GetTrackIndex(ParentTrack);
            uint clipIndex = ParentTrack.GetClipIndex(ParentClip.ObjectId);

            IEffect effect;
            IList<uint> ChildTracks;
            IList<uint> ChildClips;

           
            // The two output lists are parallel: entry k of ChildTracks and entry k of ChildClips
            // name one child clip. A child without a matching effect is skipped.
            if (EffectCollectionHandler.CreateVirtualTrackClipLists(ParentSequence, trackIndex, clipIndex, out ChildTracks, out ChildClips))
            {
                for (int k = 0; k < ChildTracks.Count; k++)
                {
                    if (GetExternEffect(ChildTracks[k], ChildClips[k], pos, out effect, out MTime duration))
                        EffectParametersCommand(actions, effect, duration, commit);
                }
            }
        }

        /// <summary>
        /// Helper function for Extern and real events
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="effect"></param>
        /// <param name="duration"></param>
        private void EffectParametersCommand(OperatorInterpolationAction[] actions, IEffect effect, MTime duration, bool commit)
        {
            // Builds one interpolation command for the given effect. A commit runs synchronously.
            // A non-commit is marked Simulate and queued with ExecuteAsync. Unlike the direct path
            // in OnEffectParametersChanged, SyncKeyframes is not copied onto this command.
            ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();

            IEffectInterpolationCommand command = Registry.CreateCommand<IEffectInterpolationCommand>();

            command.EffectId = effect.ObjectId;
            command.SetActions(actions);
            command.KeySnapTolerance = FrameLength;
            command.Simulate = !commit;
            command.EffectDuration = duration;

            if (CommandSequence.TryLockContext(command, 0))
            {
                if (commit)
                {
                    CommandSequence.Execute(command);
                }
                else
                {
                    CommandSequence.ExecuteAsync(command, null, null);
                }
            }
        }


        /// <summary>
        /// Helper function for non-extern interpolation events 
        /// </summary>
        /// <param name="effectIndex"></param>
        /// <param name="clipIndex"></param>
        /// <param name="effect"></param>
        /// <returns></returns>
        private bool GetRealEfffect(int effectIndex, uint clipIndex, out IEffect effect)
        {
            effect = null;
            if (effectIndex < 0)
                return false;

            IEffectCollection EffectCol = ParentTrack.GetClipEffects(clipIndex);
            if (effectIndex < EffectCol.Count)
            {
                effect = EffectCol[effectIndex];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns TheEffect's index in the clip's all-effects list minus the number of extern
        /// effects, giving its place after them. For example, with 2 extern effects and a match at
        /// index 3 the result is 1. Both collections must exist, and a result below zero is treated
        /// as not found by callers.
        /// </summary>
        private int GetAllEffectPos()
        {
            if (ParentTrack == null || ParentClip == null)
                return -1;

            uint ClipIndex = ParentTrack.GetClipIndex(ParentClip.ObjectId);
            IEffectCollection EffectCol = ParentTrack.GetClipAllEffects(ClipIndex);
            IEffectCollection EffectExtCol = ParentTrack.GetClipExternEffects(ClipIndex);

            if (EffectCol != null && EffectExtCol != null)
            {
                for (int i = 0; i < EffectCol.Count; i++)
                {
                    if (EffectCol[i].ObjectId == TheEffect.ObjectId)
                        return i - EffectExtCol.Count;
                }
            }

            return -1; //not found...
        }

        /// <summary>
        /// Sends the actions to the real effect at the offset GetAllEffectPos finds, using the
        /// master's cached duration.
        /// </summary>
        private void SetEffectParameters(OperatorInterpolationAction[] actions, bool commit)
        {
            if (actions.Length == 0 || ParentSequence == null || ParentTrack == null || ParentClip == null)
                return;

            if (!DisableResetPresetOnParamChange)
            {
                ResetCurrentPreset();
            }
            OnChangingProperties();

            int pos = GetAllEffectPos();

            if (pos >= 0)
            {

                uint ClipIndex = ParentTrack.GetClipIndex(ParentClip.ObjectId);
                IEffect Effect;
                if (GetRealEfffect(pos, ClipIndex, out Effect))
                {
                    EffectParametersCommand(actions, Effect, _iEP.Duration, commit);
                }
            }
        }


        /// <summary>
        /// Used when the model has no parent track: it resets the preset, notifies, and commands iE
        /// directly with the cached duration.
        /// </summary>
        private void ClipEffectParameters(OperatorInterpolationAction[] actions, bool commit)
        {
            if (actions.Length == 0)
                return;

            if (!DisableResetPresetOnParamChange)
            {
                ResetCurrentPreset();
            }
            OnChangingProperties();

            ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();

            IEffectInterpolationCommand command = Registry.CreateCommand<IEffectInterpolationCommand>();

            command.EffectId = iE.ObjectId;
            command.SetActions(actions);
            command.KeySnapTolerance = FrameLength;
            command.Simulate = !commit;
            command.EffectDuration = _iEP.Duration;

            ExecuteCommand(command, commit);
        }


        /// <summary>
        /// Commit runs synchronously; otherwise the command is queued asynchronously. A failed lock
        /// drops it.
        /// </summary>
        private void ExecuteCommand(ICommand command, bool commit)
        {
            if (CommandSequence.TryLockContext(command, 0))
            {
                if (commit)
                {
                    CommandSequence.Execute(command);
                }
                else
                {
                    CommandSequence.ExecuteAsync(command, null, null);
                }
            }
        }

        /// <summary>
        /// Routes a parameter edit. Virtual models raise VirtualPropertyChanged with no preset
        /// name. A model without a track uses ClipEffectParameters. A virtual track fans out and
        /// stops. A clip with extern effects first commands the real effect and then continues.
        /// Every non-virtual path with a track ends with a command on iE.
        /// </summary>
        protected override void OnEffectParametersChanged(OperatorInterpolationAction[] actions, bool commit)
        {
            if (IsVirtual)
            {
                // Virtual Effect
                if (null != VirtualPropertyChanged)
                    VirtualPropertyChanged(null, actions, commit);
            }
            else
            {
                // A missing track with real actions takes the clip-only path before the stricter
                // guard below would return.
                if (actions.Length > 0 && ParentTrack == null)
                {
                    ClipEffectParameters(actions, commit);

                    return;
                }

                if (actions.Length == 0 || ParentSequence == null || ParentTrack == null || ParentClip == null)
                    return;

                uint trackIndex = ParentSequence.GetTrackIndex(ParentTrack);
                uint clipIndex = ParentTrack.GetClipIndex(ParentClip.ObjectId);

                // A track whose source categories are virtual is handled entirely by the
                // master-and-children path, so the direct command below is skipped.
                if (EffectCollectionHandler.IsTrackSourceCategoriesVirtual(ParentSequence, trackIndex))
                {
                    SetExternEffectParameters(actions, commit);
                    return;
                }
                else if (ParentTrack.GetClipExternEffects(clipIndex) != null)
                {
                    // The method continues after this call, so the bound effect also gets its own
                    // command below, and the preset reset and ChangingProperties run a second
                    // time.
                    SetEffectParameters(actions, commit);
                }

                if (!DisableResetPresetOnParamChange)
                {
                    ResetCurrentPreset();
                }
                OnChangingProperties();

                ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();

                IEffectInterpolationCommand command = Registry.CreateCommand<IEffectInterpolationCommand>();

                command.EffectId = iE.ObjectId;
                command.SetActions(actions);
                command.KeySnapTolerance = FrameLength;
                command.Simulate = !commit;
                // Only this direct interpolation path carries SyncKeyframes.
                command.SyncKeyframes = _syncKeyframes;
                command.EffectDuration = _iEP.Duration;

                if (CommandSequence.TryLockContext(command, 0))
                {
                    if (commit)
                    {
                        CommandSequence.Execute(command);
                    }
                    else
                    {
                        CommandSequence.ExecuteAsync(command, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one parameter action, such as keyframe enable or disable, to the listed
        /// parameter IDs of iE. The position is set only for Enable_Keyframe, so a new key lands at
        /// cur_pos. The command is always executed synchronously when the lock succeeds.
        /// </summary>
        protected override void OnEffectParametersChanged2(OperatorParameterAction action, MTime cur_pos, int[] parameter_ids)
        {
            if (!DisableResetPresetOnParamChange)
            {
                ResetCurrentPreset();
            }
            OnChangingProperties();

            ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();
            IEffectPropertyParameterCommand command = Registry.CreateCommand<IEffectPropertyParameterCommand>();

            if (command != null)
            {
                command.EffectId = this.iE.ObjectId;
                command.SetAction(action);
                command.SetParameterIDs(parameter_ids);
                command.EffectDuration = this._iEP.Duration;
                command.SyncKeyframes = _syncKeyframes;
                if (action == OperatorParameterAction.eUserPropActn_Enable_Keyframe)
                {
                    command.SetPosition(cur_pos);
                }
                
                if (CommandSequence.TryLockContext(command, 0))
                {
                    CommandSequence.Execute(command);
                }
            }
        }

        /// <summary>
        /// Routes a preset change. Virtual models raise VirtualPropertyChanged with commit true and
        /// no actions. A virtual track applies the preset to the master and children and stops. A
        /// clip with extern effects applies it to the real effect first and then to iE. A null name
        /// sends nothing.
        /// </summary>
        protected override void OnEffectPresetChanged(string PresetName)
        {
            if (IsVirtual)
            {
                // Virtual Effect
                if (null != VirtualPropertyChanged)
                    VirtualPropertyChanged(PresetName, null, true);
            }
            else
            {
                if (ParentTrack != null)
                {
                    uint trackIdx = ParentSequence.GetTrackIndex(ParentTrack);
                    uint clipIdx = ParentTrack.GetClipIndex(ParentClip.ObjectId);

                    if (EffectCollectionHandler.IsTrackSourceCategoriesVirtual(ParentSequence, trackIdx))
                    {
                        SetExternEffectPreset(PresetName);   // it is a virtual track!
                        return;
                    }
                    else if (ParentTrack.GetClipExternEffects(clipIdx) != null)
                        SetRealEffectPreset(PresetName);     // it is a real clip!                 
                }

                if (PresetName != null)
                {
                    OnChangingProperties();

                    // A subscriber of EffectPresetApplying can put its own command in
                    // args.Command, and that command is used instead of a newly created one.
                    EffectPresetApplyingEventArgs args = new EffectPresetApplyingEventArgs();
                    OnEffectPresetApplying(args);

                    ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();
                    IEffectPropertyPresetCommand command = (args.Command != null) ? args.Command : Registry.CreateCommand<IEffectPropertyPresetCommand>();

                    if (command != null)
                    {
                        command.EffectId = iE.ObjectId;
                        command.EffectDuration = _iEP.Duration;
                        String PresetToSet = null;
                        // The translated no-preset entry maps to a null name, the translated
                        // default entry maps to _Defaultpresetname, and any other name is sent as
                        // given. For example, choosing the default entry applies
                        // _Defaultpresetname rather than the display text.
                        if (PresetName != StringTranslator.GetString("Effect_NoPreset"))
                        {
                            if (PresetName != StringTranslator.GetString("Effect_Default"))
                            {
                                PresetToSet = PresetName;
                            }
                            else
                            {
                                PresetToSet = _Defaultpresetname;
                            }
                        }

                        command.SetPresetName(PresetToSet);

                        if (CommandSequence.TryLockContext(command, 0))
                        {
                            CommandSequence.Execute(command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the real effect at the GetAllEffectPos offset and applies the preset to it with
        /// the master's cached duration. The caller then goes on to apply it to iE as well.
        /// </summary>
        private void SetRealEffectPreset(string PresetName)
        {
            if (PresetName != null)
            {
                OnChangingProperties();
                int pos = GetAllEffectPos();

                if (pos >= 0)
                {
                    uint ClipIndex = ParentTrack.GetClipIndex(ParentClip.ObjectId);
                    IEffect Effect;
                    if (GetRealEfffect(pos, ClipIndex, out Effect))
                    {
                        EffectPresetCommand(PresetName, Effect, _iEP.Duration);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the preset to the master effect, then to the child effect at the same position
        /// on each clip from CreateVirtualTrackClipLists, each with its own clip duration.
        /// </summary>
        private void SetExternEffectPreset(string PresetName)
        {
            if (PresetName != null)
            {
                //get the master effect pos
                int pos = GetEffectPos();

                uint trackIdx = ParentSequence.GetTrackIndex(ParentTrack);
                uint clipIdx = ParentTrack.GetClipIndex(ParentClip.ObjectId);

                OnChangingProperties();

                EffectPresetCommand(PresetName, TheEffect, _iEP.Duration);
                                                               
                IEffect effect;
                IList<uint> ChildTracks;
                IList<uint> ChildClips;

                if (EffectCollectionHandler.CreateVirtualTrackClipLists(ParentSequence, trackIdx, clipIdx, out ChildTracks, out ChildClips))
                {
                    for (int k = 0; k < ChildTracks.Count; k++)
                    {
                        if (GetExternEffect(ChildTracks[k], ChildClips[k], pos, out effect, out MTime duration))
                            EffectPresetCommand(PresetName, effect, duration);
                    }
                }
            }
        }

        /// <summary>
        /// Same name mapping as OnEffectPresetChanged, applied to an arbitrary effect.
        /// EffectPresetApplying is raised once per target, so a handler can supply a command for
        /// each.
        /// </summary>
        private void EffectPresetCommand(string PresetName, IEffect effect, MTime duration)
        {
            if (PresetName != null)
            {
                EffectPresetApplyingEventArgs args = new EffectPresetApplyingEventArgs();
                OnEffectPresetApplying(args);

                ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();
                IEffectPropertyPresetCommand command = (args.Command != null) ? args.Command : Registry.CreateCommand<IEffectPropertyPresetCommand>();

                if (command != null)
                {
                    command.EffectId = effect.ObjectId;
                    command.EffectDuration = duration;
                    String PresetToSet = null;
                    if (PresetName != StringTranslator.GetString("Effect_NoPreset"))
                    {
                        if (PresetName != StringTranslator.GetString("Effect_Default"))
                        {
                            PresetToSet = PresetName;
                        }
                        else
                        {
                            PresetToSet = _Defaultpresetname;
                        }
                    }

                    command.SetPresetName(PresetToSet);

                    if (CommandSequence.TryLockContext(command, 0))
                    {
                        CommandSequence.Execute(command);
                    }
                }
            }
        }

        #region Magic to allow special effects to perform better using custom ui updates
        public void UpdateValues()
        {
            // Reads TheEffectProperty twice; the second read hits the cache unless the object
            // version changed in between.
            if (TheEffect != null && TheEffectProperty != null)
            {
                UpdateValues(TheEffectProperty);
            }
        }
        #endregion Magic to allow special effects to perform better using custom ui updates

        /// <summary>
        /// Sends one parameter action for every parameter of a freshly fetched property over all of
        /// the effect's categories, with the position always set. The duration still comes from the
        /// cached _iEP, so that cache must be filled.
        /// </summary>
        public void SetEffectLockTime(OperatorParameterAction action, MTime cur_pos)
        {
            ICommandRegistry Registry = PublicInterface.Get<ICommandRegistry>();
            IEffectPropertyParameterCommand command = Registry.CreateCommand<IEffectPropertyParameterCommand>();

            if (command != null && iE != null)
            {
                IOperatorProperty effect_param = iE.GetProperty(iE.Categories);
                List<int> ids = new List<int>();
                foreach (IParameter param in effect_param.Parameters)
                {
                    ids.Add(param.ID);
                }

                command.EffectId = iE.ObjectId;
                command.SetAction(action);
                command.SetParameterIDs(ids.ToArray());
                command.EffectDuration = this._iEP.Duration;
                command.SyncKeyframes = _syncKeyframes;
                command.SetPosition(cur_pos);
                if (CommandSequence.TryLockContext(command, 0))
                {
                    CommandSequence.Execute(command);
                }
            }
        }




        #endregion

        #region Events
        /// <summary>
        /// QueryCustomUI event.
        /// </summary>
        public event EventHandler QueryCustomUI;
        /// <summary>
        /// Re-raised with this model as sender and fresh arguments, so subscribers see the model
        /// rather than the bag.
        /// </summary>
        void OnQueryCustomUI(object sender, EventArgs e)
        {
            if (QueryCustomUI != null)
            {
                QueryCustomUI(this, new EventArgs());
            }
        }
        /// <summary>
        /// QueryAuto event.
        /// </summary>
        public event EventHandler QueryAuto;
        void OnQueryAuto(object sender, EventArgs e)
        {
            if (QueryAuto != null)
            {
                QueryAuto(this, new EventArgs());
            }
        }
        /// <summary>
        /// QueryStabilize event.
        /// </summary>
        public event EventHandler QueryStabilize;
        void OnQueryStabilize(object sender, EventArgs e)
        {
            if (QueryStabilize != null)
            {
                QueryStabilize(this, new EventArgs());
            }
        }

        /// <summary>
        /// QueryCustomUIModeless event.
        /// </summary>
        public event EventHandler QueryCustomUIModeless;
        void OnQueryCustomUIModeless(object sender, EventArgs e)
        {
            if (QueryCustomUIModeless != null)
            {
                QueryCustomUIModeless(this, new EventArgs());
            }
        }

        /// <summary>
        /// QueryTool event.  Not to be confused with a public interface.
        /// </summary>
        public event EventHandler QueryActivateTool;
        /// <summary>
        /// Unlike the other query relays, this one forwards the bag's sender and arguments
        /// unchanged.
        /// </summary>
        void OnActivateTool(object sender, EventArgs e)
        {
            if (QueryActivateTool != null)
            {
                QueryActivateTool(sender, e);
            }
        }

        /// <summary>A colour control asks for an area of the preview to be picked.</summary>
        public event EffectColorSelectAreaEventHandler EffectColorSelectArea
        {
            // These accessors subscribe directly on the bag, so they require _EffectPropertyBag to
            // exist; on a null bag they throw NullReferenceException.
            add { _EffectPropertyBag.EffectColorSelectArea += value; }
            remove { _EffectPropertyBag.EffectColorSelectArea -= value; }
        }

        /// <summary>A white-balance control asks for a point of the preview to be picked.</summary>
        public event EffectColorBasicWhiteBalanceEventHandler EffectColorBasicWhiteBalance
        {
            add { _EffectPropertyBag.EffectColorBasicWhiteBalance += value; }
            remove { _EffectPropertyBag.EffectColorBasicWhiteBalance -= value; }
        }

        /// <summary>An HSL control asks for an adjustment in the preview.</summary>
        public event ColorHSLAdjustEventHandler ColorHSLAdjust
        {
            add { _EffectPropertyBag.ColorHSLAdjust += value; }
            remove { _EffectPropertyBag.ColorHSLAdjust -= value; }
        }

        /// <summary>A selective-colour control adds or deletes a colour.</summary>
        public event EffectSelectiveColorEventHandler EffectSelectiveColor
        {
            add { _EffectPropertyBag.EffectSelectiveColor += value; }
            remove { _EffectPropertyBag.EffectSelectiveColor -= value; }
        }

        /// <summary>Parameters of the effect that get no control.</summary>
        public int[] IgnoreParameterIDs
        {
            // Pass-through to the bag; nothing is stored on the model.
            get { return _EffectPropertyBag.IgnoreParameterIDs; }
            set { _EffectPropertyBag.IgnoreParameterIDs = value; }
        }

        /// <summary>The effect's own presets, whatever the filter offers.</summary>
        public IList<IOperatorPreset> GetRealPresets()
        {
            return _EffectPropertyBag.Presets;
        }

        /// <summary>Offers only the presets with these ids; null offers them all.</summary>
        public void SetRealPresetsFilter(List<int> presetIds)
        {
            _EffectPropertyBag.PresetsFilter = presetIds;
        }

        /// <summary>
        /// Receives the preset name, the actions and the commit flag. Parameter edits pass a null
        /// name, and preset changes pass null actions with commit true.
        /// </summary>
        public event VirtualPropertyChangedEvent VirtualPropertyChanged;

        public event EventHandler ChangingProperties;
        /// <summary>
        /// Raised before each command is built, so listeners can act on the state before the
        /// change.
        /// </summary>
        void OnChangingProperties()
        {
            if (ChangingProperties != null)
                ChangingProperties(this, new EventArgs());
        }

        public event EventHandler<EffectPresetApplyingEventArgs> EffectPresetApplying;
        void OnEffectPresetApplying(EffectPresetApplyingEventArgs args)
        {
            if (EffectPresetApplying != null)
                EffectPresetApplying(this, args);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Convert a ParameterValue into a string representation.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private String ParamValToString(ParameterValue val, bool bUseF = true)
        {
            switch (val.ValueType)
            {
                case ParameterType.eParmType_Bool:
                    return ((val as TypedParameterValue<bool>).Value.ToString());
                case ParameterType.eParmType_Byte:
                    return ((val as TypedParameterValue<byte>).Value.ToString());
                case ParameterType.eParmType_Double:
                    if (bUseF)
                        return ((val as TypedParameterValue<double>).Value.ToString("F", CultureInfo.InvariantCulture));
                    return ((val as TypedParameterValue<double>).Value.ToString(CultureInfo.InvariantCulture));
                case ParameterType.eParmType_MTime:
                    return ((val as TypedParameterValue<Int64>).Value.ToString());
                case ParameterType.eParmType_Int32:
                    return ((val as TypedParameterValue<Int32>).Value.ToString());
                case ParameterType.eParmType_String:
                    return ((val as TypedParameterValue<string>).Value.ToString());
                default:
                    return "";
            }
        }

        /// <summary>
        /// Convert the current property into a pres
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetCurrentPropAsPreset(bool bOnlyInTimeZero = false, bool bKeepF = true)
        {
            if (TheEffectProperty == null)
                return null;

            //Get a new copy of the effect property (because we will alter the current one)
            IOperatorManager TheOperatorMgr = PublicInterface.Get<IOperatorManager>();
            if (TheOperatorMgr == null)
                return null;

            // This separate property for the same ID serves as the comparison reference, so the
            // live property is not altered.
            IOperatorProperty OriginalProp = TheOperatorMgr.GetOperatorProperties(TheEffectProperty.ID);

            if (OriginalProp == null)
                return null;

            //Get the duration from the snapshot since we dont dare modify the original propery
            OriginalProp.Duration = TheEffectProperty.Duration;

            XmlDocument root = new XmlDocument();
            XmlElement OperatorExt = root.CreateElement(OperatorXMLTags.OperatorExtension_NodeName);
            OperatorExt.SetAttribute(OperatorXMLTags.Root_EngineGuid, TheEffectProperty.ID.Engine.ToString());
            OperatorExt.SetAttribute(OperatorXMLTags.Root_EffectGuid, TheEffectProperty.ID.Operator.ToString());
            XmlElement UIDescExt = root.CreateElement(OperatorXMLTags.UIDescExtension_NodeName);
            UIDescExt.SetAttribute(OperatorXMLTags.UIDesc_UIGuid, TheEffectProperty.ID.UI.ToString());
            XmlElement Preset = root.CreateElement(OperatorXMLTags.UIDesc_Preset_NodeName);
            Preset.SetAttribute(OperatorXMLTags.UIDesc_Preset_Name, "Enter preset name here");

            //Iterate on the parameters to add them one by one
            IList<IParameter> ParentParamList = TheEffectProperty.Parameters;
            foreach (IParameter CurParam in ParentParamList)
            {
                // Inactive parameters, and text-table or null types, are left out of the preset
                // entirely.
                if (!CurParam.IsActivated)
                    continue;

                if ((CurParam.ValueType == ParameterType.eParmType_TextTable) || (CurParam.ValueType == ParameterType.eParmType_Null))
                    continue;

                IParameter OriginalParam = OriginalProp.GetParameter(CurParam.ID);
                if (OriginalParam == null)
                    continue;

                // A reference parameter of a different type cannot be compared, so the parameter
                // is skipped.
                if (OriginalParam.ValueType != CurParam.ValueType)
                    continue;

                //Check if same keyframe count
                if ((OriginalParam.KeyframesEnabled && (OriginalParam.Keyframes.Count != 0)) ||
                    (CurParam.KeyframesEnabled && (CurParam.Keyframes.Count != 0)))
                {
                    //Go to next param if all keyframes match
                    bool keyframesmatched = true;
                    // Compares interpolated values at every keyframe time of both parameters, and
                    // stops at the first mismatch. With bOnlyInTimeZero, a keyframe at any time
                    // other than zero also counts as a difference. For example, keys at 0 and 2 s
                    // with equal values at both are skipped, unless that flag is set.
                    for (int i = 0; keyframesmatched && (i < OriginalParam.Keyframes.Count); ++i)
                    {
                        Keyframe origkf = OriginalParam.Keyframes[i];
                        ParameterPoint point = origkf.key;
                        MTime time = point.Time;
                        keyframesmatched = CurParam.InterpolatedValue(time).EqualValues(OriginalParam.InterpolatedValue(time));
                        if (bOnlyInTimeZero)
                            keyframesmatched = keyframesmatched && (time == MTime.Zero);
                    }

                    for (int i = 0; keyframesmatched && (i < CurParam.Keyframes.Count); ++i)
                    {
                        Keyframe curkf = CurParam.Keyframes[i];
                        ParameterPoint point = curkf.key;
                        MTime time = point.Time;
                        keyframesmatched = CurParam.InterpolatedValue(time).EqualValues(OriginalParam.InterpolatedValue(time));
                        if (bOnlyInTimeZero)
                            keyframesmatched = keyframesmatched && (time == MTime.Zero);
                    }

                    if (keyframesmatched)
                        continue;
                }
                // Without keyframes, skip the parameter if its current value is unchanged
                else if (CurParam.InterpolatedValue(CurrentPos).EqualValues(OriginalParam.InterpolatedValue(CurrentPos)))
                    continue;

                //Values are different -> Add parameter to preset
                XmlElement XML_Parameter = root.CreateElement(OperatorXMLTags.UIDesc_Preset_Parameter_NodeName);
                // The parameter's value attribute is its interpolated value at the current
                // position, formatted with "F".
                XML_Parameter.SetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_ID, CurParam.ID.ToString());
                XML_Parameter.SetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_Value, ParamValToString(CurParam.InterpolatedValue(CurrentPos)));

                // Each keyframe is written with its value and its time as a fraction of the
                // property duration. For example, a key at 1 s of a 4 s effect gives "0.25".
                // Without bKeepF the fraction is written at full precision.
                foreach (Keyframe kf in CurParam.Keyframes)
                {
                    XmlElement XML_Keyframe = root.CreateElement(OperatorXMLTags.UIDesc_Preset_Keyframe_NodeName);
                    XML_Keyframe.SetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Value, ParamValToString(kf.key.Value, bKeepF));
                    if (bKeepF)
                    {
                        double keyPosition = (double)(kf.key.Time / this.TheEffectProperty.Duration);
                        XML_Keyframe.SetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Position, keyPosition.ToString("F", CultureInfo.InvariantCulture));
                    }
                    else
                        XML_Keyframe.SetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Position, ((double)(kf.key.Time / this.TheEffectProperty.Duration)).ToString(CultureInfo.InvariantCulture));
                    // TCB interpolation is written as "Bezier". Any interpolation type not listed
                    // here gets no interpolation attribute.
                    switch (kf.Interpolation)
                    {
                        case InterpolationTypes.eInterp_Hold:
                            XML_Keyframe.SetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Interpolation, "Hold");
                            break;
                        case InterpolationTypes.eInterp_Linear:
                            XML_Keyframe.SetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Interpolation, "Linear");
                            break;
                        case InterpolationTypes.eInterp_TCB:
                            XML_Keyframe.SetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Interpolation, "Bezier");
                            break;
                    }
                    XML_Parameter.AppendChild(XML_Keyframe);
                }

                Preset.AppendChild(XML_Parameter);
            }

            UIDescExt.AppendChild(Preset);
            OperatorExt.AppendChild(UIDescExt);
            root.AppendChild(OperatorExt);

            return root;
        }

        /// <summary>
        /// Saves the current expanded states under the bound effect's ObjectId, overwriting any
        /// earlier entry for it.
        /// </summary>
        protected void GetOperatorExpandedStates()
        {
            if (TheEffect == null)
            {
                return;
            }

            _expandedStates[TheEffect.ObjectId] = GetExpandedStates();
        }

        /// <summary>
        /// Restores the states only if some were saved for this ObjectId; otherwise the editor
        /// keeps its defaults.
        /// </summary>
        protected void SetOperatorExpandedStates()
        {
            if (TheEffect == null)
            {
                return;
            }

            IList<bool> oldValue;
            if (_expandedStates.TryGetValue(TheEffect.ObjectId, out oldValue))
            {
                SetExpandedStates(oldValue);
            }
        }

        public void ResetPreset()
        {
            SetToDefaultPreset();
        }

        /// <summary>
        /// Across keyframe-enabled parameters, takes the earliest keyframe later than the current
        /// position and moves there; if there is none the position stays. For example, at 2 s with
        /// keys at 1, 3 and 5 on one parameter and 2.5 on another, the first gives 3 and the second
        /// replaces it with 2.5.
        /// </summary>
        public void NextKeyframe()
        {
            if (!AnyParameterKeyframeEnabled)
                return;

            MTime curFramePos = this.CurrentPos;
            MTime nextKeyTime = curFramePos;
            MTime minTime = MTime.Unassigned;
            MTime diffTime = MTime.Unassigned;

            foreach (IParameter param in _iEP.Parameters)
            {
                if (param.KeyframesEnabled)
                {
                    for (int i = 0; i < param.Keyframes.Count; i++)
                    {
                        diffTime = nextKeyTime - param.Keyframes[i].key.Time;
                        if (diffTime < 0)
                        {
                            if (minTime.IsUnassigned || minTime > param.Keyframes[i].key.Time)
                            {
                                minTime = param.Keyframes[i].key.Time;
                                break;
                            }
                        }
                    }
                }
            }

            if (minTime.IsAssigned)
            {
                this.CurrentPos = minTime;
            }
        }

        /// <summary>
        /// Mirror of NextKeyframe: scanning each parameter from its last key, it keeps the latest
        /// keyframe earlier than the current position. For example, at 4 s with keys 1, 3 and 5 and
        /// another at 3.5, the result is 3.5.
        /// </summary>
        public void PreviousKeyframe()
        {
            if (!AnyParameterKeyframeEnabled)
                return;

            MTime curFramePos = this.CurrentPos;
            MTime prevKeyTime = curFramePos;
            MTime maxTime = MTime.Unassigned;
            MTime diffTime = MTime.Unassigned;

            foreach (IParameter param in _iEP.Parameters)
            {
                if (param.KeyframesEnabled)
                {
                    for (int i = param.Keyframes.Count - 1; i >= 0; i--)
                    {
                        diffTime = prevKeyTime - param.Keyframes[i].key.Time;
                        if (diffTime > 0)
                        {
                            if (maxTime.IsUnassigned || maxTime < param.Keyframes[i].key.Time)
                            {
                                maxTime = param.Keyframes[i].key.Time;
                                break;
                            }
                        }
                    }
                }
            }

            if (maxTime.IsAssigned)
            {
                this.CurrentPos = maxTime;
            }
        }
        #endregion
    }
}
