/*
 * Backs an editor for one transition on a sequence track. It finds the transition, its track and
 * its sequence from the objects passed in through objData. It then hooks the document and loads
 * the preview range, the start and end adjust-point lists and the two still frames. Edits to the
 * adjust points go back as interpolation commands, and transition drags go out as sequence
 * fade-adjust commands. Document change events are posted to the dispatcher captured in the
 * constructor; there, a modified transition reloads the points and a modified track recomputes the
 * range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UEIPCS;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor
{
    class MorphingTransitionEditorModel: EditorModel, IMorphingTransitionEditorModel, IPublicInterface
    {
        #region Constructor

        /// <summary>
        /// Captured on the thread that builds the model; OnDocumentChanged uses it to move document
        /// events onto that thread before they touch bound properties.
        /// </summary>
        private Dispatcher _uiDispatcher;

        /// <summary>
        /// Builds the three nested models, wires them to each other and registers each one as a
        /// nested model of this editor.
        /// </summary>
        public MorphingTransitionEditorModel() : base()
        {
            UEIPAdapter.Trace("MorphingTransitionEditor", "Open");
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MorphingTransitionEditorModel()"))
            {
                // Must be read here on the constructing thread, because
                // Dispatcher.CurrentDispatcher returns the dispatcher of whatever thread calls it.
                _uiDispatcher = Dispatcher.CurrentDispatcher;

                // create our internal models
                _panZoomModel = ClassTypeImplementingInterface.CreateInstance<IPanZoomModel>();
                AddNestedModel(_panZoomModel);

                _editorBBModel = ClassTypeImplementingInterface.CreateInstance<IEditorBottomBarModel>();
                // The bottom bar shares the same pan-zoom instance that was registered above, and
                // it starts in fit-to-frame mode.
                _editorBBModel.PanZoomModel = _panZoomModel;
                if (_editorBBModel.PanZoomModel != null)
                    _editorBBModel.PanZoomModel.PanZoomState = PanZoomStates.VideoFitToFrame;
                // Only the pan-zoom toolbar and slider are shown; no other bottom-bar elements are
                // enabled.
                _editorBBModel.Elements = EditorBottomBarElements.PanZoomTB |
                                             EditorBottomBarElements.PanZoomSlider;
                AddNestedModel(_editorBBModel);

                _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
                if (_previewModel != null)
                {
                    _previewModel.M_Player.PlaybackQualityMode = PlaybackQuality.Maximum;
                    // This subscription is removed again in Shutdown, so the preview model keeps
                    // no reference back to this editor after close.
                    _previewModel.PropertyChanged += OnPreviewModelChanged;
                }

                AddNestedModel(_previewModel);

            }
        }

        /// <summary>
        /// Runs the base initialization first, then hands this model to the bottom bar so it can
        /// bind to the fully initialized editor.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MorphingTransitionEditorModel::Initialize"))
            {
                base.Initialize(info);

                //add for editorUE
                if (null != _editorBBModel)
                    _editorBBModel.Initialize(this);
            }
        }
        /// <summary>
        /// Unhooks the preview handler, shuts down the base model and then releases the document
        /// event. It returns true whatever the base call returned.
        /// </summary>
        public override bool Shutdown()
        {
            UEIPAdapter.Trace("MorphingTransitionEditor", "Close");
            if (_previewModel != null)
                _previewModel.PropertyChanged -=  OnPreviewModelChanged;
            
            base.Shutdown();
             
            // Make sure we release the timeline since we have to show it
            CloseDocument();
            return true;
        }

        #endregion internal models

        #region Models

        /// <summary>
        /// Gets the editor bottom bar model used by this model.
        /// </summary>
        public IEditorBottomBarModel EditorBottomBarModel
        {
            get { return _editorBBModel; }
        }

        /// <summary>
        /// Gets the pan zoom model used by this model.
        /// </summary>
        public IPanZoomModel PanZoomModel
        {
            get { return _panZoomModel; }
        }

        /// <summary>
        /// Gets the player model used by this custom preview model. 
        /// </summary>
        public IPreviewMediaPlayerModel PreviewModel
        {
            get { return _previewModel; }
        }

        #endregion models

        #region OpenEditor Parameters

        /// <summary>
        /// The fields below are filled by the objData setter. _trackIndex and _clipIndex locate the
        /// transition's clip inside _parentTrack and are used by the range, frame and command code.
        /// </summary>
        private IEditorBottomBarModel _editorBBModel;
        private IPanZoomModel _panZoomModel;
        private IPreviewMediaPlayerModel _previewModel;
        private ITrack _parentTrack;
        private ISequence _parentSequence;
        private ISequence _rootSequence;
        private uint _trackIndex;
        private uint _clipIndex;
        private ITransition _transition;

        /// <summary>
        /// Setting objData resolves the editing context. The base value is stored first, and a null
        /// value returns at once without clearing the earlier state.
        /// </summary>
        public override object objData
        {
            set
            {
                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MorphingTransitionEditorModel::objData::set"))
                {
                    base.objData = value;

                    if (objData == null)
                        return;

                    // Track and sequence are reset so stale values from an earlier object list
                    // cannot survive; _transition is not reset here.
                    _parentTrack = null;
                    _parentSequence = null;

                    if (objData is ObjectsInDocument)
                    {
                        ObjectsInDocument objsInDoc = objData as ObjectsInDocument;
                        // The document is looked up by the id carried in ObjectsInDocument, and
                        // its root object is taken as the fallback sequence.
                        var docs = AppFramework.PublicInterface.Get<IDocumentManager>();
                        IDocument doc = docs.GetDocument(objsInDoc.Document.DocumentId);
                        _rootSequence = doc.GetObject(doc.RootObjectId).As<ISequence>();
                        if (doc != null)
                        {
                            // Scanning starts at index 1, so the first entry of AllObjects is
                            // skipped. A later object of the same kind replaces an earlier one, so
                            // the last track, sequence and transition in the list win.
                            for (int i = 1; i < objsInDoc.AllObjects.Length; ++i)  // go through the list and get our objects!
                            {
                                ITrack track = doc.GetObject(objsInDoc.AllObjects[i]).As<ITrack>();
                                if (track != null) { _parentTrack = track; }

                                ISequence sequence = doc.GetObject(objsInDoc.AllObjects[i]).As<ISequence>();
                                if (sequence != null) { _parentSequence = sequence; }

                                ITransition transition = doc.GetObject(objsInDoc.AllObjects[i]).As<ITransition>();
                                if (transition != null) { _transition = transition; }
                            }
                            // When the list held no sequence, the root sequence of the document is
                            // used instead.
                            if (_parentSequence == null)
                            {
                                ISequence seq = _rootSequence;
                                if (seq != null)
                                    _parentSequence = seq;
                            }
                            if (_parentSequence != null && _parentTrack != null && _transition != null)
                            {
                                //get transition type and transition clip index
                                _parentSequence.GetTrackAndIndex(objsInDoc.ObjectID, out _trackIndex, out _clipIndex);
                                ITransition trans = _parentTrack.GetFadeIn(_clipIndex);
                                if (trans != null && trans.ObjectId == _transition.ObjectId)
                                {
                                    _transitionType = TransitionType.FadeIn;
                                }
                                trans = _parentTrack.GetFadeOut(_clipIndex);
                                if (trans != null && trans.ObjectId == _transition.ObjectId)
                                {
                                    _transitionType = TransitionType.FadeOut;
                                }
                            }
                            if (_parentSequence != null)
                            {
                                //get video format
                                ISource sequenceInfo = _parentSequence.As<ISource>();
                                // These defaults are kept only when the sequence reports no video
                                // source info at time zero; otherwise the sequence's own format
                                // replaces them.
                                VideoFormat videoFormat = new VideoFormat();
                                videoFormat.FrameLength = 0.03333333333333333;
                                videoFormat.PixelX = 0;
                                videoFormat.PixelY = 0;
                                videoFormat.PixelAspect = 1.0;
                                videoFormat.InterlacedType = InterlacedType.Progressive;
                                videoFormat.StereoscopicType = StereoscopicType.None;
                                videoFormat.Bitrate = 0;
                                VideoSourceInfo clipVsi;
                                if (sequenceInfo.GetVideoSourceInfo(new MTime(0), out clipVsi))
                                {
                                    videoFormat=  clipVsi.VideoFormat;
                                }
                                VideoFormat = videoFormat;
                            }

                            // The edited object's id becomes the source id, which triggers the
                            // name update, the range load and the frame load inside SetDocument.
                            SetDocument(doc, objsInDoc.ObjectID);
                        }
                    }
                }
            }
        }
        

        public VideoFormat VideoFormat
        {
            get;
            set;
        }
        #endregion
     
        #region Model Parameters

        /// <summary>
        /// The source id for transition timeline
        /// </summary>
        private ID _sourceID;
        /// <summary>
        /// Setting the id also retitles the editor: when a document is open and the object is a
        /// base clip, Name becomes that clip's name.
        /// </summary>
        private ID SourceID
        {
            get{ return _sourceID; }
            set{
                _sourceID = value;
                if (_document != null)
                {
                    var obj = _document.GetObject(_sourceID);
                    if (obj != null && obj.Is<IBaseClip>())
                    {
                        IBaseClip clip = obj.As<IBaseClip>();
                        Name = clip.Name;
                    }
                }
            }
        }
        
        #endregion


        #region Document

        /// <summary>
        /// Gets the document associated with this transition.
        /// </summary>
        public IDocument Document
        {
            get { return _document; }
        }

        private IDocument _document;
        /// <summary>
        /// Holds uint.MaxValue while no document is attached, and the document version recorded by
        /// SetDocument while one is.
        /// </summary>
        uint _initialDocumentVersion = uint.MaxValue;
        /// <summary>
        /// Releases the document associated with this timeline model.
        /// </summary>
        private void CloseDocument()
        {


            if (_document != null)
            {
                _document.DocumentChanged -= OnDocumentChanged;
            }

            _document = null;
            _initialDocumentVersion = uint.MaxValue;

        }

        /// <summary>
        /// This method hooks up the document to this timeline.
        /// </summary>
        /// <param name="document">Document containing sequence being edited.</param>
        /// <param name="sourceID">SourceID of the container being displayed in the timeline editor.</param>
        public void SetDocument(IDocument document, ID sourceID)
        {
            // always close the document first, this will unhook our events and free things up
            CloseDocument();

            // if we were NOT passed a document on purpose, rely on the above behaviour and exit
            if (document == null)
                return;

            // The document is refreshed before subscribing and before its version is recorded, so
            // the stored version matches the snapshot being read.
            _document = document;
            _document.Refresh();
            _document.DocumentChanged += OnDocumentChanged;

            _initialDocumentVersion = _document.DocumentVersion;
            
            SourceID = sourceID; // must be set before ViewModel initialization
            
            // Order matters here. UpdatePreviewRange ends in UpdateTransitionRange, which sets
            // TlRecIn, TlRecOut, TlDur and TlCT, and LoadStartAndEndframe reads those values to
            // pick its frame positions.
            UpdatePreviewRange();
            SetAdjustPointListFromTransition();
            LoadStartAndEndframe();
        }

        /// <summary>
        /// Can run on any thread. Events from a different document are dropped, and the rest are
        /// posted to the UI dispatcher with the document as the first argument and the change args
        /// as the second.
        /// </summary>
        void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Only handle events from our document
            IDocument document = sender as IDocument;

            if (_document != null && _document == document && _uiDispatcher != null)
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Send, new OnDocumentChangedDelegate(OnDocumentChangedUIThread), document, new object[] { e });
            }
        }

        protected delegate void OnDocumentChangedDelegate(IDocument Document, DocumentChangedEventArgs changedArgs);
        /// <summary>
        /// Checks the document again because it may have been closed or replaced between posting
        /// and running. After any non-empty change list it raises Dirty once.
        /// </summary>
        void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
        {
            if (_document == null || _document != Document)
                return;

            Document.Refresh();
            // With no change infos the document is still refreshed, but nothing is reloaded and
            // Dirty is not raised.
            if (changedArgs.ChangedInfos == null || changedArgs.ChangedInfos.Count == 0)
                return;
            bool hasChangeOnTimeline = false;
            foreach (ObjectChangedInfo ci in changedArgs.ChangedInfos)
            {
                IObjectSnapshot obj = Document.GetObject(ci.ObjectId);
                ITransition trans = null;
                ITrack track = null;
                // An object that is gone from the snapshot yields null for both casts and is
                // ignored below.
                if (obj != null)
                {
                    trans = obj.As<ITransition>();
                    track = obj.As<ITrack>();
                }
                switch (ci.ChangeType)
                {
                    case ObjectChangeType.Modified:
                        // A modified transition means its keyframes may have changed, so both
                        // adjust-point lists are reloaded from it.
                        if (trans != null)
                        {
                            SetAdjustPointListFromTransition();
                        }
                        else if (track != null)//transition timeline changed
                        {
                            UpdatePreviewRange();
                            // After an undo the clip positions may have moved back, so the still
                            // frames are reloaded along with the range.
                            if (changedArgs.ChangeType == DocumentChangeType.Undone)
                                LoadStartAndEndframe();
                        }
                        break;
                    default:
                        break;
                }

            }           
            OnPropertyChanged("Dirty");
        }
        #endregion

        #region Tween Adjust Points

        private List<Point> _startFrameAdjustPointList;
        /// <summary>
        /// Both adjust-point setters raise the shared "AdjustPointList" notification, and only when
        /// a different list instance is assigned.
        /// </summary>
        public List<Point> StartFrameAdjustPointList
        {
            get
            {
                return _startFrameAdjustPointList;
            }
            set
            {
                if (_startFrameAdjustPointList != value)
                {
                    _startFrameAdjustPointList = value;
                    OnPropertyChanged("AdjustPointList");
                }
            }
        }
        private List<Point> _endFrameAdjustPointList;
        public List<Point> EndFrameAdjustPointList
        {
            get
            {
                return _endFrameAdjustPointList;
            }
            set
            {
                if (_endFrameAdjustPointList != value)
                {
                    _endFrameAdjustPointList = value;
                    OnPropertyChanged("AdjustPointList");
                }
            }
        }
        /// <summary>
        /// Picks the list by canvas name, compared in lower case, so "StartFrameAdjustPointCanvas"
        /// and "startframeadjustpointcanvas" both match. Any other name is ignored. The new list is
        /// stored first and then written to the transition as a command.
        /// </summary>
        public void OnAdjustPointListChanged(List<Point> adjustPointList,string canvasName)
        {
            if (canvasName.ToLower().Equals("startframeadjustpointcanvas"))
            {
                StartFrameAdjustPointList = adjustPointList;
                DoAdjustPointListCmd(MorphingTransitionHelper.StartFrameAdjustPointListParameterIDX, MorphingTransitionHelper.StartFrameAdjustPointListParameterIDY);
            }
            else if (canvasName.ToLower().Equals("endframeadjustpointcanvas"))
            {
                EndFrameAdjustPointList = adjustPointList;
                DoAdjustPointListCmd(MorphingTransitionHelper.EndFrameAdjustPointListParameterIDX, MorphingTransitionHelper.EndFrameAdjustPointListParameterIDY);
            }


        }
        /// <summary>
        /// The X/Y parameter id pair picks which stored list is written. A pair that matches
        /// neither start nor end does nothing. The helper receives the frame length from
        /// VideoFormat, and a null command is not executed.
        /// </summary>
        private void DoAdjustPointListCmd(int parameterIDX,int parameterIDY)
        {
            IEffectInterpolationCommand cmdSi = null;
            if (parameterIDX == MorphingTransitionHelper.StartFrameAdjustPointListParameterIDX && parameterIDY == MorphingTransitionHelper.StartFrameAdjustPointListParameterIDY)
            {
                cmdSi = MorphingTransitionHelper.GetAdjustPointListCmd(StartFrameAdjustPointList, _transition, parameterIDX, parameterIDY, VideoFormat.FrameLength);
            }
            else if (parameterIDX == MorphingTransitionHelper.EndFrameAdjustPointListParameterIDX && parameterIDY == MorphingTransitionHelper.EndFrameAdjustPointListParameterIDY)
            {
                cmdSi = MorphingTransitionHelper.GetAdjustPointListCmd(EndFrameAdjustPointList, _transition, parameterIDX, parameterIDY, VideoFormat.FrameLength);
            }
            else
            {
                return;
            }
            if (cmdSi != null)
                CommandSequence.Execute(cmdSi);
        }

        private double _visibleTimespan;
        /// <summary>
        /// Together with VisibleStartTime this gives the visible window of the transition timeline;
        /// UpdatePreviewRange sets both to the preview clip range.
        /// </summary>
        public double VisibleTimespan
        {
            get
            {
                return _visibleTimespan;
            }
            set
            {
                if (_visibleTimespan != value)
                {
                    _visibleTimespan = value;
                    OnPropertyChanged("VisibleTimespan");
                }
            }
        }
        private double _visibleStartTime;
        public double VisibleStartTime
        {
            get
            {
                return _visibleStartTime;
            }
            set
            {
                if (_visibleStartTime != value)
                {
                    _visibleStartTime = value;
                    OnPropertyChanged("VisibleStartTime");
                }
            }
        }
        ImageSource _startFrame;
        public ImageSource StartFrame
        {
            get
            {
                return _startFrame;
            }
            set
            {
                if (_startFrame != value)
                {
                    _startFrame = value;
                    OnPropertyChanged("StartFrame");
                }
            }
        }
        ImageSource _endFrame;
        public ImageSource EndFrame
        {
            get
            {
                return _endFrame;
            }
            set
            {
                if (_endFrame != value)
                {
                    _endFrame = value;
                    OnPropertyChanged("EndFrame");
                }
            }
        }
        private TransitionType _transitionType;
        private bool _hasOverlapIn = false;
        private bool _hasOverlapOut = false;
        /// <summary>
        /// Writes the backing fields directly, so the property setters do not fire twice, and then
        /// raises one notification. A list with fewer than two points, including the empty list
        /// returned when no keyframes exist, is replaced by the default five points.
        /// </summary>
        private void SetAdjustPointListFromTransition()
        {
            _startFrameAdjustPointList = LoadAdjustPointListFromTransition(MorphingTransitionHelper.StartFrameAdjustPointListParameterIDX, MorphingTransitionHelper.StartFrameAdjustPointListParameterIDY);
            _endFrameAdjustPointList = LoadAdjustPointListFromTransition(MorphingTransitionHelper.EndFrameAdjustPointListParameterIDX, MorphingTransitionHelper.EndFrameAdjustPointListParameterIDY);
            if (_startFrameAdjustPointList.Count < 2)
            {
                _startFrameAdjustPointList = GetInitAdjustPointList();
            }
            if (_endFrameAdjustPointList.Count < 2)
            {
                _endFrameAdjustPointList = GetInitAdjustPointList();
            }
            OnPropertyChanged("AdjustPointList");
        }
        /// <summary>
        /// load the adjust point list from the transition
        /// X: Source X parameter against time!
        /// Y: Source Y parameter against time!
        /// </summary>
        private List<Point> LoadAdjustPointListFromTransition(int parameterIDX,int parameterIDY)
        {
            // Returns an empty list when there is no transition, no source property, a missing
            // parameter, or keyframe counts that differ or are zero.
            List<Point> retList = new List<Point>();
            //load keyframes from db - including tangents
            if (_transition == null) return retList;
            IOperatorProperty opProperty = _transition.GetProperty(SourceCategories.Source);
            if (opProperty != null)
            {
                IParameter parameterIDX_X = opProperty.GetParameter(parameterIDX);
                IParameter parameterIDY_X = opProperty.GetParameter(parameterIDY);
                IList<Keyframe> keyframesX = parameterIDX_X == null ? null : parameterIDX_X.Keyframes;
                IList<Keyframe> keyframesY = parameterIDY_X == null ? null : parameterIDY_X.Keyframes;
                if (keyframesX != null && keyframesY != null && keyframesX.Count == keyframesY.Count && keyframesX.Count!=0)
                {
                    // Point i pairs the X parameter's value at the time of its i-th keyframe with
                    // the Y parameter's value at the time of its own i-th keyframe. Each value is
                    // read through InterpolatedValue at that keyframe time.
                    for (int i = 0; i < keyframesX.Count; i++)
                    {
                        Keyframe kf = keyframesX[i];
                        ParameterPoint pp = kf.key;
                        double tx = pp.Time;
                        double ty = keyframesY[i].key.Time;
                        double x = (parameterIDX_X.InterpolatedValue(tx) as TypedParameterValue<double>).Value;
                        double y = (parameterIDY_X.InterpolatedValue(ty) as TypedParameterValue<double>).Value;
                        Point v = new Point(x, y);
                        retList.Add(v);
                    }
                }
            }
            return retList;
        }
        /// <summary>
        /// Gives five points evenly spaced across x from 0 to 1, all at y = 0.5, that is x = 0,
        /// 0.25, 0.5, 0.75 and 1.
        /// </summary>
        private List<Point> GetInitAdjustPointList()
        {
            List<Point> retList = new List<Point>();
            Point zeroPoint=new Point(0,0.5);
            Point quarterPoint = new Point(0.25, 0.5);
            Point halfPoint = new Point(0.5, 0.5);
            Point threeQuarterPoint = new Point(0.75, 0.5);
            Point onePoint = new Point(1, 0.5);

            retList.Add(zeroPoint);
            retList.Add(quarterPoint);
            retList.Add(halfPoint);
            retList.Add(threeQuarterPoint);
            retList.Add(onePoint);

            return retList;
        }
        /// <summary>
        /// The helper turns the transition type and the timeline values into two positions, and a
        /// frame is read at each position on the transition's track.
        /// </summary>
        private void LoadStartAndEndframe()
        {
            if (_parentSequence == null) { return; }
                       

            MTime startArg=0;
            MTime endArg = 0;
            MorphingTransitionHelper.GetStartFrameAndEndFramePosition(_transitionType, TlRecIn, TlRecOut, TlDur, TlCT, VideoFormat.FrameLength, ref startArg, ref endArg);
            StartFrame = MorphingTransitionHelper.GetFrameFromSeqence(_parentSequence, _trackIndex, startArg);
            EndFrame = MorphingTransitionHelper.GetFrameFromSeqence(_parentSequence, _trackIndex, endArg);
            //no frame,just for black image
            if (StartFrame == null || EndFrame == null)
            {                
                // A frame taken halfway through the range, for example at 13 when TlRecIn is 9 and
                // TlRecOut is 17, only supplies the format and size for a black image. If it is
                // missing too, the missing frames stay null.
                BitmapSource middleFrame = MorphingTransitionHelper.GetFrameFromSeqence(_parentSequence, _trackIndex, ((TlRecIn + TlRecOut) / 2));
                if(middleFrame==null)
                    return;
                BitmapSource blackImage = MorphingTransitionHelper.GetBlackFrameWithSameFormatAndSize(middleFrame);
                // When both frames are missing, StartFrame and EndFrame receive the same black
                // image instance.
                if (StartFrame == null)
                {
                    StartFrame =  blackImage;
                }
                if (EndFrame == null)
                {
                    EndFrame =  blackImage;
                }
            }
        }

        #endregion 


        #region Source Category PropertyChange
        /// <summary>
        /// The four timeline values are set by UpdateTransitionRange: the clip range widened by its
        /// overlaps, plus the transition duration and the clip-transition value from the track.
        /// </summary>
        public MTime TlRecIn
        {
            get; 
            set;
        }
        public MTime TlRecOut
        {
            get; 
            set;
        }
        public MTime TlDur
        {
            get; 
            set;
        }
        public MTime TlCT
        {
            get; 
            set;
        }

        #endregion SourceCategories.Source to update the UI

        #region Transition Timeline Properties

        public double IntroStartTime
        {
            get
            {
                return TlRecIn;
            }
        }
        /// <summary>
        /// Example for a fade-in with TlRecIn = 10, TlRecOut = 20, TlCT = 2 and TlDur = 4: the
        /// intro lasts 2 + 4 / 2 = 4, so it runs from 10 to 14. For a fade-out it is 0.
        /// </summary>
        public double IntroDuration
        {
            get
            {
                if (_transitionType == TransitionType.FadeIn)
                {
                    return TlCT + TlDur / 2;                    
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// For that same fade-in the emphasis starts at 10 + 2 + 2 = 14. For a fade-out it is
        /// reported as 0.
        /// </summary>
        public double EmphasisStartTime
        {
            get
            {
                if (_transitionType == TransitionType.FadeIn)
                {
                    return TlRecIn + TlCT  + TlDur / 2;
                }
                else
                {
                    return 0;                   
                }
            }
        }
        /// <summary>
        /// For the fade-in example this is 20 - 14 = 6. For a fade-out it is ExtroStartTime minus
        /// zero, so the emphasis covers everything before the extro.
        /// </summary>
        public double EmphasisDuration
        {
            get
            {
                if (_transitionType == TransitionType.FadeIn)
                {
                    return TlRecOut - EmphasisStartTime;
                }
                else
                {
                    return ExtroStartTime - EmphasisStartTime;
                }
            }
        }

        /// <summary>
        /// For a fade-out with TlRecOut = 20, TlCT = -3 and TlDur = 4 the extro starts at 20 - 3 -
        /// 2 = 15. For a fade-in it starts at TlRecOut, which leaves an extro of zero length.
        /// </summary>
        public double ExtroStartTime
        {
            get
            {
                if (_transitionType == TransitionType.FadeIn)
                {
                    return TlRecOut;
                }
                else
                {
                    return TlRecOut + TlCT - TlDur / 2; 
                }
            }
        }
        /// <summary>
        /// For the fade-out example this is 20 - 15 = 5, and for any fade-in it is 0.
        /// </summary>
        public double ExtroDuration
        {
            get
            {
                return TlRecOut - ExtroStartTime;
            }
        }
        /// <summary>
        /// True only for a fade-in whose in-overlap flag is clear; the opacity properties below dim
        /// the parts that cannot be adjusted.
        /// </summary>
        public bool AdjustFadeIn
        {
            get
            {
                return _transitionType == TransitionType.FadeIn && !_hasOverlapIn;
            }
        }
        public bool AdjustFadeOut
        {
            get
            {
                return _transitionType == TransitionType.FadeOut && !_hasOverlapOut;
            }
        }
        
        /// <summary>
        /// Gives full opacity when the fade-in can be adjusted and 0.6 otherwise.
        /// </summary>
        public double OpacityFadeIn
        {
            get
            {
                return AdjustFadeIn?1.0:0.6;
            }
        }
        public double OpacityFadeOut
        {
            get
            {
                return AdjustFadeOut ? 1.0 : 0.6;
            }
        }
        #endregion

        #region Preview
        /// <summary>
        /// Only the OriginalSize change is handled; it is copied to the pan-zoom model's
        /// OriginalContentSize.
        /// </summary>
        private void OnPreviewModelChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "OriginalSize")
            {
                _panZoomModel.OriginalContentSize = _previewModel.OriginalSize;
            }
      
        }
        
        /// <summary>
        /// Works out the span the preview plays and shows. It starts from the clip found by the
        /// source id and widens it by one adjacent clip when that clip touches it on the side of
        /// the transition.
        /// </summary>
        private void UpdatePreviewRange()
        {
            if (_parentTrack == null || _parentSequence == null 
                || _previewModel == null || _previewModel.M_Player == null)
                return;
            uint clipInd = _parentTrack.GetClipIndex(_sourceID);
            MTime currentIn = _parentTrack.GetRecIn(clipInd);
            MTime currentDur = _parentTrack.GetDuration(clipInd);
            MTime currentOut = currentIn + currentDur;
            
            // Example: the clip starts at 10 and lasts 5, and the previous clip starts at 6 and
            // ends exactly at 10. Then the range becomes 6 to 15 with a duration of 9. A gap or an
            // overlap leaves the range unchanged.
            if (_transitionType == TransitionType.FadeIn && clipInd > 0)
            {
                MTime prevOut = _parentTrack.GetRecIn(clipInd - 1) + _parentTrack.GetDuration(clipInd - 1);
                if (prevOut == currentIn)
                {
                    currentIn = _parentTrack.GetRecIn(clipInd - 1);
                    currentDur = currentOut - currentIn;
                }
            }
            else if (_transitionType == TransitionType.FadeOut && clipInd < _parentTrack.GetClipCount() - 1)
            {
                MTime nextIn = _parentTrack.GetRecIn(clipInd + 1);
                if (currentOut == nextIn)
                {
                    currentOut = _parentTrack.GetRecIn(clipInd + 1) + _parentTrack.GetDuration(clipInd + 1);
                    currentDur = currentOut - currentIn;
                }
            }
            // The sequence is loaded into the player only once; later calls only move the
            // positions and marks.
            if (!_previewModel.IsAssetLoaded)
                _previewModel.SetClip(_parentSequence, currentIn);

            VisibleStartTime = currentIn;
            VisibleTimespan = currentDur;
            _previewModel.M_Player.StartPos = currentIn;
            _previewModel.M_Player.EndPos = currentOut;

            // The same range is written to the player model, the player and the transport marks,
            // so all three stay in step.
            _previewModel.M_Player.Player.Start = currentIn;
            _previewModel.M_Player.Player.End = currentOut;
            _previewModel.M_Transport.MarkIn = currentIn;
            _previewModel.M_Transport.MarkOut = currentOut;
            UpdateTransitionRange();
        }       

        /// <summary>
        /// Uses _clipIndex from the objData setter and not the source-id lookup. It reads the
        /// clip's overlaps and the transition timing from the track, then notifies every derived
        /// timeline property.
        /// </summary>
        private void UpdateTransitionRange()
        {
            MTime overlapIn = _parentTrack.GetOverlapIn(_clipIndex);
            MTime overlapOut = _parentTrack.GetOverlapOut(_clipIndex);
            MTime origTlRecIn = _parentTrack.GetRecIn(_clipIndex);
            MTime origTlRecOut = _parentTrack.GetRecIn(_clipIndex) + _parentTrack.GetDuration(_clipIndex);
            // Example: with a rec-in of 10, a duration of 5, an overlap-in of 1 and an overlap-out
            // of 2, TlRecIn becomes 9 and TlRecOut becomes 17.
            MTime tlRecIn = origTlRecIn - overlapIn;
            MTime tlRecOut = origTlRecOut + overlapOut;

            //whether has the other transition;
            MTime recFadeIn = _parentTrack.GetRecFadeIn(_clipIndex);            
            MTime recFadeOut = _parentTrack.GetRecFadeOut(_clipIndex);
            MTime relFadein, relFadeOut;
            relFadein = recFadeIn - overlapIn;
            relFadeOut = recFadeOut + overlapOut;


            TlRecIn = tlRecIn;
            TlRecOut = tlRecOut;

            double ct;
            double outPos;
            double dur;
            bool hemidemisemiON;
            // Only the ct and dur outputs are kept. They come from the incoming transition for a
            // fade-in and from the outgoing one otherwise.
            if (_transitionType == TransitionType.FadeIn)
            {
                _parentTrack.GetClipTransitionIn(_clipIndex, out ct, out outPos, out dur, out hemidemisemiON);
                TlDur = dur;
                TlCT = ct;
            }
            else
            {
                _parentTrack.GetClipTransitionOut(_clipIndex, out ct, out outPos, out dur, out hemidemisemiON);
                TlDur = dur;
                TlCT = ct;
            }

            // The derived properties have no setters, so each one is notified here by name
            // whenever its inputs change.
            OnPropertyChanged("IntroStartTime");
            OnPropertyChanged("IntroDuration");
            OnPropertyChanged("EmphasisStartTime");
            OnPropertyChanged("EmphasisDuration");
            OnPropertyChanged("ExtroStartTime");
            OnPropertyChanged("ExtroDuration");
            OnPropertyChanged("OpacityFadeIn");
            OnPropertyChanged("OpacityFadeOut");
        }

        #endregion
        public string Description
        {
            get
            {
                return "MorphingTransition Editor Model";
            }
        }
        /// <summary>
        /// Customizable Name to display on the EditorWindow Title Bar.
        /// The default is the Editor's Description property.
        /// </summary>
        public virtual string EditorWindowName { get { return StringTranslator.GetString("MorphingTransitionEditorModel.EditorWindowName"); } }

        /// <summary>
        /// update the transition properties
        /// </summary>
        public void UpdateTransition(MTime from,MTime to,bool bChanging)
        {
            InvokeTransitionUpdate(from,to,bChanging);
        }
        /// <summary>
        /// Builds a fade-adjust command that shifts the edge at 'from' to 'to'. Example: from 12 to
        /// 13.5 gives a shift of 1.5 at position 12. It returns quietly if the registry or the
        /// command cannot be obtained.
        /// </summary>
        private void InvokeTransitionUpdate(MTime from, MTime to, bool bChanging)
        {
            ICommandRegistry cmdRegistry = AppFramework.PublicInterface.Get<ICommandRegistry>();
            if (cmdRegistry == null) return;

            var projectSettingsInspectorControlPanelModel = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();

            //Update Transition fadeIn
            ISequenceAdjustFadeCommand cmdTransition = cmdRegistry.CreateCommand<ISequenceAdjustFadeCommand>();
            if (cmdTransition == null) return;

            MTime shift = to - from;
            cmdTransition.Position = from;
            cmdTransition.Shift = shift;
            cmdTransition.TrackIndex = _trackIndex;
            cmdTransition.SetEditMode(SequenceEditMode.SlipTailHead);
            cmdTransition.SetSequence(_parentSequence.ObjectId);
            cmdTransition.SnapFrames = 1;
            // While bChanging is true the command runs as a simulation; otherwise it is a real
            // edit.
            cmdTransition.Simulate = bChanging;
            // Overlap mode follows the project-settings panel and is false when that panel model
            // is not available.
            cmdTransition.IsOverlap = projectSettingsInspectorControlPanelModel != null && projectSettingsInspectorControlPanelModel.IsOverLapOrMaintainTimeline;

            // Any exception thrown by executing the command is caught and discarded, so the caller
            // sees no failure.
            try
            {
                CommandSequence.Execute(cmdTransition);
            }
            catch
            {
            }

        }


    }
}
