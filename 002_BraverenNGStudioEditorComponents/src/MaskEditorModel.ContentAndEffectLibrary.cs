/*
 * Drives the mask editor's content side: which mask and mat function or filter is applied, access
 * to the selected shape group, clip timing for the mask clip, and the effect library browser. The
 * function properties read the current choice from integer parameter 0 of the source's effects at
 * time 0. They write a new choice through an interpolation command, and a type change goes through
 * a separate set-function-type command on the timeline's command sequence. For the library,
 * selecting a category toggles the category tree and turns the deepest selected path into a search
 * pattern on M_EffectLib, and ShowEffectLibrary depends on that pattern being non-null. Hover
 * changes refresh the displayed name and description, and executing a browser item sends it to an
 * effect, panel source or shape source add, depending on the current tab and which library is
 * visible.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.ComponentModel;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.IPC;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using System.Windows;
using Braveren.PinnacleServices.Commands;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Callback signatures. MaskDrawDone invokes the stored tool-init and draw-end callbacks.
        /// </summary>
        public delegate void DrawEndEventHandler();
        public delegate void InitToolSelectorEventHandler();
        public delegate void RefreshShapeHandler();

        /// <summary>
        /// Runs the tool-init callback first and the draw-end callback second, skipping each one
        /// that is not set.
        /// </summary>
        public void MaskDrawDone()
        {
            if (_initTool != null)
            {
                _initTool();
            }
            if (_drawEnd != null)
            {
                _drawEnd();
            }
        }

        public delegate void ShowMaskEventHandler(bool isShowMask);
        /// <summary>
        /// Explicit accessors store subscribers in _showMaskHandler, so ExcuteShowMask can invoke
        /// them directly.
        /// </summary>
        public event ShowMaskEventHandler ShowMask
        {
            add { _showMaskHandler += value; }
            remove { _showMaskHandler -= value; }
        }

        /// <summary>
        /// Stores the flag before notifying, so a handler that reads IsShowMask sees the new value.
        /// </summary>
        private void ExcuteShowMask(bool isShow)
        {
            _isShowMask = isShow;
            if (_showMaskHandler != null)
            {
                _showMaskHandler(isShow);
            }
        }
        /// <summary>
        /// Read-only. It changes only through ExcuteShowMask.
        /// </summary>
        public bool IsShowMask
        {
            get
            {
                return this._isShowMask;
            }
        }

        #region mask content

        public EffectModel ToMaskFilterEditor 
        {
            get { return _toMaskFilterEditor; }
        }
        public EffectModel BgMaskFilterEditor
        {
            get { return _bgMaskFilterEditor; }
        }
        public ObservableCollection<MaskEffectStruct> MaskFunDetails
        {
            get { return _MaskFunDetails; }
        }
        public ObservableCollection<MaskEffectStruct> MatFunDetails
        {
            get { return _matFunDetails; }
        }

        /// <summary>
        /// Chooses the mask function effect when the type is 0 and the mask filter when it is 1. It
        /// reads that effect's int parameter 0 at time 0 and returns the position in MaskFunDetails
        /// of the entry whose Index equals it. For example, a stored value of 7 held by the third
        /// entry returns 2. With no source, or a type other than 0 or 1, it returns 0. The stored
        /// value must match some entry's Index, because First throws otherwise.
        /// </summary>
        public int MaskFunIndex
        {
            get
            {
                var source = _source == null ? null : _source.As<IEffectSource>();
                if (source == null)  return 0;

                var effect = default(IEffect);
                switch (MaskFunTypeIndex)
                {
                    case 0: effect = source.GetMaskFunction();
                        break;
                    case 1: effect = source.GetMaskFilter();
                        break;
                    default: return 0;
                }

                var property = effect.GetProperty(effect.Categories);
                var value = property.GetParameter(0).InterpolatedValue(0) as TypedParameterValue<int>;
                MaskEffectStruct effectStruct = MaskFunDetails.First(i => i.Index == value.Value);
                return MaskFunDetails.IndexOf(effectStruct);
            }
            // -1 is ignored. A command is sent only when the requested position differs from the
            // one currently read.
            set
            {
                if (value == -1) return;
                if (MaskFunIndex != value) SetFunIndex(value, false);
            }
        }

        /// <summary>
        /// The source's FunctionType as an int, or -1 without a source. The index getters treat 0
        /// as function and 1 as filter.
        /// </summary>
        public int MaskFunTypeIndex
        {
            get
            {
                var source = _source == null ? null : _source.As<IEffectSource>();
                return source != null ? (int)source.FunctionType : -1;
            }

            // Changing the type changes which effect MaskFunIndex reads and writes afterwards.
            set
            {
                if (MaskFunTypeIndex != value) SetFunType(value, false);
            }
        }

        /// <summary>
        /// Mirrors MaskFunIndex for the mat side. Type 0 reads the mask mat function, type 1 reads
        /// the background mask filter, and the value is matched against MatFunDetails.
        /// </summary>
        public int MatFunIndex
        {
            get
            {
                var source = _source == null ? null : _source.As<IEffectSource>();
                if (source == null) return 0;

                var matEffect = default(IEffect);
                switch (MatFunTypeIndex)
                {
                    case 0: matEffect = source.GetMaskMatFunction();
                        break;
                    case 1: matEffect = source.GetBgMaskFilter();
                        break;
                    default: return 0;
                }

                var property = matEffect.GetProperty(matEffect.Categories);
                var value = property.GetParameter(0).InterpolatedValue(0) as TypedParameterValue<int>;
                MaskEffectStruct effectStruct = MatFunDetails.First(i => i.Index == value.Value);
                return MatFunDetails.IndexOf(effectStruct);
            }
            set
            {
                if (value == -1) return;
                if (MatFunIndex != value) SetFunIndex(value, true);
            }
        }

        /// <summary>
        /// The source's MatFunctionType as an int, or -1 when there is no source.
        /// </summary>
        public int MatFunTypeIndex
        {
            get
            {
                var source = _source == null ? null : _source.As<IEffectSource>();
                return source != null ? (int)source.MatFunctionType : -1;
            }

            set
            {
                if (MatFunTypeIndex != value) SetFunType(value, true);
            }
        }

        /// <summary>
        /// Turns a list position into that entry's Index and writes it as parameter 0 of the effect
        /// chosen by the current type. This is the same parameter the index getters read back. The
        /// position is looked up before the type is checked, so it must lie within the list range
        /// even when the type is neither 0 nor 1.
        /// </summary>
        private void SetFunIndex(int index, bool isMat)
        {
            var source = _source == null ? null : _source.As<IEffectSource>();
            if (source == null) return;
            var effect = default(IEffect);

            var funstruct = isMat ? MatFunDetails[index] : MaskFunDetails[index];
            switch (isMat ? MatFunTypeIndex : MaskFunTypeIndex)
            {
                case 0:
                    effect = isMat ? source.GetMaskMatFunction() : source.GetMaskFunction();
                    break;
                case 1:
                    effect = isMat ? source.GetBgMaskFilter() : source.GetMaskFilter();
                    break;
                default:
                    return;
            }

            // A single Step key at time 0 with TimeInterpolation.Default makes the function choice
            // one constant value for the whole effect rather than an animated one.
            var act = new OperatorInterpolationAction
                {
                    type = OperatorInterpolationActionType.Set,
                    ParameterID = 0,
                    key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, funstruct.Index),
                        new MTime(0)), null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default)
                };
            // Exactly one action, so the command replaces only parameter 0.
            var actions = new OperatorInterpolationAction[] { act };
            var commandRegistry = PublicInterface.Get<ICommandRegistry>();
            var interpolationCommand = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            // The command is addressed by the chosen effect's object id.
            interpolationCommand.EffectId = effect.ObjectId;
            interpolationCommand.SetActions(actions);
            // Keys within one frame length of an existing key snap to it.
            interpolationCommand.KeySnapTolerance = new MTime(FrameLength);
            interpolationCommand.Simulate = false;
            interpolationCommand.SyncKeyframes = false;
            interpolationCommand.EffectDuration = EffectDuration;
            // Executed through the timeline's command sequence, like the other edits in this
            // class.
            TimelineModel.CommandSequence.Execute(interpolationCommand);
        }

        /// <summary>
        /// Sends the new type, plus whether it applies to the mat side, to a command addressed by
        /// Source's object id. Unlike the getters it does not check for a missing source.
        /// </summary>
        private void SetFunType(int type, bool isMat)
        {
            var commandRegistry = PublicInterface.Get<ICommandRegistry>();
            var command = commandRegistry.CreateCommand<ISequencePanelSourceCommand_SetFunctionType>();
            command.SetFilterSourceID(Source.ObjectId);
            command.FunctionType = type;
            command.IsToMat = isMat;
            TimelineModel.CommandSequence.Execute(command);
        }

        #endregion

        #region mask group element

        /// <summary>
        /// Uses the editor's selected index under the Shapes parameter to pick that group's
        /// sub-bag. GetSubProp returns null when nothing is selected or the index is out of range.
        /// </summary>
        public OperatorPropertyBag GetCurGroupPropertyBag()
        {
            var curparmindex = EffectEditor.GetSubPropSelectIndex(OperatorIDs.MaskParameterID_Shapes);
            var bag = GetSubProp(EffectEditor.EffectPropertyBag as OperatorPropertyBag, 
                                    OperatorIDs.MaskParameterID_Shapes, curparmindex);
            return bag;
        }
        /// <summary>
        /// Selected shape within the current group, or -1 when there is no current group bag.
        /// </summary>
        public int GetCurShapeIndex()
        {
            var bag = GetCurGroupPropertyBag() as OperatorPropertyBag;
            if (bag == null) return -1;
            return bag.GetSubPropSelectIndex(OperatorIDs.MaskShapeGroupID_Shapes);
        }

        /// <summary>
        /// Returns null for a null bag, a parameter id with no sub-bags, or an index outside
        /// 0..Count-1. With three sub-bags, index 3 gives null.
        /// </summary>
        public OperatorPropertyBag GetSubProp(OperatorPropertyBag bag, int parameterId, int index)
        {
            OperatorPropertyBag prop = null;
            if (bag == null) return prop;

            var props = new List<OperatorPropertyBag>();
            if( bag.TheSubProps.ContainsKey(parameterId))
                props = bag.TheSubProps[parameterId];

            if (index >= 0 && index < props.Count)
                prop = props[index] as OperatorPropertyBag;

            return prop;
        }
        #endregion

        #region mask geomtry bag update interface with c++

        /// <summary>
        /// Builds a Set action that replaces the whole Shapes list with a copy in which only the
        /// selected group is swapped for areaProp. For example, with [A, B, C] and selection 1 the
        /// result is [A, areaProp, C]. The action is only built here. It returns false and leaves
        /// action untouched when there is no selection, no mask property, no Shapes parameter, or
        /// the selection lies past the list end.
        /// </summary>
        public bool GetModifySelectAreaAction(IOperatorProperty areaProp, ref OperatorInterpolationAction action)
        {
            var curparmindex = EffectEditor.GetSubPropSelectIndex(OperatorIDs.MaskParameterID_Shapes);
            if (curparmindex < 0) return false;

            var rootprop = GetMaskProperty();
            if (rootprop == null) return false;
            
            var param = rootprop.GetParameter(OperatorIDs.MaskParameterID_Shapes);
            if (param == null) return false;

            // The list is read at time 0, and the new key is also placed at 0 with Hold, so the
            // result is one constant list.
            var cursbbabg = param.InterpolatedValue(0) as TypedParameterValue<IOperatorProperty[]>;
            if (cursbbabg == null || cursbbabg.Value == null || curparmindex >= cursbbabg.Value.Count()) return false;
            
            var proplist = new List<IOperatorProperty>();
            for (int i = 0; i < cursbbabg.Value.Count(); i ++)
            {
                if (i != curparmindex) proplist.Add(cursbbabg.Value[i]);
                else proplist.Add(areaProp);
            }

            action = new OperatorInterpolationAction
            {
                type = OperatorInterpolationActionType.Set,
                ParameterID = OperatorIDs.MaskParameterID_Shapes,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<IOperatorProperty[]>(ParameterType.eParmType_OperatorBagList, proplist.ToArray()), 0),
                                                        null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default)
            };
            return true;
        }
        #endregion


        /// <summary>
        /// Moves the position 0.01 forward when setting the start and 0.01 back otherwise: position
        /// 5 becomes 5.01 or 4.99. The shift is aligned to the frame length, snapping is off and
        /// only one side is trimmed.
        /// </summary>
        private void SetMaskClipTime(MTime position, MTime shift, bool isSetStart)
        {
            double pos = (double)(isSetStart ? position + 0.01 : position - 0.01);

            var registry = PublicInterface.Get<ICommandRegistry>();
            var adjustCommand = registry.CreateCommand<ISequenceAdjustCommand>();
            adjustCommand.Position = new MTime(pos);
            adjustCommand.Shift = shift.Align(this.TimelineModel.VideoFormat.FrameLength);
            adjustCommand.TrackIndex = TrackIndex;
            adjustCommand.SetEditMode(this.TimelineModel.EditMode);
            adjustCommand.SetSequence(this.TimelineModel.Sequence.ObjectId);
            adjustCommand.SnapFrames = 0;
            adjustCommand.TrimBoth = false;
            this.TimelineModel.CommandSequence.Execute(adjustCommand);
        }

        /// <summary>
        /// Delegates to the timeline's clip-set-duration edit action with the given duration.
        /// </summary>
        private void SetMaskClipDuration(double duration)
        {
            this.TimelineModel.DoEditAction(EditActions.CLIP_SET_DURATION, EditActionType.DoIt, new EditActionParameterTime(duration));
        }

#region Description and Time
        
        /// <summary>
        /// Reads time values 0 and 1 of clip 0 on _track as in and out points and takes their
        /// difference as the duration. It also makes the visible window cover exactly that span.
        /// For example, in 2 and out 7 give duration 5, visible start 2 and span 5. Nothing changes
        /// without a track.
        /// </summary>
        public void InitMaskClipTime()
        {
            if (_track != null)
            {
                _recIn = _track.GetClipTime(0, 0);
                _recOut = _track.GetClipTime(0, 1);
                _duration = _recOut - _recIn;

                OnPropertyChanged("RecIn");
                OnPropertyChanged("RecOut");
                OnPropertyChanged("Duration");
                OnPropertyChanged("FrameRate");

                VisibleStartTime = _recIn;
                VisibleTimespan = _recOut - _recIn;
            }
        }

        /// <summary>
        /// Keeps at least one frame between the points. With in 2, out 7 and a frame of 0.04, the
        /// latest start is 6.96 and the earliest end is 2.04. Call it after InitMaskClipTime so
        /// _recIn and _recOut are set.
        /// </summary>
        public void SetMaxMinTime()
        {
            MaxStartTime = _recOut - TimelineModel.VideoFormat.FrameLength;
            MinEndTime = _recIn + TimelineModel.VideoFormat.FrameLength;
            OnPropertyChanged("MaxEndTime");
            OnPropertyChanged("MaxDurTime");
        }
      
#endregion


        /// <summary>
        /// The mask is shown only when a source exists and the tab is neither None nor MaskType.
        /// Every other case reports false to the ShowMask subscribers.
        /// </summary>
        public void RefreshMaskEnable()
        {
            if (_source == null) { ExcuteShowMask(false); return; }

            if (_curMaskTab != CurMaskTabType.None && _curMaskTab != CurMaskTabType.MaskType)
                ExcuteShowMask(true);
            else
                ExcuteShowMask(false);
            return ;
        }

#region Effect Lib Interface
        /// <summary>
        /// Bound commands. SelectCategoryCommand is also handed to each category built in
        /// RebuildFxCategories.
        /// </summary>
        public System.Windows.Input.ICommand SelectCategoryCommand { get { return _SelectCategoryCommand; } }
        
        public System.Windows.Input.ICommand DeleteEffectCommand { get { return _DeleteEffectCommand; } }

        /// <summary>
        /// Notifies only when a different collection instance is assigned.
        /// </summary>
        public FxCategoriesCollection Categories
        {
            get {
                return _Categories;
            }
            set
            {
                if (_Categories != value)
                {
                    _Categories = value;
                    OnPropertyChanged("Categories");
                }
            }
        }

        /// <summary>
        /// Notifies on every assignment, including a repeated value.
        /// </summary>
        public string CurretEffectName
        {
            get
            {
                return _CurretEffectName;
            }
            set
            {
                _CurretEffectName = value;
                OnPropertyChanged("CurretEffectName");
            }
        }

        public string CurretEffectDescription
        {
            get
            {
                return _CurretEffectDescription;
            }
            set
            {
                _CurretEffectDescription = value;
                OnPropertyChanged("CurretEffectDescription");
            }
        }

        protected void DeleteEffectCommandExecute(object Parameter)
        {

        }
        
        /// <summary>
        /// True only on the Effect tab with assets enabled, when the browser has records and its
        /// search pattern is non-null. SetFXLibraryFilter hides the library by setting the pattern
        /// to null and keeps it visible for compositions by setting an empty string.
        /// </summary>
        public bool ShowEffectLibrary
        {
            get
            {
                if (CurMaskTab == CurMaskTabType.Effect && IsEffectAssetEnable)
                {
                    bool showEffect = (this.M_EffectLib.AssetRecordView.Count > 0 && this.M_EffectLib.CurrentViewFilter.SearchPattern != null);
                    return showEffect;
                }

                return false;
            }
        }

        // When a category is selected in the effects category list, update the effect media browser content
        public virtual void SelectCategoryCommandExecute(object Parameter)
        {
            // Parameter is the category name. Toggling updates SelectedSubCategory, which then
            // drives the browser query.
            if (Categories == null) return;
            this.Categories.ToggleSubCategory(Parameter as string);
            SetFXLibraryFilter(this.Categories.SelectedSubCategory);

            // The category is stored after filtering so ResetEffectDescription can show that
            // category's own text.
            _CurrentCategory = Parameter as String;
            ResetEffectDescription();
        }

        /// <summary>
        /// Clears both texts, then looks for the FxCategoriesList entry whose element 0 equals the
        /// current category and takes element 1 as its description. If there is no match, it checks
        /// the compositions entry, where element 3 holds the description. With a null or empty
        /// category both texts stay empty.
        /// </summary>
        private void ResetEffectDescription()
        {

            CurretEffectName = "";
            CurretEffectDescription = "";

            ArrayList fList = FxCategoriesList;
            if (!string.IsNullOrEmpty(_CurrentCategory))
            {
                if (null != fList)
                {
                    foreach (ArrayList fxItem in fList)
                    {
                        // The first matching entry wins, and the compositions entry is not
                        // consulted after a match.
                        if ((fxItem[0] as string) == _CurrentCategory)
                        {
                            CurretEffectName = (fxItem[0] as string);
                            if (fxItem.Count > 1)
                            {
                                CurretEffectDescription = fxItem[1] as string;
                            }
                            return;
                        }
                    }
                }
                // check if it's "My Composition's path"
                if (FxCategoriesMyEffectCompositions != null)
                {
                    if ((FxCategoriesMyEffectCompositions[0] as string) == _CurrentCategory)
                    {
                        CurretEffectName = (FxCategoriesMyEffectCompositions[0] as string);
                        if (FxCategoriesMyEffectCompositions.Count > 3)
                        {
                            CurretEffectDescription = FxCategoriesMyEffectCompositions[3] as string;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the Filter-type category tree from the category list and add-ons, wiring the
        /// selection command into it. It appends the compositions category, then assigns the result
        /// through Categories so bindings are notified.
        /// </summary>
        public void RebuildFxCategories()
        {
            uint filterAssetType = AssetDbHelper.GetTypeId("Filter");
            FxCategoriesCollection tempCategory = FxCategoriesCollection.GetCategories(
                                                                            DbEffectTypeFlags.Allowed
                                                                            , filterAssetType
                                                                            , this.SelectCategoryCommand
                                                                            , FxCategoriesList
                                                                            , FxCategoriesAddon);

            //Add My Effect Compositions
            tempCategory.AddMyEffectCompositionsCategory(FxCategoriesMyEffectCompositions);

            Categories = tempCategory;
        }

        /// <summary>
        /// When the pointer leaves the library, the hovered effect's text gives way to the current
        /// category's text.
        /// </summary>
        public void OnEffectLibMouseLeave()
        {
            ResetEffectDescription();
        }

        private void EffectsLibrary_BrowserItemTapped(object sender, BrowserItemTappedEventArgs e)
        {
        }
        
        /// <summary>
        /// Finds the fx record either directly or through a sub-record's super record. It builds
        /// the operator id from the record's three guids and shows the effect manager's name and
        /// description. If any step yields nothing, it falls back to the category text.
        /// </summary>
        private void EffectsLibrary_RefreshEffectDescript(IDbObject dbo)
        {
            DbFxRecord fxRecord = dbo.Record as DbFxRecord;
            if (fxRecord == null)
            {
                DbSubRecord dbSubRecord = dbo.Record as DbSubRecord;
                if (dbSubRecord != null)
                {
                    fxRecord = dbSubRecord.SuperRecord as DbFxRecord;
                }
            }
            bool fxDefFound = false;
            if (fxRecord != null)
            {
                // Fetch the effect description from the effect definition
                OperatorId fxGuidUid = new OperatorId(fxRecord.EngineGuid, fxRecord.EffectGuid, fxRecord.UIGuid);
                var filterEffectManager = PublicInterface.Get<IEffectManager>();
                if (filterEffectManager != null)
                {
                    var filterEffectTypeDef = filterEffectManager.GetOperatorTypeDescription(fxGuidUid);
                    if (filterEffectTypeDef != null)
                    {
                        CurretEffectName = filterEffectTypeDef.name;
                        CurretEffectDescription = filterEffectTypeDef.description;
                        fxDefFound = true;
                    }
                }
            }

            if (!fxDefFound)
            {
                ResetEffectDescription();
            }
        }

        /// <summary>
        /// Reacts only to HoverRecord changes, where uint.MaxValue means nothing is hovered.
        /// Filters refresh effect text on the Effect tab, and videos or pictures call
        /// RefreshVideoDescript on the Content tab.
        /// </summary>
        private void EffectsLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "HoverRecord")
            {
                var browser = sender as IMediaLibraryModel;  //fx browser
                uint hoverRecord = browser.HoverRecord;
                if (hoverRecord != uint.MaxValue)
                {
                    IDbObject dbo = browser.GetDbObject(hoverRecord);
                    if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter")
                                && CurMaskTab == CurMaskTabType.Effect)
                    {
                        EffectsLibrary_RefreshEffectDescript(dbo);
                    }
                    if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Video")
                               && CurMaskTab == CurMaskTabType.Content)
                    {
                        EffectsLibrary_RefreshVideoDescript(dbo);
                    }

                    if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Picture")
                                && CurMaskTab == CurMaskTabType.Content)
                    {
                        EffectsLibrary_RefreshVideoDescript(dbo);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first executed object is used. An empty or null list does nothing.
        /// </summary>
        private void EffectsLibrary_BrowserItemExecute(object sender, BrowserItemExecuteEventArgs e)
        {
            if (null == e.ExecutedDbObjects || 0 == e.ExecutedDbObjects.Count)
                return;

            IDbObject item = e.ExecutedDbObjects[0];
            AddShapePanelSourceImpl(item);
        }
        
        /// <summary>
        /// When either library is visible, a filter goes to AddEffectImpl only if the effect
        /// library is shown, and a video or picture goes to AddPanelSourceImpl only if the panel
        /// asset library is shown. Otherwise, on the Shape tab, a video or picture goes to
        /// AddShapeSourceImpl. Any other asset type is ignored.
        /// </summary>
        private void AddShapePanelSourceImpl(IDbObject dbo)
        {
            if (dbo == null)  return;
            uint assetType = (uint)dbo.Record.AssetType;

            if (ShowEffectLibrary || ShowPanelAssetLibrary)
            {
                if (assetType == AssetDbHelper.GetTypeId("Filter") && ShowEffectLibrary)
                {
                    AddEffectImpl(dbo, true);
                }
                else if (assetType == AssetDbHelper.GetTypeId("Video") && ShowPanelAssetLibrary)
                {
                    AddPanelSourceImpl(dbo, true);
                }
                else if (assetType == AssetDbHelper.GetTypeId("Picture") && ShowPanelAssetLibrary)
                {
                    AddPanelSourceImpl(dbo, true);
                }
            }
            else if (CurMaskTab == CurMaskTabType.Shape)
            {
                if (assetType == AssetDbHelper.GetTypeId("Video") || assetType == AssetDbHelper.GetTypeId("Picture"))
                {
                    AddShapeSourceImpl(dbo, true);
                }
            }
            
        }

        private void EffectLibrary_SelectionModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        
        /// <summary>
        /// A null category clears the pattern, which hides the library. Filter and Transition
        /// categories get a text query, the compositions category gets an empty pattern with
        /// thumbnails, and any other type only refreshes the view. ShowEffectLibrary is notified in
        /// every case.
        /// </summary>
        public void SetFXLibraryFilter(EffectCategory effectCategory)
        {
            if (effectCategory == null)
            {
                this.M_EffectLib.CurrentViewFilter.SearchPattern = null;
            }
            else
            {
                if (effectCategory.AssetType == AssetDbHelper.GetTypeId("Filter")
                            || effectCategory.AssetType == AssetDbHelper.GetTypeId("Transition")) // Filter and Transition categories
                {
                    string filterCategory = effectCategory.Path;

                    EffectCategory subEffectCategory = effectCategory;
                    // Descends through selected subcategories so the query uses the deepest
                    // selected path.
                    while (subEffectCategory != null && subEffectCategory.SelectedSubCategory != null && subEffectCategory.IsSubCategorySelected)
                    {
                        subEffectCategory = subEffectCategory.SelectedSubCategory;
                        filterCategory = subEffectCategory.Path;
                    }
                    bool CheckFollowObject = true;
                    // For the translated Motion Tracking group, scans every other track for clips
                    // in this clip's range. Follow Object entries are kept only if such a clip
                    // exists.
                    if (filterCategory.CompareTo(StringTranslator.GetString("__AUTO__Motion Tracking")) == 0)
                    {
                        //check sequence effect
                        uint curClipIndexTmp = _clipIndex;
                        uint trackIndexTmp = _trackIndex;

                        MTime curClipPosition = (MTime)_track.GetClipTime(curClipIndexTmp, 0);
                        MTime curClipDuration = (MTime)(_track.GetClipTime(curClipIndexTmp, 1));
                        uint trackCount = _seq.GetTrackCount();
                        for (uint trackIndex = 0; trackIndex < trackCount; trackIndex++ )
                        {
                            if (trackIndex != trackIndexTmp)
                            {
                                ITrack track = _seq.GetTrack(trackIndex);
                                uint clipCount = (uint)0;
                                uint endExclusive = (uint)0;
                                // GetRange yields the half-open clip index range from clipCount up
                                // to endExclusive.
                                if (track.GetRange(curClipPosition, curClipDuration, out clipCount, out endExclusive))
                                {
                                    for (var i = clipCount; i < endExclusive; i++)
                                    {
                                        
                                        var clipObject = track.GetClip(i);
                                        ObjectType thetpe = clipObject.ObjectType;
                                        // Any video, audio, opaque, buffered movie, image or title
                                        // clip on another track in that range turns off the Follow
                                        // Object exclusion.
                                        if (thetpe == ObjectType.Video || thetpe == ObjectType.Audio
                                            || thetpe == ObjectType.OpaqueClip || thetpe == ObjectType.BufferedMovieClip
                                            || thetpe == ObjectType.Image || thetpe == ObjectType.Title)
                                        {
                                            CheckFollowObject = false;
                                        }
                                    }

                                }
                            }
                        }

                    }

                    // Matches the exact group or any group under it. For path A/B the trailing
                    // slash admits A/B and A/B/C but not A/BC. The first form additionally
                    // excludes the translated Follow Object term from both alternatives.
                    String searchString = "";
                    if (CheckFollowObject)
                    {
                        searchString = "\"effectgroup:exact:" + filterCategory
                            + "\" AND NOT \"" + StringTranslator.GetString("__AUTO__Follow Object")
                            + "\" OR \"effectgroup:starts:" + filterCategory + "/\" AND NOT \""
                            + StringTranslator.GetString("__AUTO__Follow Object") + "\"";
                    }
                    else
                    {
                        searchString = "\"effectgroup:exact:" + filterCategory + "\" OR \"effectgroup:starts:" + filterCategory + "/\"";
                    }

                    // Reapplying the same query, or an empty path, clears the filter, so selecting
                    // an already shown category again hides the list.
                    if (searchString == this.M_EffectLib.CurrentViewFilter.SearchPattern
                        || string.IsNullOrEmpty(filterCategory))
                    {
                        SetFXLibraryFilter(null);
                        return;
                    }

                    this.M_EffectLib.CurrentViewFilter.SearchPattern = searchString;
                    this.M_EffectLib.ItemDisplayOptions = ItemDisplayOptions.LineItems; // Clear grid options
                    this.M_EffectLib.SortKey = BrowserSortKey.AssetType;
                    this.M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(new uint[] { AssetDbHelper.GetTypeId("Filter") });
                    // Only privileged records are listed on this branch.
                    this.M_EffectLib.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.Privileged; // Hide "My Composition"
                }
                else if (effectCategory.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString)) // My Composition's path
                {
                    // An empty rather than null pattern keeps ShowEffectLibrary able to return
                    // true for compositions.
                    this.M_EffectLib.CurrentViewFilter.SearchPattern = string.Empty; // Force non-null string
                    this.M_EffectLib.ItemDisplayOptions = ItemDisplayOptions.LargeThum;
                    this.M_EffectLib.SortKey = BrowserSortKey.Alphabetical;
                    this.M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(new uint[] { AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString) });
                    this.M_EffectLib.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.None; // See all, including "My Composition"
                }

                // Both asset-type branches, and unmatched types, end with an immediate view
                // refresh.
                this.M_EffectLib.IsUpdateViewEnabled = true;
                this.M_EffectLib.UpdateDbViewImmediate();
            }
            OnPropertyChanged("ShowEffectLibrary");
        }
#endregion
    }
}
