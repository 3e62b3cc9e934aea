/*
 * Keeps the mask's 3D property operator in step with an editable property bag. Reacquire3DProeprty
 * reads the operator that is stored in the source effect's MaskParameterID_3DProperty parameter.
 * When that read does not yield exactly one operator, it takes a default operator from the helper.
 * Refresh3DProperty then builds or updates _operatorProperty from that operator, showing values at
 * the current time. Edits raised by the bag flow through On3DPropertyChanged into the helper's
 * ModifyOperator, which returns a new operator. Set3DProperty wraps that operator as one keyframe
 * on the 3D property parameter and passes it to OnEffectParametersChanged.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.Eventing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;

    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.AppFramework.WPF.Localization;
    using Braveren.NGStudio.Api;
    using Braveren.PinnacleServices;
    using Braveren.PinnacleServices.AssetDb;
    using Braveren.ServicesProvider;
    using Braveren.NGStudio.Core;
    using Braveren.NGStudio.EditorComponents.Common;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.JohanssonTools;
    using Braveren.NGStudio.JohanssonTools.Waveforms;
    using Braveren.NGStudio.LocalizeResources;

    public partial class MaskEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        private ISource _source;
        private uint _trackIndex;
        private uint _clipIndex;
        private IDbObject _dbObj;
        private ID _curEditID;
        private TimelineModel _timelineModel;
        private DbFileRecord _maskRecord;
        private bool _isKeyframeExpand;
        private bool _isExpandEnable;
        private CurMaskTabType _curMaskTab;
        private MaskShapeToolType _toolSelector;
        private ShapeAspect _aspect;
        private bool _isRadiusVis;
        private bool _isToleranceVis;
        private double _brushRadius;
        private double _dropTolerance;
        private bool _isAspectVis;
        private bool _isEraserVis;
        private double _eraserRadius;
        private bool _isUpdate;
        private bool _isScrubbing;
        private double _recIn;
        private double _recOut;
        private double _duration;
        private double _position;
        private MTime _maxStartTime;
        private MTime _minEndTime;
        private double _visibleStartTime;
        private double _VisibleTimespan;
        private Dispatcher _uiDispatcher;
        private IDocument _doc;
        private ISequence _seq;
        private ITrack _track;
        private bool _isEditClip;
        private bool _isUpdated;
        private Visibility _createMaskVis;
        private Visibility _setMaskTypeVis;
        private Visibility _shapeVis;
        private Visibility _effectVis;
        private Visibility _panelVis;
        private Visibility _3dVis;
        private MaskType _curMaskType;
        private bool _isEffectAssetEnable;
        private bool _isVideoAssetEnable;
        private bool _isEraserEnable;
        private ObservableCollection<MaskEffectStruct> _editList;
        private DelayLoadedMrThumbnail _ict;
        private uint _colorBeginDocumentVersion;
        private bool _curEditIDChanged;
        private bool _isShowMask;
        public IList<TimelineKeyframeControl> SelectKeyframeControl;
        public Rect SelectKeyframeRect;
        public EffectModel _toMaskFilterEditor;
        public EffectModel _bgMaskFilterEditor;
        private ObservableCollection<MaskEffectStruct> _MaskFunDetails;
        private ObservableCollection<MaskEffectStruct> _matFunDetails;
        private FxCategoriesCollection _Categories;
        private SelectionModel<uint> M_EffectLib_SelectionModel;
        public IMediaLibraryModel M_EffectLib;
        private string _CurrentCategory;
        private string _CurretEffectName;
        private string _CurretEffectDescription;
        public System.Collections.ArrayList FxCategoriesList;
        public System.Collections.ArrayList FxCategoriesAddon;
        public System.Collections.ArrayList FxCategoriesMyEffectCompositions;
        private StateModelCommand _SelectCategoryCommand;
        protected EffectsOperationsHandler _effects;
        private StateModelCommand _DeleteEffectCommand;
        private ExtendedParameterValueProperty _maskActiveExtendProperty;
        private ValuePropertyBool _maskActiveProperty;
        private MTime _effectDuration;
        private MTime _effectPosition;
        public EffectModel EffectEditor;
        public RefreshShapeHandler RefreshShapeEvent;
        private bool _isMaskImportMediaControlVisible;
        private bool _isMagicWandInvertMask;
        private bool _isBrushInvertMask;
        public bool CanDrawEnd;
        private IGenericPreviewModel _maskObjectSourcePreviewModel;
        private bool _isMaskObjectSetContent;
        private bool _isObjectPreviewEnable;
        private StateModelCommand _setObjectPreviewEnableCommand;
        private IOperatorProperty _shapeObjectOperatorBagProperty;
        private OperatorPropertyBag _shapeObjectOperatorProperty;
        private bool _isMaskObjectContentBagAccordionItemExpand;
        public IGenericPreviewModel MaskAssetPreviewModel;
        private MaskShapeProperty _previousMaskShapeProperty;
        private MaskShapeProperty _previousMaskGroupProperty;
        private MaskShapeProperty _previousMaskAssetProperty;
        private MaskShapeProperty _previousMaskObjectProperty;
        private ExtendedParameterValueProperty _maskOpExtendProperty;
        private ValuePropertyInt _maskOpProperty;
        private ExtendedParameterValueProperty _maskEsExtendProperty;
        private ValuePropertyInt _maskEsProperty;
        private int _maskShapeId;
        private ObservableCollection<MaskEffectStruct> _panelShapeNameList;
        public RefreshShapeHandler RefreshPanelSourceShapeEvent;
        private StateModelCommand _PanelSourceCommand;
        private StateModelCommand _DeletePanelSouceImplCommand;
        private string _curProjectBin;
        private bool _isMaskSetAsset;
        private bool _isMaskAssetVideo;
        private PanelSourceLibraryState _panelSourceLibraryState;
        private bool _isSetContent;
        private IGenericPreviewModel _sourcePreviewModel;
        private ObservableCollection<MaskEffectStruct> _projectBins;
        private IOperatorProperty _panelContentOperatorBagProperty;
        private OperatorPropertyBag _panelContentOperatorProperty;
        private bool _panelContentKeyframesEnabled;
        /// <summary>
        /// When true, the general value-edit branch of On3DPropertyChanged returns before building
        /// any action. Keyframe, position and copy/paste events are still handled.
        /// </summary>
        private bool _bSuppressNotify;
        private int _linkAssetModeComboBoxIndex;
        private List<string> _linkAssetModeList;

        #region 3 properties and parameters

        /// <summary>
        /// Holds the operator the 3D bag was last initialized or updated from. The Property3D tab
        /// passes it to On3DPropertyChanged as the operator that modifications start from.
        /// </summary>
        private IOperatorProperty _operator3DBagProperty;
       /// <summary>
       /// Bag for the 3D tab's UI. It is null until New3DOperatorProperty has run and again after
       /// Delete3DOperatorProperty.
       /// </summary>
       public ValuePropertyBag Property3DBag
        {
            get
            {
                if (_operatorProperty != null)
                    return _operatorProperty.TheBag;
                else
                    return null;
            }
        }

        /// <summary>
        /// Created lazily by Refresh3DProperty, and only while the Property3D tab is current.
        /// Set3DToolState does nothing while this is null.
        /// </summary>
        OperatorPropertyBag _operatorProperty;

        /// <summary>
        /// Current-time mode makes the bag show values at CurrentPos. It starts from Position less
        /// RecIn, and the Position event later updates it as the user moves.
        /// </summary>
        void New3DOperatorProperty()
        {
            _operatorProperty = new OperatorPropertyBag();
            _operatorProperty.ParameterPointTimeType = ParameterPointTimeTypes.ParameterPointTimeType_Current;
            // The subscription keeps the bag's change events coming to this model, which is why
            // Delete3DOperatorProperty detaches it before dropping the bag.
            _operatorProperty.BagChanged += On3DPropertyChanged;
            // The bag works in clip-relative time and Position is absolute, so RecIn is
            // subtracted. For example, Position 12.5 with RecIn 10 gives CurrentPos 2.5.
            _operatorProperty.CurrentPos = (MTime)(Position - RecIn);
        }

        void Delete3DOperatorProperty()
        {
            // The null check lets this run when no bag was ever created. Unhooking first means the
            // dropped bag raises no further events into this model.
            if (_operatorProperty != null)
            {
                _operatorProperty.BagChanged -= On3DPropertyChanged;
            }
            _operatorProperty = null;
        }

        /// <summary>
        /// Cached result of Reacquire3DProeprty. Get3DProeprty fills it on first use, and
        /// Refresh3DProperty replaces it on every call.
        /// </summary>
        IOperatorProperty _property3d;
        /// <summary>
        /// Lazy accessor. It reacquires only while the cache is null, so later changes in the
        /// effect are seen only after Refresh3DProperty has run.
        /// </summary>
        public IOperatorProperty Get3DProeprty()
        {
            if (_property3d == null)
                Reacquire3DProeprty();
            return _property3d;
        }
        void Reacquire3DProeprty()
        {
            // Each step yields null when the step before it did, so a missing source, effect,
            // property or parameter all end up in the fallback branch below.
            IEffectSource effectSource = _source == null ? null : _source.As<IEffectSource>();
            IEffect effect = effectSource == null ? null : effectSource.GetSourceEffect();
            IOperatorProperty iop = effect == null ? null : effect.GetProperty(effect.Categories);
            IParameter parameter = iop == null ? null : iop.GetParameter(OperatorIDs.MaskParameterID_3DProperty);
            // Reads the stored value at time 0, matching Get3DPropertyAction, which writes the
            // operator list as a keyframe at time 0.
            var tpv = parameter == null ? null : parameter.InterpolatedValue((MTime)0) as TypedParameterValue<IOperatorProperty[]>;
            // The stored operator is used only when the list holds exactly one entry. An empty
            // list, a longer list or a value of another type falls back to the default operator.
            if (tpv != null && tpv.Value != null && tpv.Value.Count() == 1)
            {
                _property3d = tpv.Value[0];
            }
            else
            {
                IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
                _property3d = helper.GetOperatorByID(OperatorIDs.Mask3DPropertyOperatorID);
            }
            
            // Applied to both the stored and the default operator, so the duration follows
            // EffectDuration and the ID is always Mask3DPropertyOperatorID.
            _property3d.Duration = EffectDuration;
            _property3d.ID = OperatorIDs.Mask3DPropertyOperatorID;
        }

        /// <summary>
        /// Returns early without a sequence or source. With IsModifedSimulate true it only
        /// refreshes the cached operator and leaves the bag alone. Otherwise it touches the bag
        /// only while the Property3D tab is current.
        /// </summary>
        void Refresh3DProperty(bool IsModifedSimulate = false)
        {
            if (_seq == null || _source == null)
                return;
            Reacquire3DProeprty();
            if (IsModifedSimulate)
                return;
            if (_curMaskTab != CurMaskTabType.Property3D)
                return;
            if (_operatorProperty == null)
            {
                // First visit creates the bag and fills it from the operator. Later calls take the
                // else branch and update the existing bag's values in place, so bindings keep the
                // same bag object.
                New3DOperatorProperty();
                _operatorProperty.InitBySubProp(_property3d, 0, true, true);
                _operator3DBagProperty = _property3d;
                // Raised only after the bag exists, so bindings read a non-null bag. The keyframe
                // expand state is then applied to the freshly built bag.
                OnPropertyChanged("Property3DBag");
                if (Property3DBag != null)
                    SetValuePropertyKeyframeExpand(Property3DBag, IsKeyframeExpand);
            }
            else
            {
                
                _operator3DBagProperty = _property3d;
                _operatorProperty.UpdateValues(_property3d, true);
            }
            // Raised on every refresh that reaches this point, whether the bag was created or
            // updated.
            if (RefreshPanelSourceShapeEvent != null)
                RefreshPanelSourceShapeEvent();
        }

        /// <summary>
        /// Routes the event to the bag and original operator of the current tab: Property3D,
        /// Content or Shape. On any other tab the event is dropped.
        /// </summary>
        void On3DPropertyChanged(ValuePropertyBase sender, string propertyName)
        {
            if (CurMaskTab == CurMaskTabType.Property3D)
                On3DPropertyChanged(_operatorProperty, _operator3DBagProperty, sender, propertyName);
            else if (CurMaskTab == CurMaskTabType.Content)
                On3DPropertyChanged(_panelContentOperatorProperty, _panelContentOperatorBagProperty, sender,
                                    propertyName);
            else if (CurMaskTab == CurMaskTabType.Shape)
                On3DPropertyChanged(_shapeObjectOperatorProperty, _shapeObjectOperatorBagProperty, sender,
                                    propertyName);
        }

        /// <summary>
        /// Turns one bag notification into an operator change. Keyframe enable and value edits are
        /// resolved by the bag into actions, which the helper then applies to original3DProperty.
        /// </summary>
        void On3DPropertyChanged(OperatorPropertyBag operatorProperty, IOperatorProperty original3DProperty, ValuePropertyBase sender, string propertyName)
        {
            // Without a bag or its inner bag there is nothing to read actions from, so every
            // notification is ignored.
            if (operatorProperty == null || operatorProperty.TheBag == null)
                return;
           
            // Enabling or disabling keyframes applies to the sender's parameter and any parameters
            // locked to it, as returned by GetLocksIDS. The change is made at the bag's current
            // position and is always committed.
            if (propertyName == "KeyframesEnabled" && sender is ExtendedParameterValueProperty)
            {
                var epv = (sender as ExtendedParameterValueProperty).ValueProperty;
                OperatorParameterAction action = (sender as ExtendedParameterValueProperty).KeyframesEnabled ? OperatorParameterAction.eUserPropActn_Enable_Keyframe : OperatorParameterAction.eUserPropActn_Disable_Keyframe;
                var ids = operatorProperty.GetLocksIDS(sender as ExtendedParameterValueProperty);
                On3DPropertyEffectParametersChanged2(original3DProperty, action, operatorProperty.CurrentPos, ids.ToArray());
            }
            else if (propertyName == "Position" && sender is ExtendedParameterValueProperty)
            {
                // Inverse of the conversion in New3DOperatorProperty. A bag position of 2.5 with
                // RecIn 10 sets the model Position to 12.5.
                var epv = sender as ExtendedParameterValueProperty;
                operatorProperty.CurrentPos = (MTime)epv.Position;

                this.Position = epv.Position + this.RecIn;
            }
            else if (propertyName == "ToggleKeyframe" && sender is ExtendedParameterValueProperty)
            {
                object action;
                object parameterIDs;
                // In this branch and the drag and paste branches below, the change is committed
                // only when the sender is not mid-change. Intermediate updates are sent
                // uncommitted.
                operatorProperty.GetToggleKeyframeAction(sender as ExtendedParameterValueProperty, out action, out parameterIDs, true);
                if (action is OperatorInterpolationAction[])
                    On3DPropertyEffectParametersChanged(original3DProperty, action as OperatorInterpolationAction[],
                                                        !(sender as ExtendedParameterValueProperty).Changing);
            }
            else if ((propertyName == "DragKeyframeDelta" || propertyName == "EndDragKeyframe") && sender is ExtendedParameterValueProperty)
            {
                object action;
                operatorProperty.DealDragKeyframe(propertyName, sender as ExtendedParameterValueProperty, out action,
                                                   true);
                if (action is OperatorInterpolationAction[])
                    On3DPropertyEffectParametersChanged(original3DProperty, action as OperatorInterpolationAction[],
                                                        !(sender as ExtendedParameterValueProperty).Changing);
            }
            else if (propertyName == "CopyKeyframe" && sender is ExtendedParameterValueProperty)
            {
                // Copying only stores the keyframe inside the bag. No operator change is made, so
                // nothing is sent to the effect.
                operatorProperty.CopyKeyframe(sender as ExtendedParameterValueProperty);
            }
            else if (propertyName == "PasteKeyframe" && sender is ExtendedParameterValueProperty)
            {
                object action;
                operatorProperty.PasteKeyframe(sender as ExtendedParameterValueProperty, out action, false);
                if (action is OperatorInterpolationAction[])
                    On3DPropertyEffectParametersChanged(original3DProperty, action as OperatorInterpolationAction[],
                                                        !(sender as ExtendedParameterValueProperty).Changing);
            }
            else if (propertyName == "CanPasteKeyframe" && sender is ExtendedParameterValueProperty)
            {
                (sender as ExtendedParameterValueProperty).CanPasteKeyframe =
                    operatorProperty.CanPasteKeyframe(sender as ExtendedParameterValueProperty);
            }
            else if (propertyName == "3DOrientation" || propertyName == "3DPosition" || propertyName == "StateFalse")
            {
                // These names are only forwarded as change notifications on this model. No action
                // is built for them.
                this.OnPropertyChanged(propertyName);
            }
            else if (propertyName != "Hint" && propertyName != "HintCaption")
            {
                if (_bSuppressNotify)
                {
                    return;
                }
                
                object action;
                object parameterIDs;
                operatorProperty.GetActionsForModifiedProperty(sender, out action, out parameterIDs);
                if (action is OperatorInterpolationAction[])
                {
                    OperatorInterpolationAction[] opAction = action as OperatorInterpolationAction[];
                    // For panel masks whose shape object and asset are the same object with
                    // unkeyframed geometry, animate-all edits are also applied to the paired
                    // parameter range. The shape and the asset then move together.
                    if (IsMaskObjectAndAssetSame && opAction != null && CurMaskType == MaskType.Panel)
                    {
                        List<OperatorInterpolationAction> lstInterpolationActions = new List<OperatorInterpolationAction>();
                        for (int i = 0; i < opAction.Length; i++)
                        {
                            var act = opAction[i];
                            if (act.type == OperatorInterpolationActionType.kInterpolationTypeAnimateAllFromPoint ||
                                act.type == OperatorInterpolationActionType.kInterpolationTypeAnimateAll)
                            {
                                // The code assumes the two ranges are laid out in the same order,
                                // so one offset maps each parameter onto its partner. For example,
                                // PositionY maps to PositionY plus delta.
                                int delta = OperatorIDs.Mask3DParameterID_ShapeSizeX - OperatorIDs.Mask3DParameterID_SizeX;
                                // Parameters outside both ranges are added unchanged. Actions of
                                // other types reach the list only through the AddRange below.
                                if (act.ParameterID >= OperatorIDs.Mask3DParameterID_SizeX && act.ParameterID <= OperatorIDs.Mask3DParameterID_Rotate)
                                {
                                    act.ParameterID = act.ParameterID + delta;
                                }
                                else if (act.ParameterID >= OperatorIDs.Mask3DParameterID_ShapeSizeX && act.ParameterID <= OperatorIDs.Mask3DParameterID_ShapeRotate)
                                {
                                    act.ParameterID = act.ParameterID - delta;
                                }
                                lstInterpolationActions.Add(act);
                            }
                        }
                        // The shifted entries go in first and the full original array is appended
                        // after them, so both ranges are carried in one call.
                        lstInterpolationActions.AddRange(opAction);
                        action = lstInterpolationActions.ToArray();
                    }
                    On3DPropertyEffectParametersChanged(original3DProperty, action as OperatorInterpolationAction[],
                                                        !sender.Changing);
                }
                else if (action is OperatorParameterAction)
                {
                    On3DPropertyEffectParametersChanged2(original3DProperty, (OperatorParameterAction)action,
                                                         operatorProperty.CurrentPos, parameterIDs as int[]);
                }
            }
        }

        /// <summary>
        /// True only when the shape-select and asset panel slots resolve to the same database
        /// object and a 3D operator is available. None of the size, position or rotate parameters
        /// may have keyframes enabled. One animated parameter is enough to stop the mirroring in
        /// On3DPropertyChanged.
        /// </summary>
        private bool IsMaskObjectAndAssetSame
        {
            get
            {
                Guid shapeObjectColorObject = GetPanelSourceDbObjectGuid(MaskEditorModel.PanelShapeSelectIndex);
                Guid assetColorObject = GetPanelSourceDbObjectGuid(MaskEditorModel.PanelAssetIndex);
                if (shapeObjectColorObject != assetColorObject)
                    return false;
                IOperatorProperty iop3D = this.Get3DProeprty();
                if (iop3D == null)
                    return false;

                int[] parameterIDs = new[]
                {
                    OperatorIDs.Mask3DParameterID_SizeX, OperatorIDs.Mask3DParameterID_sizeY, OperatorIDs.Mask3DParameterID_PositionX, OperatorIDs.Mask3DParameterID_PositionY, OperatorIDs.Mask3DParameterID_Rotate,
                };
                foreach (var parameterID in parameterIDs)
                {
                    IParameter parameter = iop3D.GetParameter((int)parameterID);
                    if (parameter != null && parameter.KeyframesEnabled)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The helper applies the enable or disable action at cur_pos in current-time mode. A null
        /// result means no change, and nothing is sent. Otherwise the new operator is always
        /// committed.
        /// </summary>
        void On3DPropertyEffectParametersChanged2(IOperatorProperty original3DProperty, OperatorParameterAction action, MTime cur_pos, int[] parameter_ids)
        {
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();

            IOperatorProperty iop = helper.ModifyOperator(original3DProperty, action, parameter_ids, cur_pos, ParameterPointTimeTypes.ParameterPointTimeType_Current);
            if (iop == null)
                return;
            this.Set3DProperty(iop, true);
        }

        /// <summary>
        /// Interpolation actions are applied from time 0, and commit is passed through unchanged
        /// from the caller.
        /// </summary>
        void On3DPropertyEffectParametersChanged(IOperatorProperty original3DProperty, OperatorInterpolationAction[] actions, bool commit)
        {
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
            this.Set3DProperty(helper.ModifyOperator(original3DProperty, actions, (MTime)0), commit);
        }

        /// <summary>
        /// The whole modified operator replaces the stored one as a single action, not as
        /// per-parameter edits.
        /// </summary>
        public void Set3DProperty(IOperatorProperty iop, bool commit)
        {
            OnEffectParametersChanged(new OperatorInterpolationAction[]{Get3DPropertyAction(iop)}, commit);
        }

        /// <summary>
        /// Builds an operator list of one entry at time 0 with linear interpolation, animated from
        /// that point. This is the shape Reacquire3DProeprty accepts when it reads the parameter
        /// back.
        /// </summary>
        private static OperatorInterpolationAction Get3DPropertyAction(IOperatorProperty iop)
        {
            var tpv = new TypedParameterValue<IOperatorProperty[]>(Braveren.PinnacleServices.ParameterType.eParmType_OperatorBagList
                                                                   , new IOperatorProperty[] { iop } );
            var paraPoint = new ParameterPoint(tpv, (MTime)0);
            var keyframe = new Keyframe(paraPoint, null, InterpolationTypes.eInterp_Linear, default(TimeInterpolation));
            OperatorInterpolationAction opAction = new OperatorInterpolationAction
                                                       {
                                                           type = OperatorInterpolationActionType.kInterpolationTypeAnimateAllFromPoint,
                                                           ParameterID =
                                                               OperatorIDs.MaskParameterID_3DProperty,
                                                           key = keyframe
                                                       };
            return opAction;
        }

        /// <summary>
        /// Sets a boolean parameter on the 3D tab's bag. It does nothing before Refresh3DProperty
        /// has built the bag for the Property3D tab.
        /// </summary>
        public void Set3DToolState(int parameterId, bool v)
        {
            if (_operatorProperty != null)
            {
                _operatorProperty.SetBoolPropertyValue(parameterId, v);
            }
        }

        #endregion
    }
    
}
