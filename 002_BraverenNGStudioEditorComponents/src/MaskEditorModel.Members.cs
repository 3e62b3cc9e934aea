namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.NGStudio.EditorComponents.Common;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.JohanssonTools;
    using Braveren.PinnacleServices;
    using Braveren.PinnacleServices.AssetDb;
    using Braveren.PinnacleServices.Commands.Sequence;

    /// <summary>
    /// The mask editor edits the mask clip selected on the timeline: the clip's mask effect, whose
    /// shapes parameter holds shape groups (areas) of shapes, its 3D property and its panel
    /// sources (the asset shown in the mask panel and the selected shape's object).
    /// </summary>
    public partial class MaskEditorModel
    {
        /// <summary>
        /// The index of the panel source that holds the selected shape's object (the picture or
        /// video the shape shows).
        /// </summary>
        public const uint PanelShapeSelectIndex = 1;

        public delegate void GetDropperImageHandler(ref BitmapSource image);

        private DrawEndEventHandler _drawEnd;
        private InitToolSelectorEventHandler _initTool;
        private ShowMaskEventHandler _showMaskHandler;
        private bool _isGroupEnabled = true;

        public MaskEditorModel()
        {
            SelectKeyframeControl = new List<TimelineKeyframeControl>();
            _SelectCategoryCommand = new StateModelCommand(SelectCategoryCommandExecute, null, false);
            _DeleteEffectCommand = new StateModelCommand(DeleteEffectCommandExecute, null, false);
            _effects = new EffectsOperationsHandler();
            EffectEditor = new EffectModel();

            // One library serves the effect tab, the content tab's assets and the import panel;
            // its hover describes an item and executing an item adds it.
            M_EffectLib = ClassTypeImplementingInterface.CreateInstance<IMediaLibraryModel>();
            if (M_EffectLib != null)
            {
                AddNestedModel(M_EffectLib);
                M_EffectLib.PropertyChanged += EffectsLibrary_PropertyChanged;
                M_EffectLib.BrowserItemExecute += EffectsLibrary_BrowserItemExecute;
                M_EffectLib_SelectionModel = M_EffectLib.SelectionModel;
            }

            // The content tab previews the panel asset, whose transport sets the asset's marks; the
            // shape tab previews the selected shape's object.
            _sourcePreviewModel = new MaskAssetPreviewModel(this);
            AddNestedModel(_sourcePreviewModel);
            _maskObjectSourcePreviewModel = new GenericPreviewModel();
            AddNestedModel(_maskObjectSourcePreviewModel);
            // The editor's own preview shows the mask clip with the drawing canvas and tools.
            PreviewModel = new GenericPreviewModel();
            AddNestedModel(PreviewModel);
        }

        public event DrawEndEventHandler DrawEnd
        {
            add { _drawEnd += value; }
            remove { _drawEnd -= value; }
        }

        public event InitToolSelectorEventHandler InitTool
        {
            add { _initTool += value; }
            remove { _initTool -= value; }
        }

        /// <summary>Asked for the picture the dropper picks from when the preview has none.</summary>
        public event GetDropperImageHandler GetDropperImage;

        #region Timeline, clip and time

        public TimelineModel TimelineModel
        {
            get
            {
                // The timeline is a parent of the tab that nests this model, as for the previews.
                if (_timelineModel == null)
                    _timelineModel = FindParentModel(typeof(TimelineModel), true) as TimelineModel;
                return _timelineModel;
            }
        }

        public IDocument Document
        {
            get { return _doc; }
        }

        public ISequence Sequence
        {
            get { return _seq; }
        }

        public ISource Source
        {
            get { return _source; }
        }

        public uint TrackIndex
        {
            get { return _trackIndex; }
        }

        public uint ClipIndex
        {
            get { return _clipIndex; }
        }

        public Dispatcher UiDispatcher
        {
            get { return _uiDispatcher; }
            set { _uiDispatcher = value; }
        }

        /// <summary>The record that new mask clips are inserted from: the timeline's placeholder image.</summary>
        public DbFileRecord MaskRecord
        {
            get
            {
                if (_maskRecord == null && TimelineModel != null)
                    _maskRecord = TimelineModel.PlaceHolderRecord;
                return _maskRecord;
            }
        }

        public void SetDocumentAndSequence(IDocument document, ISequence sequence)
        {
            if (_doc != null)
                _doc.DocumentChanged -= OnDocumentChanged;
            _doc = document;
            _seq = sequence;
            if (_doc != null)
                _doc.DocumentChanged += OnDocumentChanged;
            if (IsActive)
                RefreshCurMaskClip();
        }

        /// <summary>A change of the document (an edit, undo or redo) is shown while the editor is active.</summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (!IsActive || e.IsSimulating)
                return;
            RefreshCurMaskClip();
        }

        public override bool IsActive
        {
            get { return base.IsActive; }
            set
            {
                if (IsActive == value)
                    return;
                base.IsActive = value;
                if (value)
                {
                    if (Document != null)
                        Document.Refresh();
                    RefreshCurMaskClip();
                    if (_source != null && TimelineModel != null)
                        Position = TimelineModel.ScrubberTime;
                    // The editor opens with no drawing tool chosen.
                    if (_initTool != null)
                        _initTool();
                }
                OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Finds the mask clip to edit, the first selected clip whose source is a mask, and loads
        /// its effect, its times and its 3D property.
        /// </summary>
        private void RefreshCurMaskClip()
        {
            ISource source = null;
            uint trackCount = _seq == null ? 0 : _seq.GetTrackCount();
            for (uint t = 0; t < trackCount && source == null; t++)
            {
                ITrack track = _seq.GetTrack(t);
                for (uint c = 0; c < track.GetClipCount(); c++)
                {
                    IBaseClip clip = track.IsSelected(c) ? track.GetClip(c) : null;
                    ISource clipSource = clip == null ? null : clip.As<ISource>();
                    if (clipSource != null && clipSource.As<IEffectSource>() != null)
                    {
                        source = clipSource;
                        _track = track;
                        _trackIndex = t;
                        _clipIndex = c;
                        break;
                    }
                }
            }
            _source = source;
            if (_source == null)
                _track = null;

            InitMaskClipTime();
            _effectDuration = new MTime(_duration);
            _effectPosition = new MTime(_position - _recIn);
            IEffectSource effectSource = _source == null ? null : _source.As<IEffectSource>();
            // The effect editor runs its edits where the mask editor runs its own: on the timeline's sequence.
            EffectEditor.CommandSequence = TimelineModel == null ? null : TimelineModel.CommandSequence;
            EffectEditor.Duration = _effectDuration;
            EffectEditor.CurrentPos = _effectPosition;
            EffectEditor.TheEffect = effectSource == null ? null : effectSource.GetSourceEffect();
            _effects._ParentSequence = _seq;
            _effects._ParentTrack = _track;
            _effects._Source = _source;
            _isEffectAssetEnable = _source != null;
            _isVideoAssetEnable = _source != null;

            Refresh3DProperty();
            IOperatorProperty property3D = _source == null ? null : Get3DProeprty();
            _linkAssetModeComboBoxIndex = property3D.InterpolatePositions(OperatorIDs.Mask3DParameterID_LinkAssetMode, MTime.Zero, 0);

            ID editID = _source == null ? null : _source.ObjectId;
            if (editID != _curEditID)
            {
                _curEditID = editID;
                OnPropertyChanged("CurEditID");
            }
            OnPropertyChanged("CurMaskType");
            OnPropertyChanged("EffectTime");
            OnPropertyChanged("LinkAssetModeComboBoxIndex");
            RefreshMaskEnable();
            if (RefreshShapeEvent != null)
                RefreshShapeEvent();
        }

        public double RecIn
        {
            get { return _recIn; }
        }

        public double Duration
        {
            get { return _duration; }
        }

        public double FrameLength
        {
            get { return TimelineModel == null ? 0 : (double)TimelineModel.VideoFormat.FrameLength; }
        }

        /// <summary>
        /// The playhead on the timeline. Setting it moves the timeline's scrubber and the effect's
        /// time, which runs from the clip's start.
        /// </summary>
        public double Position
        {
            get { return _position; }
            set
            {
                if (_position == value)
                    return;
                _position = value;
                _effectPosition = new MTime(_position - _recIn);
                EffectEditor.CurrentPos = _effectPosition;
                if (_operatorProperty != null)
                    _operatorProperty.CurrentPos = _effectPosition;
                if (TimelineModel != null)
                    TimelineModel.ScrubberTime = _position;
                OnPropertyChanged("Position");
                OnPropertyChanged("EffectTime");
            }
        }

        public MTime EffectDuration
        {
            get { return _effectDuration; }
        }

        public MTime EffectPosition
        {
            get { return _effectPosition; }
        }

        public double VisibleStartTime
        {
            get { return _visibleStartTime; }
            set { SetValue(ref _visibleStartTime, value, "VisibleStartTime"); }
        }

        public double VisibleTimespan
        {
            get { return _VisibleTimespan; }
            set { SetValue(ref _VisibleTimespan, value, "VisibleTimespan"); }
        }

        public MTime MaxStartTime
        {
            get { return _maxStartTime; }
            set { SetValue(ref _maxStartTime, value, "MaxStartTime"); }
        }

        public MTime MinEndTime
        {
            get { return _minEndTime; }
            set { SetValue(ref _minEndTime, value, "MinEndTime"); }
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region Tabs and tools

        public CurMaskTabType CurMaskTab
        {
            get { return _curMaskTab; }
            set
            {
                if (_curMaskTab == value)
                    return;
                SwitchToTagOnly(value);
                // The 3D bag is built only while its tab shows.
                Refresh3DProperty();
                RefreshMaskEnable();
            }
        }

        /// <summary>Shows the tab without rebuilding anything, as after the mask type changed.</summary>
        public void SwitchToTagOnly(CurMaskTabType tab)
        {
            _curMaskTab = tab;
            OnPropertyChanged("CurMaskTab");
            OnPropertyChanged("ShowEffectLibrary");
            OnPropertyChanged("ShowPanelAssetLibrary");
        }

        public MaskType CurMaskType
        {
            get
            {
                IEffectSource effectSource = _source == null ? null : _source.As<IEffectSource>();
                return effectSource == null ? MaskType.None : effectSource.MaskType;
            }
        }

        public MaskShapeToolType ToolSelector
        {
            get { return _toolSelector; }
            set { SetValue(ref _toolSelector, value, "ToolSelector"); }
        }

        public ShapeAspect Aspect
        {
            get { return _aspect; }
            set { SetValue(ref _aspect, value, "Aspect"); }
        }

        public bool IsRadiusVis
        {
            get { return _isRadiusVis; }
            set { SetValue(ref _isRadiusVis, value, "IsRadiusVis"); }
        }

        public bool IsToleranceVis
        {
            get { return _isToleranceVis; }
            set { SetValue(ref _isToleranceVis, value, "IsToleranceVis"); }
        }

        public bool IsAspectVis
        {
            get { return _isAspectVis; }
            set { SetValue(ref _isAspectVis, value, "IsAspectVis"); }
        }

        public bool IsEraserVis
        {
            get { return _isEraserVis; }
            set { SetValue(ref _isEraserVis, value, "IsEraserVis"); }
        }

        public double BrushRadius
        {
            get { return _brushRadius; }
            set { SetValue(ref _brushRadius, value, "BrushRadius"); }
        }

        public double DropTolerance
        {
            get { return _dropTolerance; }
            set { SetValue(ref _dropTolerance, value, "DropTolerance"); }
        }

        public double EraserRadius
        {
            get { return _eraserRadius; }
            set { SetValue(ref _eraserRadius, value, "EraserRadius"); }
        }

        public bool IsEraserEnable
        {
            get { return _isEraserEnable; }
            set { SetValue(ref _isEraserEnable, value, "IsEraserEnable"); }
        }

        public bool IsMagicWandInvertMask
        {
            get { return _isMagicWandInvertMask; }
            set { SetValue(ref _isMagicWandInvertMask, value, "IsMagicWandInvertMask"); }
        }

        public bool IsBrushInvertMask
        {
            get { return _isBrushInvertMask; }
            set { SetValue(ref _isBrushInvertMask, value, "IsBrushInvertMask"); }
        }

        public bool IsMaskImportMediaControlVisible
        {
            get { return _isMaskImportMediaControlVisible; }
            set { SetValue(ref _isMaskImportMediaControlVisible, value, "IsMaskImportMediaControlVisible"); }
        }

        /// <summary>Whether the group (3D) editing is open; closed while a brush or dropper shape is drawn.</summary>
        public bool IsGroupEnabled
        {
            get { return _isGroupEnabled; }
        }

        public void EnableGroup(bool enable)
        {
            SetValue(ref _isGroupEnabled, enable, "IsGroupEnabled");
        }

        public MaskShapeProperty PreviousMaskShapeProperty
        {
            get { return _previousMaskShapeProperty; }
            set { _previousMaskShapeProperty = value; }
        }

        public MaskShapeProperty PreviousMaskGroupProperty
        {
            get { return _previousMaskGroupProperty; }
            set { _previousMaskGroupProperty = value; }
        }

        public MaskShapeProperty PreviousMaskAssetProperty
        {
            get { return _previousMaskAssetProperty; }
            set { _previousMaskAssetProperty = value; }
        }

        public MaskShapeProperty PreviousMaskObjectProperty
        {
            get { return _previousMaskObjectProperty; }
            set { _previousMaskObjectProperty = value; }
        }

        public void OnGetGetDropperImage(ref BitmapSource image)
        {
            if (GetDropperImage != null)
                GetDropperImage(ref image);
        }

        #endregion

        #region The mask effect, its areas and shapes

        /// <summary>The mask effect's own property: its shape groups, its 3D property and the rest.</summary>
        private IOperatorProperty GetMaskProperty()
        {
            IEffect effect = EffectEditor.TheEffect;
            return effect == null ? null : effect.GetProperty(effect.Categories);
        }

        /// <summary>The shape groups of the mask, as they stand at time zero.</summary>
        private IOperatorProperty[] GetAreas()
        {
            IOperatorProperty root = GetMaskProperty();
            IParameter parameter = root == null ? null : root.GetParameter(OperatorIDs.MaskParameterID_Shapes);
            var areas = parameter == null ? null : parameter.InterpolatedValue(0) as TypedParameterValue<IOperatorProperty[]>;
            return areas == null || areas.Value == null ? new IOperatorProperty[0] : areas.Value;
        }

        /// <summary>The selected shape group; null when none is selected.</summary>
        public IOperatorProperty GetCurAreaProperty()
        {
            int index = EffectEditor.GetSubPropSelectIndex(OperatorIDs.MaskParameterID_Shapes);
            IOperatorProperty[] areas = GetAreas();
            return index >= 0 && index < areas.Length ? areas[index] : null;
        }

        public OperatorPropertyBag GetCurShapePropertyBag()
        {
            return GetSubProp(GetCurGroupPropertyBag(), OperatorIDs.MaskShapeGroupID_Shapes, GetCurShapeIndex());
        }

        /// <summary>The action that sets the mask's shape groups, one constant key at time zero.</summary>
        private static OperatorInterpolationAction GetAreasAction(IOperatorProperty[] areas)
        {
            return new OperatorInterpolationAction
            {
                type = OperatorInterpolationActionType.Set,
                ParameterID = OperatorIDs.MaskParameterID_Shapes,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<IOperatorProperty[]>(ParameterType.eParmType_OperatorBagList, areas), 0),
                                   null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default)
            };
        }

        /// <summary>Adds an empty shape group after the others.</summary>
        public void AddArea()
        {
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
            if (helper == null || EffectEditor.TheEffect == null)
                return;
            IOperatorProperty area = helper.GetOperatorByID(OperatorIDs.MaskShapeGroupOperatorID);
            OnEffectParametersChanged(new[] { GetAreasAction(GetAreas().Concat(new[] { area }).ToArray()) }, true);
        }

        /// <summary>
        /// Renames the selected group or the selected shape, whichever the edited name belongs to;
        /// the name is a constant key at time zero.
        /// </summary>
        public void OnEffectNameChanged(ValuePropertyBag bag, string name)
        {
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
            OperatorPropertyBag groupBag = GetCurGroupPropertyBag();
            OperatorPropertyBag shapeBag = GetCurShapePropertyBag();
            IOperatorProperty area = GetCurAreaProperty();
            if (helper == null || bag == null || area == null)
                return;
            var rename = new[]
            {
                new OperatorInterpolationAction
                {
                    type = OperatorInterpolationActionType.Set,
                    ParameterID = EffectGuidParameterIDs.MaskParameterID_NameID,
                    key = new Keyframe(new ParameterPoint(new TypedParameterValue<string>(ParameterType.eParmType_String, name), MTime.Zero),
                                       null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default)
                }
            };
            if (groupBag != null && groupBag.TheBag == bag)
            {
                area = helper.ModifyOperator(area, rename, MTime.Zero);
            }
            else if (shapeBag != null && shapeBag.TheBag == bag)
            {
                IParameter parameter = area.GetParameter(OperatorIDs.MaskShapeGroupID_Shapes);
                var shapes = parameter == null ? null : parameter.InterpolatedValue(0) as TypedParameterValue<IOperatorProperty[]>;
                int index = GetCurShapeIndex();
                if (shapes == null || shapes.Value == null || index < 0 || index >= shapes.Value.Length)
                    return;
                IOperatorProperty[] renamed = (IOperatorProperty[])shapes.Value.Clone();
                renamed[index] = helper.ModifyOperator(renamed[index], rename, MTime.Zero);
                var setShapes = new OperatorInterpolationAction
                {
                    type = OperatorInterpolationActionType.Set,
                    ParameterID = OperatorIDs.MaskShapeGroupID_Shapes,
                    key = new Keyframe(new ParameterPoint(new TypedParameterValue<IOperatorProperty[]>(ParameterType.eParmType_OperatorBagList, renamed), 0),
                                       null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default)
                };
                area = helper.ModifyOperator(area, new[] { setShapes }, MTime.Zero);
            }
            else
            {
                return;
            }
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            if (GetModifySelectAreaAction(area, ref action))
                OnEffectParametersChanged(new[] { action }, true);
        }

        /// <summary>Writes keyframe actions to the mask effect; an edit still in progress is simulated.</summary>
        private void OnEffectParametersChanged(OperatorInterpolationAction[] actions, bool commit)
        {
            IEffect effect = EffectEditor.TheEffect;
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (effect == null || actions == null || registry == null || TimelineModel == null)
                return;
            var command = registry.CreateCommand<IEffectInterpolationCommand>();
            command.EffectId = effect.ObjectId;
            command.SetActions(actions);
            command.KeySnapTolerance = new MTime(FrameLength);
            command.Simulate = !commit;
            command.EffectDuration = EffectDuration;
            TimelineModel.CommandSequence.Execute(command);
        }

        #endregion

        #region Keyframe strips

        public bool IsKeyframeExpand
        {
            get { return _isKeyframeExpand; }
            set
            {
                if (_isKeyframeExpand == value)
                    return;
                _isKeyframeExpand = value;
                if (Property3DBag != null)
                    SetValuePropertyKeyframeExpand(Property3DBag, value);
                OnPropertyChanged("IsKeyframeExpand");
            }
        }

        /// <summary>Opens or closes the keyframe strip of every parameter in the bag and its inner bags.</summary>
        private static void SetValuePropertyKeyframeExpand(ValuePropertyBag bag, bool expand)
        {
            foreach (ValuePropertyBase property in bag.ValuePropertyList)
            {
                if (property is ValuePropertyBag)
                    SetValuePropertyKeyframeExpand((ValuePropertyBag)property, expand);
                else if (property is ExtendedParameterValueProperty)
                    ((ExtendedParameterValueProperty)property).IsKeyframeExpand = expand;
            }
        }

        /// <summary>While the timeline is scrubbed, keyframes cannot be dragged.</summary>
        public bool IsKeyFrameLocked()
        {
            return TimelineModel != null && TimelineModel.IsScrubbing;
        }

        /// <summary>The mask editor marks no keyframes of other tracks on its strips.</summary>
        public MediaEditorKeyframeParameter[] GetKeyframes(object property)
        {
            return null;
        }

        /// <summary>The parameters whose strips the selection band spans.</summary>
        public object GetSelectProperties()
        {
            return SelectKeyframeControl.Select(c => c.DataContext as ExtendedParameterValueProperty).Where(p => p != null).ToList();
        }

        /// <summary>
        /// A drag that starts on a keyframe inside the selection band moves the band's keyframes
        /// (the band's times, shifted like the keyframe's by the strip's lock); otherwise it moves
        /// the one keyframe.
        /// </summary>
        public object GetDragParameter(double keyframeTime, double panelTime, object panel)
        {
            var parameter = new DragKeyframeParameter { DragTime = keyframeTime, SelectFromTime = keyframeTime, SelectToTime = keyframeTime };
            TimelinePanel timelinePanel = panel as TimelinePanel;
            if (timelinePanel != null && SelectKeyframeRect.Width > 0 && timelinePanel.ActualWidth > 0)
            {
                double from = timelinePanel.GetTimeFromX(timelinePanel.PointFromScreen(SelectKeyframeRect.TopLeft).X, timelinePanel.ActualWidth);
                double to = timelinePanel.GetTimeFromX(timelinePanel.PointFromScreen(SelectKeyframeRect.BottomRight).X, timelinePanel.ActualWidth);
                if (panelTime > from && panelTime < to)
                {
                    parameter.SelectFromTime = from - panelTime + keyframeTime;
                    parameter.SelectToTime = to - panelTime + keyframeTime;
                }
            }
            return parameter;
        }

        /// <summary>A keyframe dragged past either end of its strip scrolls the strips, within the clip.</summary>
        public void Thumb_DragDelta(object panel, double delta, Point point, double newTime)
        {
            TimelinePanel timelinePanel = panel as TimelinePanel;
            if (timelinePanel == null)
                return;
            if ((point.X < 0 && delta > 0) || (point.X > timelinePanel.ActualWidth && delta < 0))
                VisibleStartTime = Math.Max(_recIn, Math.Min(_recOut - VisibleTimespan, VisibleStartTime - delta));
        }

        /// <summary>
        /// Moves, on the other selected strips, the keyframes within the dragged span by the drag's
        /// shift. A strip lists each keyframe followed by its anchor points.
        /// </summary>
        public void SyncDisplayKeyframe(double shift, object dragParameter, double lockTimeShift)
        {
            DragKeyframeParameter parameter = dragParameter as DragKeyframeParameter;
            if (parameter == null)
                return;
            foreach (TimelineKeyframeControl control in SelectKeyframeControl)
            {
                ExtendedParameterValueProperty property = control.DataContext as ExtendedParameterValueProperty;
                if (property == null || property == parameter.DragProperty)
                    continue;
                double timeshift = double.IsNaN(property.LockTime) || double.IsNaN(property.CurTime) ? 0 : property.LockTime - property.CurTime;
                int child = 0;
                foreach (Keyframe key in property.Keyframes)
                {
                    double time = key.key.Time + timeshift;
                    if (child < control.timelinePanel.Children.Count && time >= parameter.SelectFromTime && time <= parameter.SelectToTime)
                        control.timelinePanel.Children[child].SetValue(TimelinePanel.StartTimeProperty, time + control.timelinePanel.VisibleStartTime + shift);
                    child += 1 + (key.AnchorPoints == null ? 0 : key.AnchorPoints.Length);
                }
            }
        }

        public void ClearKeyframeSelect()
        {
            SelectKeyframeControl.Clear();
            SelectKeyframeRect = new Rect();
        }

        #endregion

        #region Effect library

        public bool IsEffectAssetEnable
        {
            get { return _isEffectAssetEnable; }
        }

        /// <summary>Adds the executed filter to the mask's effects.</summary>
        private void AddEffectImpl(IDbObject dbo, bool bCommit)
        {
            OperatorId effectId;
            int presetId;
            if (!GetEffectOperator(dbo, out effectId, out presetId))
                return;
            // A committed effect closes the category it came from.
            if (bCommit)
            {
                RebuildFxCategories();
                SetFXLibraryFilter(null);
            }
            _effects.Add_Effect(effectId, presetId, bCommit);
        }

        /// <summary>
        /// The effect of an effect record, or of the preset (sub-record) of one, whose first id is
        /// the preset.
        /// </summary>
        private static bool GetEffectOperator(IDbObject dbo, out OperatorId effectId, out int presetId)
        {
            presetId = 0;
            effectId = default(OperatorId);
            DbFxRecord record = dbo == null ? null : dbo.Record as DbFxRecord;
            DbSubRecord subRecord = dbo == null ? null : dbo.Record as DbSubRecord;
            if (record == null && subRecord != null)
            {
                record = subRecord.SuperRecord as DbFxRecord;
                if (subRecord.SubIdPath.Length > 0)
                    presetId = subRecord.SubIdPath[0];
            }
            if (record == null)
                return false;
            effectId = new OperatorId(record.EngineGuid, record.EffectGuid, record.UIGuid);
            return true;
        }

        private void EffectsLibrary_RefreshVideoDescript(IDbObject dbo)
        {
            CurretEffectName = dbo.Record.DisplayName;
            CurretEffectDescription = string.Empty;
        }

        #endregion

        #region Panel sources: the asset and the shape's object

        /// <summary>The mask clip's preview, shown as "MaskPreviewView" with the drawing canvas and tools.</summary>
        public IGenericPreviewModel PreviewModel { get; private set; }

        public IGenericPreviewModel SourcePreviewModel
        {
            get { return _sourcePreviewModel; }
        }

        public IGenericPreviewModel MaskObjectSourcePreviewModel
        {
            get { return _maskObjectSourcePreviewModel; }
        }

        public PanelSourceLibraryState CurPanelSourceType
        {
            get { return _panelSourceLibraryState; }
            set { SetValue(ref _panelSourceLibraryState, value, "CurPanelSourceType"); }
        }

        public string CurProjectBin
        {
            get { return _curProjectBin; }
            set { SetValue(ref _curProjectBin, value, "CurProjectBin"); }
        }

        /// <summary>The asset library shows on the content tab once a kind of source is chosen.</summary>
        public bool ShowPanelAssetLibrary
        {
            get { return CurMaskTab == CurMaskTabType.Content && _isVideoAssetEnable && CurPanelSourceType != PanelSourceLibraryState.None; }
        }

        /// <summary>Whether the selected shape's object has a picture or video.</summary>
        public bool IsMaskObjectSetContent
        {
            get { return GetPanelSourceDbObjectGuid(PanelShapeSelectIndex) != Guid.Empty; }
        }

        /// <summary>Whether the dropper picks from the shape's object rather than from the preview.</summary>
        public bool IsObjectPreviewEnable
        {
            get { return _isObjectPreviewEnable; }
            set { SetValue(ref _isObjectPreviewEnable, value, "IsObjectPreviewEnable"); }
        }

        /// <summary>The record shown by the panel source at the index; Guid.Empty when there is none.</summary>
        private Guid GetPanelSourceDbObjectGuid(uint index)
        {
            IEffectSource effectSource = _source == null ? null : _source.As<IEffectSource>();
            IMaskPanelSource panel = effectSource == null ? null : effectSource.GetMaskPanel(index);
            IBaseClip clip = panel == null ? null : panel.GetClip();
            IDbObject dbo = clip == null ? null : clip.GetClipDbObject();
            return dbo == null || dbo.Record == null ? Guid.Empty : dbo.Record.Guid;
        }

        /// <summary>Lists the library's videos, pictures or the current project bin; None lists nothing.</summary>
        public void SetPanelSourceLibraryFilter(PanelSourceLibraryState state)
        {
            if (M_EffectLib != null)
            {
                MediaLibraryViewFilter filter = M_EffectLib.CurrentViewFilter;
                switch (state)
                {
                    case PanelSourceLibraryState.Video:
                        filter.SearchPattern = string.Empty;
                        filter.MediaTypeMask = new AssetTypeSet(new uint[] { AssetDbHelper.GetTypeId("Video") });
                        break;
                    case PanelSourceLibraryState.Photo:
                        filter.SearchPattern = string.Empty;
                        filter.MediaTypeMask = new AssetTypeSet(new uint[] { AssetDbHelper.GetTypeId("Picture") });
                        break;
                    case PanelSourceLibraryState.ProjectBins:
                        filter.SearchPattern = "\"container:exact:" + CurProjectBin + "\"";
                        filter.MediaTypeMask = new AssetTypeSet(new uint[] { AssetDbHelper.GetTypeId("Video"), AssetDbHelper.GetTypeId("Picture") });
                        break;
                    default:
                        filter.SearchPattern = null;
                        break;
                }
                filter.RequiredStatusFlags = DbRecordStatusFlags.None;
                M_EffectLib.IsUpdateViewEnabled = true;
                M_EffectLib.UpdateDbViewImmediate();
            }
            OnPropertyChanged("ShowPanelAssetLibrary");
        }

        /// <summary>Opens the project bin of the name in the asset library; an empty name closes it.</summary>
        public void PanelSourceCommand_ProjectBins(string binName)
        {
            if (string.IsNullOrEmpty(binName))
            {
                CurPanelSourceType = PanelSourceLibraryState.None;
            }
            else
            {
                CurPanelSourceType = PanelSourceLibraryState.ProjectBins;
                CurProjectBin = binName;
            }
            SetPanelSourceLibraryFilter(CurPanelSourceType);
        }

        /// <summary>"FirstBin" opens the first bin of the project.</summary>
        public void PanelSourceCommandExecute(object parameter)
        {
            if (parameter as string != "FirstBin")
                return;
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            DbFileRecord bin = query == null ? null : query.GetContainerContentsUnFiltered(@"\")
                .FirstOrDefault(r => r != null && (r.FileType & DbFile.FileTypes.IsContainer) != 0);
            PanelSourceCommand_ProjectBins(bin == null ? string.Empty : bin.RelativeLocation);
        }

        /// <summary>Puts the record picked in the library where the open library or tab takes it, then closes the library.</summary>
        public void ApplySelectedDbObjectIntoMaskObject()
        {
            if (M_EffectLib != null && M_EffectLib_SelectionModel != null && M_EffectLib_SelectionModel.SelectedItems.Count > 0)
                AddShapePanelSourceImpl(M_EffectLib.GetDbObject(M_EffectLib_SelectionModel.SelectedItems[0]));
            IsMaskImportMediaControlVisible = false;
            CurPanelSourceType = PanelSourceLibraryState.None;
            SetPanelSourceLibraryFilter(CurPanelSourceType);
        }

        private void AddPanelSourceImpl(IDbObject dbo, bool commit)
        {
            SetPanelSource(PanelAssetIndex, dbo, commit);
        }

        private void AddShapeSourceImpl(IDbObject dbo, bool commit)
        {
            SetPanelSource(PanelShapeSelectIndex, dbo, commit);
        }

        /// <summary>
        /// Shows the record in the panel source at the index: added when the mask has no source
        /// there, replaced otherwise. A panel source is only set for good; nothing is previewed.
        /// </summary>
        private void SetPanelSource(uint index, IDbObject dbo, bool commit)
        {
            IEffectSource effectSource = _source == null ? null : _source.As<IEffectSource>();
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (!commit || dbo == null || effectSource == null || registry == null || TimelineModel == null)
                return;
            RecordInsertInfo info = new RecordInsertInfo(dbo.Record.Guid, MTime.Unassigned, MTime.Unassigned);
            if (effectSource.GetMaskPanel(index) == null)
            {
                var add = registry.CreateCommand<ISequencePanelSourceCommand_Add>();
                add.AddInsertInfo(info);
                add.SetFilterSourceID(_source.ObjectId);
                add.TrackIndex = _trackIndex;
                add.ClipIndex = _clipIndex;
                add.SourceIndex = index;
                add.MaskShapeOp = GetMaskProperty();
                add.PanelSourcePropertyID = EffectGuidParameterIDs.MaskPanelPropertyID;
                TimelineModel.CommandSequence.Execute(add);
            }
            else
            {
                var replace = registry.CreateCommand<ISequencePanelSourceCommand_Replace>();
                replace.AddInsertInfo(info);
                replace.SetFilterSourceID(_source.ObjectId);
                replace.SourceIndex = index;
                TimelineModel.CommandSequence.Execute(replace);
            }
        }

        /// <summary>The asset's marks: the part of it the mask plays.</summary>
        public void GetMaskObjectMarkInOut(ref MTime markIn, ref MTime markOut)
        {
            IEffectSource effectSource = _source == null ? null : _source.As<IEffectSource>();
            IMaskPanelSource panel = effectSource == null ? null : effectSource.GetMaskPanel(PanelAssetIndex);
            IBaseClip clip = panel == null ? null : panel.GetClip();
            if (clip == null)
                return;
            markIn = clip.ClipIn;
            markOut = clip.ClipOut;
        }

        public void SetAssetMarkInOut(MTime markIn, MTime markOut)
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (_source == null || registry == null || TimelineModel == null)
                return;
            var command = registry.CreateCommand<ISequencePanelSourceCommand_SetMarkInOut>();
            command.SetFilterSourceID(_source.ObjectId);
            command.SourceIndex = PanelAssetIndex;
            command.MarkIn = markIn;
            command.MarkOut = markOut;
            TimelineModel.CommandSequence.Execute(command);
        }

        #endregion

        #region The asset's place and its link to the shapes

        /// <summary>The asset's place in the 3D property at the effect's time.</summary>
        public MaskShapeProperty GetMaskAssetProperty()
        {
            return GetMask3DPlace(OperatorIDs.Mask3DParameterID_SizeX);
        }

        /// <summary>The selected shape's object's place in the 3D property at the effect's time.</summary>
        public MaskShapeProperty GetMaskObjectProperty()
        {
            return GetMask3DPlace(OperatorIDs.Mask3DParameterID_ShapeSizeX);
        }

        /// <summary>
        /// The mask object's frame as the drawing canvas reads it from column 2: the preview's scale
        /// (rows 0, 1), the selected shape's object's size and position in percent of the content
        /// (rows 2-5) and its rotation in degrees (row 6), at the effect's time. Without a mask
        /// clip, an unscaled object that fills the content, centred and unrotated.
        /// </summary>
        public double[,] MaskObjectParameter
        {
            get
            {
                MaskShapeProperty place = GetMaskObjectProperty();
                if (place == null)
                    return new double[,] { { 0, 0, 1 }, { 0, 0, 1 }, { 0, 0, 100 }, { 0, 0, 100 }, { 0, 0, 0 }, { 0, 0, 0 }, { 0, 0, 0 } };
                return new double[,] { { 0, 0, 1 }, { 0, 0, 1 }, { 0, 0, place.ScaleX }, { 0, 0, place.ScaleY },
                                       { 0, 0, place.OffsetX }, { 0, 0, place.OffsetY }, { 0, 0, place.RotateDegree } };
            }
        }

        /// <summary>
        /// Reads the five values that start at sizeXID: size X, size Y, position X, position Y
        /// and rotation, in that order; null without a 3D property.
        /// </summary>
        private MaskShapeProperty GetMask3DPlace(int sizeXID)
        {
            IOperatorProperty property3D = _source == null ? null : Get3DProeprty();
            if (property3D == null)
                return null;
            int step = OperatorIDs.Mask3DParameterID_sizeY - OperatorIDs.Mask3DParameterID_SizeX;
            Func<int, double> value = n => property3D.InterpolatePositions(sizeXID + n * step, EffectPosition, 0.0);
            return new MaskShapeProperty(value(2), value(3), value(0), value(1), value(4));
        }

        /// <summary>Sets the asset's size, position and rotation at the effect's time.</summary>
        public void SetPanelAssetProeprty(double sizeX, double sizeY, double positionX, double positionY, double rotateDegree, bool commit)
        {
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
            IOperatorProperty property3D = _source == null ? null : Get3DProeprty();
            if (helper == null || property3D == null)
                return;
            var actions = new[]
            {
                GetMask3DKey(OperatorIDs.Mask3DParameterID_SizeX, sizeX),
                GetMask3DKey(OperatorIDs.Mask3DParameterID_sizeY, sizeY),
                GetMask3DKey(OperatorIDs.Mask3DParameterID_PositionX, positionX),
                GetMask3DKey(OperatorIDs.Mask3DParameterID_PositionY, positionY),
                GetMask3DKey(OperatorIDs.Mask3DParameterID_Rotate, rotateDegree),
            };
            Set3DProperty(helper.ModifyOperator(property3D, actions, MTime.Zero), commit);
        }

        private OperatorInterpolationAction GetMask3DKey(int parameterId, double value)
        {
            return new OperatorInterpolationAction
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = parameterId,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), EffectPosition)
                                   { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null)
            };
        }

        /// <summary>
        /// How the asset is linked to the shapes: 0 not, 1 to the group, 2 and above to the shape
        /// at the index less 2.
        /// </summary>
        public int LinkAssetModeComboBoxIndex
        {
            get { return _linkAssetModeComboBoxIndex; }
            set { SetValue(ref _linkAssetModeComboBoxIndex, value, "LinkAssetModeComboBoxIndex"); }
        }

        /// <summary>The link as a LinkAssetMode value.</summary>
        public int CurLinkAssetMode
        {
            get
            {
                if (_linkAssetModeComboBoxIndex <= 0)
                    return (int)LinkAssetMode.None;
                return (int)(_linkAssetModeComboBoxIndex == 1 ? LinkAssetMode.Group : LinkAssetMode.Shape);
            }
        }

        /// <summary>Stores the link in the 3D property; -2 keeps the index the list shows.</summary>
        public void ModifyLinkAssetModeIndex(int index, bool commit)
        {
            if (index != -2)
                LinkAssetModeComboBoxIndex = index;
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
            IOperatorProperty property3D = _source == null ? null : Get3DProeprty();
            if (helper == null || property3D == null)
                return;
            var action = new OperatorInterpolationAction
            {
                type = OperatorInterpolationActionType.Set,
                ParameterID = OperatorIDs.Mask3DParameterID_LinkAssetMode,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, _linkAssetModeComboBoxIndex), MTime.Zero),
                                   null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default)
            };
            Set3DProperty(helper.ModifyOperator(property3D, new[] { action }, MTime.Zero), commit);
        }

        /// <summary>
        /// An asset linked to the shapes follows the selected shape's size: the sizes the drag
        /// changed (ids among the graph's SizeX and SizeY) scale the asset's size as they scaled
        /// the shape's since the drag began. False when nothing is linked or nothing changed.
        /// </summary>
        public bool GetModifyLinkAssetAction_Shape(MaskShapeProperty shape, ref OperatorInterpolationAction action, List<int> ids)
        {
            MaskShapeProperty before = PreviousMaskShapeProperty;
            MaskShapeProperty asset = PreviousMaskAssetProperty;
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
            if (CurLinkAssetMode != (int)LinkAssetMode.Shape || shape == null || before == null || asset == null || helper == null)
                return false;
            var actions = new List<OperatorInterpolationAction>();
            if (ids.Contains(EffectGuidParameterIDs.MaskParameterID_SizeXID) && before.ScaleX != 0 && shape.ScaleX != before.ScaleX)
                actions.Add(GetMask3DKey(OperatorIDs.Mask3DParameterID_SizeX, asset.ScaleX * shape.ScaleX / before.ScaleX));
            if (ids.Contains(EffectGuidParameterIDs.MaskParameterID_SizeYID) && before.ScaleY != 0 && shape.ScaleY != before.ScaleY)
                actions.Add(GetMask3DKey(OperatorIDs.Mask3DParameterID_sizeY, asset.ScaleY * shape.ScaleY / before.ScaleY));
            if (actions.Count == 0)
                return false;
            action = Get3DPropertyAction(helper.ModifyOperator(Get3DProeprty(), actions.ToArray(), MTime.Zero));
            return true;
        }

        #endregion
    }
}
