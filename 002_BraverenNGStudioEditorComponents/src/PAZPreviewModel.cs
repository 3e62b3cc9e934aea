/*
 * Drives a pan-and-zoom preview for one clip along one of two playback paths chosen by IsVideo. A
 * video source is opened in the PAZPlayer and shown in its inlay. Any other source plays through
 * NoVideoSourcePlayerModel, and the model keeps range, position and timing values in its own
 * fields, copying them onto the PAZPlayer. Most public timing properties read and write the
 * PAZPlayer on the video path and the local fields otherwise, and player change events are relayed
 * as this model's own notifications. Screen geometry fits the video frame into the rect from
 * QueryRectHandler, maps zoom and x/y to screen rects and points, and builds keyframe dot and path
 * geometry. Edits arrive through AddChange and go either to the player and inlay or, as keyframe
 * values, through PAZWrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.AssetDb.Roughs;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.Log;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// InView Preview Model
    /// </summary>
    public class PAZPreviewModel : Model, IPAZPreviewModel
    {
        private ISequence _Sequence = null;
        /// <summary>
        /// Database record of the current PAZ clip; its asset type decides IsVideo in the PAZClip
        /// setter and chooses the picture range rule in UpdateRange.
        /// </summary>
        private DbRecord _record = null;
        /// <summary>
        /// Current clip; UpdateRange reads it to find the clip on its track.
        /// </summary>
        private IBaseClip _pazClip =null;
        /// <summary>
        /// Time the player is seeked to when the inlay loads, and the key time of the actions built
        /// in OnPAZCreateAction.
        /// </summary>
        private double _curTime;
        /// <summary>
        /// Pan-and-zoom operator property; its Duration turns edit positions into relative key
        /// times in AddChange_NoVideo.
        /// </summary>
        private IOperatorProperty _property = null;
        /// <summary>
        /// Supplies the parent rect the preview is drawn in. When it is unset, GetZoomFactor
        /// returns 1, GetContentRect returns an empty rect and CalcPoint returns the origin.
        /// </summary>
        public QueryRect QueryRectHandler;
        /// <summary>
        /// Sequence video format; its PixelX, PixelY and PixelAspect define the frame fitted by
        /// GetContentRect, and its FrameLength becomes the non-video frame length in UpdateRange.
        /// </summary>
        private VideoFormat _videoFormat = new VideoFormat();
        private double _keyframeVisibleStartTime;
        private IView _noVideoSourcePlayerView;
        /// <summary>
        /// Formatter helper that converts zoom and x/y into frame sizes and shifts. It is created
        /// in the constructor and initialized with the frame size in the PAZClip setter. The
        /// wrapper methods below return neutral values when it is null.
        /// </summary>
        private ICustomFormatterSupport _icf = null;
        /// <summary>
        /// Cache key and cached result for GetContentRect.
        /// </summary>
        private Rect _lastParentRect = new Rect();
        private Rect _lastContentRect = new Rect();
        /// <summary>
        /// Local copies of the timing values, used only while IsVideo is false.
        /// </summary>
        private double _visibleStartTimeValue;
        private double _visibleTimespanValue;
        private double _rangeStart;
        private double _rangeEnd;
        public bool IsStayIn = true;
        /// <summary>
        /// Radius in screen units of each keyframe dot drawn by UpdateKeyframes.
        /// </summary>
        readonly double er = 3;
        /// <summary>
        /// Inlay from the player for this mode; PreviewElement shows it on the video path.
        /// </summary>
        private PAZInlay _videoInlayView;
        private PAZPlayer _player;
        private bool _isViewMode;
        /// <summary>
        /// When true, pressing play in edit mode on the video path starts the countdown instead of
        /// playing at once; IsPAZCountDownOn sets it.
        /// </summary>
        private bool _isPAZCountDown = true;
        /// <summary>
        /// Frame length for the non-video path; it stays at this default until UpdateRange copies
        /// it from the video format.
        /// </summary>
        private double _frameLength = 0.04;
        private bool _isDualMode = true;
        private bool _isVideo = true;
        private bool _posChanged = false;
        /// <summary>
        /// 0 when the property has no usable keyframes (static frame view), 1 after UpdateKeyframes
        /// has built a path.
        /// </summary>
        private int _isKeyframesMode;
        /// <summary>
        /// Geometry built by UpdateKeyframes and exposed as KeysGeo and CurveGeo.
        /// </summary>
        private Geometry _keysgeo;
        private Geometry _curvegeo;
        /// <summary>
        /// Non-video copy of IsChanging; on the video path the player holds the value.
        /// </summary>
        private bool _isChanging;
        private string _dragViewFrame;
        private double _pan;
        private double _tilt;
        private double _fov = 120;

        /// <summary>
        /// Handler type for QueryRectHandler; the handler writes the current parent rect to its out
        /// parameter.
        /// </summary>
        public delegate void QueryRect(out Rect rect);

        /// <summary>
        /// Connects the model to the given player and to its inlay for the chosen mode, creates the
        /// non-video player model and its view, and builds the three commands. Shutdown removes the
        /// countdown, wrapper and create-action subscriptions made here.
        /// </summary>
        public PAZPreviewModel(PAZPlayer player, bool isViewMode) 
        {
            _isViewMode = isViewMode;
            this._player = player;
            _player.PropertyChanged += OnPlayerPropertyChanged;
            _videoInlayView = _player.GetInlay(isViewMode);
            _videoInlayView.Loaded += _inlayView_Loaded;
            if (_isViewMode)
            {
                // Only view mode reacts to unload, and it reports the edited property through
                // PAZEffectChanged.
                _videoInlayView.Unloaded += _inlayView_Unloaded;
            }
            // Countdown completion starts playback. ExecuteTogglePlay raises CountDownStart
            // instead of playing while the countdown is enabled.
            CountdownControl.PAZCountdownCallBackEvent += OnCountdownComplete;
            // Player model for non-video sources; its property changes arrive in
            // BasePlayerChanged.
            NoVideoSourcePlayerModel = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
            NoVideoSourcePlayerModel.IgnoreClipInOut = true;
            NoVideoSourcePlayerModel.PlaybackQualityMode = PlaybackQuality.HighCompressed;
            AddNestedModel(NoVideoSourcePlayerModel as Model);
            ((INotifyPropertyChanged)NoVideoSourcePlayerModel).PropertyChanged += BasePlayerChanged;
            _noVideoSourcePlayerView = ModelViewManager.GetView(NoVideoSourcePlayerModel);
            _noVideoSourcePlayerView.Initialize(new MVCInfo());
            _playCmd = new ModelCommand(this.ExecuteTogglePlay);
            _seekCmd = new ModelCommand(this.ExecuteSeek);
            _scrubbeCmd = new ModelCommand(this.ExecuteScrubbe);
            _icf = ClassTypeImplementingInterface.CreateInstance<ICustomFormatterSupport>();
            // Only edit mode subscribes to the wrapper and create-action events. Shutdown removes
            // both handlers.
            if (!IsViewMode)
            {
                PAZWrapper.Changed += OnPAZWrapperPropertyChanged;
                TimelineMediaEditorModel.PAZCreateActionEvent += OnPAZCreateAction;
            }
        }
        /// <summary>
        /// Playback on the video path starts here once the countdown finishes, not in
        /// ExecuteTogglePlay.
        /// </summary>
        private void OnCountdownComplete()
        {
            _player.Play();
        }
       
        /// <summary>
        /// Removes the handlers added in the constructor before the base shutdown. In view mode the
        /// wrapper and create-action handlers were never added, and removing a handler that is not
        /// subscribed has no effect in C#.
        /// </summary>
        public override bool Shutdown()
        {
            PAZWrapper.Changed -= OnPAZWrapperPropertyChanged;
            TimelineMediaEditorModel.PAZCreateActionEvent -= OnPAZCreateAction;
            CountdownControl.PAZCountdownCallBackEvent -= OnCountdownComplete;
            return base.Shutdown();
        }

        /// <summary>
        /// When the inlay loads on its own, the player is seeked to CurTime so the first frame
        /// shown matches the current time. If the inlay's parent or child is already loaded, the
        /// seek is skipped.
        /// </summary>
        private void _inlayView_Loaded(object sender, RoutedEventArgs e) 
        {
            if (_videoInlayView.Parent != null && _videoInlayView.Parent.IsLoaded)
            {
                //clone button
                return;
            }
            if (_videoInlayView.Child != null && _videoInlayView.Child.IsLoaded)
            {
                //replace button
                return;
            }
            _player.Seek(CurTime);
        }

        /// <summary>
        /// Subscribed only in view mode. The effect is reported only when a handler is set, the
        /// player is open and a property exists.
        /// </summary>
        private void _inlayView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (PAZEffectChanged != null && _player.State != PAZStates.Closed && Property != null)
            {
                PAZEffectChanged(Property);
            }
        }

        /// <summary>
        /// Relays player changes. Timing and state names are raised again unchanged and return
        /// early. VisiblePosition also refreshes CurFrameVis and, on the non-video path, moves the
        /// base player to the same time. KeyframesEnabled and every other name fall through to
        /// refresh the five frame and path visibilities, which depend on the player state.
        /// </summary>
        void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "State":
                case "KeyframeVisibleStartTime":
                case "AddChange_NoVideo":
                case "RangeEnd":
                case "RangeStart":
                case "VisibleTimespanValue":
                case "VisibleStartTimeValue":
                case "FrameLength":
                    OnPropertyChanged(e.PropertyName);
                    return;
                case "VisiblePosition":
                    // While IsClickPlay is set, the base player leads playback and
                    // BasePlayerChanged pushes its position into the player, so seeking it back
                    // here is skipped.
                    if (!IsVideo && !_player.IsClickPlay)
                    {
                        if (NoVideoSourcePlayerModel.Player != null)
                        {
                            this.NoVideoSourcePlayerModel.Player.Seek((MTime)_player.VisiblePosition);
                        }
                    }
                    OnPropertyChanged("VisiblePosition");
                    OnPropertyChanged("CurFrameVis");
                    return;
                case "KeyframesEnabled":
                    OnPropertyChanged("KeyframesEnabled");
                    break;
                default:
                    break;
            }
            OnPropertyChanged("ShowPathVisibility");
            OnPropertyChanged("FirstFrameVis");
            OnPropertyChanged("CurFrameVis");
            OnPropertyChanged("LastFrameVis");
            OnPropertyChanged("StaticFrameVis");
        }

        /// <summary>
        /// Any wrapper change reaches bound listeners under the name PropertyChanged.
        /// </summary>
        void OnPAZWrapperPropertyChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("PropertyChanged");
        }

        /// <summary>
        /// Builds the actions that set the X and Y position keys at _curTime for a new pan-and-zoom
        /// key. If the screen rect for the given zoom and position, rotated by r degrees, extends
        /// past the content rect, x and y are first moved by the correction from IsOutOfScreen,
        /// converted back to x/y units.
        /// </summary>
        void OnPAZCreateAction(ref OperatorInterpolationAction[] actions, double zoom, double x, double y, double r)
        {
            Rect rect = CalcRect(zoom, x, y);
            Vector vector = new Vector(0, 0);
            double dvectorx, dvectory, dx, dy;
            if (IsOutOfScreen(rect, r, ref vector))
            {
                dvectorx = 0;
                dvectory = 0;
                // The correction is in screen units. Dividing by the zoom factor turns it into
                // frame pixels before ShiftToXY, which undoes CalcRect's scaling; for example, a
                // correction of 30 at factor 0.5 becomes a shift of 60.
                double factor = GetZoomFactor();
                vector.X /= factor;
                vector.Y /= factor;
                ShiftToXY(vector, out dvectorx, out dvectory);
                // The signs mirror CalcRect, which offsets by -shift.X and +shift.Y, so x is
                // reduced and y increased.
                x-=dvectorx;
                y+=dvectory;
            }
            List<OperatorInterpolationAction> olist = new List<OperatorInterpolationAction>();
            OperatorInterpolationAction opi = new OperatorInterpolationAction();
            // Each action is a Set of a double keyframe at _curTime; ParameterID selects which
            // position parameter it targets.
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<Double>(ParameterType.eParmType_Double,x), (MTime)_curTime));
            opi.ParameterID = (int)PAZIDS.ID_POSITIONX;
            opi.type = OperatorInterpolationActionType.Set;
            olist.Add(opi);
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<Double>(ParameterType.eParmType_Double,y), (MTime)_curTime));
            opi.ParameterID = (int)PAZIDS.ID_POSITIONY;
            opi.type = OperatorInterpolationActionType.Set;
            olist.Add(opi);
            // The caller's array is replaced, not appended to.
            actions = olist.ToArray();
        }

        /// <summary>
        /// Loads a clip into the path that IsVideo selects. Because the player is closed first, the
        /// video path reopens its file on every call. A null clip resets the inlay bitmap, empties
        /// the non-video player and returns before FrameLength is raised.
        /// </summary>
        public void SetClip(IBaseClip Clip)
        {
            //Can't return.There is change of video format.

            _player.Close();
            if (Clip == null)//InitIopBitmap
            {
                _videoInlayView.InitIopBitmap();
                NoVideoSourcePlayerModel.SetClip(null);
                return;
            }
            else
            {
                // The video path needs Sequence, TrackIndex, ClipIndex and VideoFormat to be set,
                // because the player's frame length and time range come from them. If the clip
                // lacks the external media or category interfaces, the player stays closed, but
                // the notifications below are still raised.
                if (IsVideo)
                {
                    IMediaObject media = null;
                    ICategories cats = Clip.As<ICategories>();
                    IMediaExtern extern2 = Clip.As<IMediaExtern>();
                    if ((extern2 != null) && (cats != null))
                    {
                        SourceCategories sc = cats.Categories;
                        // A source with video plus other categories is narrowed to video alone
                        // before the media object is fetched. A source without video keeps its
                        // categories as they are.
                        if ((sc & SourceCategories.Video) > 0)
                        {
                            sc = SourceCategories.Video; //Video 
                        }                        
                        media = extern2.GetMediaObject(sc);
                        _player.FrameLength = VideoFormat.FrameLength;
                        _player.InitTime(Sequence, TrackIndex, ClipIndex);
                        _player.Open(media.TargetPath);
                    }
                    // On this path the timing properties are read from the player, so listeners
                    // are told to read them again after the file is opened.
                    OnPropertyChanged("VisibleStartTimeValue");
                    OnPropertyChanged("KeyframeVisibleStartTime");
                    OnPropertyChanged("VisibleTimespanValue");
                    OnPropertyChanged("RangeStart");
                    OnPropertyChanged("RangeEnd");
                    OnPropertyChanged("VisiblePosition");
                }
                else
                {
                    // Non-video path: the base player gets the clip, then UpdateRange computes its
                    // range from the track.
                    NoVideoSourcePlayerModel.SetClip(Clip);
                    UpdateRange();
                }
            }
            OnPropertyChanged("FrameLength");
        }

        /// <summary>
        /// Collapsed only in edit mode with dual mode on; view mode always shows the button.
        /// </summary>
        public Visibility DualModeButtonVisibility
        {
            get
            {
                if (!IsViewMode && IsDualMode)
                {
                    return Visibility.Collapsed;
                }
                else 
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Sets the playable range for the non-video path from the clip's place on its track. It
        /// pushes the range into the base player, this model's local range fields and the
        /// PAZPlayer, and passes the frame length to PAZWrapper. It needs Sequence and TrackIndex
        /// to be set, and it returns without change when there is no clip or no asset type
        /// registry.
        /// </summary>
        private void UpdateRange() 
        {
            if (_pazClip == null)
            {
                return;
            }
            IBaseClip c = _pazClip;
            if (c == null)
            {
                return;
            }
            IAssetTypeRegistry regsitry = AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
            if (regsitry == null)
            {
                return;
            }
            ITrack track = Sequence.GetTrack(TrackIndex);
            uint index = track.GetClipIndex(c.ObjectId);
            //use markIn/markOut as start/end
            MTime overlayIn = track.GetOverlapIn(index);
            MTime overlayOut = track.GetOverlapOut(index);
            MTime markInP = track.GetMarkIn(index) - overlayIn;
            MTime markOutP = track.GetMarkOut(index) + overlayOut;

            // The record range also starts overlapIn early, and its end adds the duration and both
            // overlaps: record in 10, duration 4 and overlaps of 0.5 give 9.5 to 14.5.
            MTime recInP = track.GetRecIn(index) - overlayIn;
            MTime durationP = track.GetDuration(index);
            MTime recOutP = recInP + durationP + overlayIn + overlayOut;

            MTime startP = 0;
            MTime endP = 0;

            // Without a record from PAZClip, the source is treated as a non-picture.
            if (_record != null && _record.AssetType == regsitry.GetTypeIdByName("Picture"))
            {
                // Pictures play over their record range on the track.
                startP = recInP;
                endP = recOutP;
            }
            else 
            {
                // Other sources use the mark range clamped to the clip's own length, so the 1.5 to
                // 6.5 example on a clip with duration 6 becomes 1.5 to 6.
                startP = Math.Max(0, markInP);
                endP = Math.Min(c.ClipDuration, markOutP);
            }
            NoVideoSourcePlayerModel.Player.Start = startP;
            NoVideoSourcePlayerModel.Player.End = endP;
            NoVideoSourcePlayerModel.Player.Position = startP;
            NoVideoSourcePlayerModel.Player.Refresh(true);

            // RangeStart is set before VisibleStartTimeValue because that setter derives
            // KeyframeVisibleStartTime as the value minus RangeStart, which gives 0 here. These
            // setters only store locally, because IsVideo is false on this path.
            RangeStart = startP;
            RangeEnd = endP;
            VisibleStartTimeValue = startP;
            VisibleTimespanValue = endP - startP;
            _frameLength = _videoFormat.FrameLength;

            // The PAZPlayer gets the same values, so code that reads it directly also sees the
            // non-video range.
            _player.RangeStart = RangeStart;       
            _player.VisibleStartTimeValue = VisibleStartTimeValue;         
            _player.VisibleTimespanValue = VisibleTimespanValue;
            _player.VisiblePosition = VisiblePosition;
            _player.FrameLength = _frameLength;
            //set PAZWrapper
            PAZWrapper.SetFrameLenth(_frameLength);
        }

        private ModelCommand _playCmd;
        private ModelCommand _seekCmd;
        private ModelCommand _scrubbeCmd;
        /// <summary>
        /// Mirrors the base player into the PAZPlayer on the non-video path. Positions are aligned
        /// to FrameLength before they are stored.
        /// </summary>
        void BasePlayerChanged(object sender, PropertyChangedEventArgs e) 
        {
            switch (e.PropertyName) 
            {
                case "Position":
                    {
                        // During click play, an aligned position behind the player's visible
                        // position is dropped, so the shown position only moves forward while
                        // playing. For example, with a frame length of 0.04 and a visible position
                        // of 2.00, a report of 1.92 is ignored.
                        if (_player.IsClickPlay)
                        {
                            MTime pos = NoVideoSourcePlayerModel.Player.Position;
                            if (pos.Align(FrameLength) < (MTime)_player.VisiblePosition)
                            {
                                return;
                            }
                        }
                        _player.VisiblePosition = (double)NoVideoSourcePlayerModel.Player.Position.Align(FrameLength);
                        OnPropertyChanged("VisiblePosition");
                        OnPropertyChanged("CurFrameVis");
                    }
                    break;
                case "StartPos":
                case "EndPos":
                    break;
                case "IsPlaying":
                    {
                        // When playback stops, click play ends and the player takes the final
                        // aligned position, which the forward-only check above may have held back.
                        if (!NoVideoSourcePlayerModel.IsPlaying)
                        {
                            _player.IsClickPlay = false;
                            _player.VisiblePosition = (double)NoVideoSourcePlayerModel.Player.Position.Align(FrameLength);
                        }
                        OnPropertyChanged("State");
                    }
                    break;
                case "IsFullScreen":
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// video zoom ratio 
        /// </summary>
        public Size ZoomToSize(double zoom)
        {
            if (_icf == null)
            {
                return Size.Empty;
            }
            return _icf.ZoomToSize(zoom);
        }

        /// <summary>
        /// XYToShift, WidthToZoom and ShiftToXY follow the pattern of ZoomToSize: they pass through
        /// to the formatter helper, or return a zero result when the helper is missing.
        /// </summary>
        public Vector XYToShift(double x, double y)
        {
            if (_icf == null)
            {
                return new Vector();
            }
            return _icf.XYToShift(x, y);
        }

        public double WidthToZoom(double Width)
        {
            if (_icf == null)
            {
                return 0;
            }
            return _icf.WidthToZoom(Width);
        }

        public void ShiftToXY(Vector v,out double x,out double y)
        {
            // Both outputs are zeroed first so that they are defined on the early return.
            x = 0;
            y = 0;
            if (_icf == null)
            {
                return;
            }
            _icf.ShiftToXY(v, out x, out y);
        }

        /// <summary>
        /// Screen units per frame pixel: the content rect width divided by PixelX and then by
        /// PixelAspect. An 800 wide content rect for a 1920 pixel frame with square pixels gives
        /// about 0.4167. Returns 1 when no rect handler is set.
        /// </summary>
        public double GetZoomFactor()
        {
            Rect src = new Rect();
            if (QueryRectHandler == null)
            {
                return 1;
            }
            QueryRectHandler(out src);
            src = GetContentRect(src);
            return src.Width / _videoFormat.PixelX.Value / _videoFormat.PixelAspect.Value;
        }

        /// <summary>
        /// Fitted frame rect inside the current parent rect, or an empty rect when there is no
        /// handler.
        /// </summary>
        public Rect GetContentRect()
        {
            Rect src = new Rect();
            if (QueryRectHandler == null)
            {
                return new Rect();
            }
            QueryRectHandler(out src);
            return GetContentRect(src);
        }

        /// <summary>
        /// Screen rect of the visible area for a zoom and x/y. The zoom size and shift are scaled
        /// to screen units, the rect is centred on the content centre and then moved by -shift.X
        /// horizontally and +shift.Y vertically. With factor 0.5, a zoom size of 960 by 540 and
        /// zero shift inside the content rect 0,75,800,450, the result is 160,165 with size 480 by
        /// 270.
        /// </summary>
        public Rect CalcRect(double zoom, double X, double Y)
        {
            double factor = GetZoomFactor();
            Size size = ZoomToSize(zoom);
            size.Width *= factor;
            size.Height *= factor;
            Vector point;
            point = XYToShift(X, Y);
            point *= factor;
            Rect rect = GetContentRect();
            Point center = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
            center.Offset(-size.Width / 2, -size.Height / 2);
            center.Offset(-point.X, point.Y);
            return new Rect(center, size);
        }

        /// <summary>
        /// Rotates the rect's corners by rotation degrees about its centre, takes their bounding
        /// box and checks it against the content rect. vector receives the move that brings the box
        /// back inside on each axis, and 0 on an axis that fits. A box past both left and right
        /// gets only the left correction, and top wins over bottom the same way. A box whose left
        /// edge is at -10, with content starting at 0, gives vector.X of 10.
        /// </summary>
        public bool IsOutOfScreen(Rect rec, double rotation, ref Vector vector)
        {
            double m_angle = rotation / 180 * Math.PI;
            Point center = new Point((rec.Left + rec.Right) / 2, (rec.Top + rec.Bottom) / 2);
            Point p1 = PointRotated(center, rec.TopLeft, m_angle);
            Point p2 = PointRotated(center, rec.TopRight, m_angle);
            Point p3 = PointRotated(center, rec.BottomLeft, m_angle);
            Point p4 = PointRotated(center, rec.BottomRight, m_angle);
            double p1234X = Math.Min(Math.Min(Math.Min(p1.X, p2.X), p3.X), p4.X);
            double p1234Xm = Math.Max(Math.Max(Math.Max(p1.X, p2.X), p3.X), p4.X);
            double p1234Ym = Math.Max(Math.Max(Math.Max(p1.Y, p2.Y), p3.Y), p4.Y);
            double p1234Y = Math.Min(Math.Min(Math.Min(p1.Y, p2.Y), p3.Y), p4.Y);
            double dvectorx = 0;
            double dvectory = 0;
            bool isOut = false;
            Rect content = GetContentRect();
            if (p1234X < content.Left)
            {
                isOut = true;
                dvectorx = content.Left - p1234X;
            }
            else if (p1234Xm > content.Right)
            {
                isOut = true;
                dvectorx = content.Right - p1234Xm;
            }
            if (p1234Y < content.Top)
            {
                isOut = true;
                dvectory = content.Top - p1234Y;
            }
            else if (p1234Ym > content.Bottom)
            {
                isOut = true;
                dvectory = content.Bottom - p1234Ym;
            }
            vector = new Vector(dvectorx, dvectory);
            return isOut;
        }
        /// <summary>
        /// Rotates a point about center by angle radians. Y is negated so the rotation is done with
        /// y pointing up and then flipped back, which makes a positive angle turn counterclockwise
        /// on screen: (1,0) rotated 90 degrees about the origin lands at (0,-1), above the centre.
        /// </summary>
        private Point PointRotated(Point center, Point rotate, double angle)
        {
            double pntX = rotate.X;
            double pntY = -rotate.Y;
            double pntOX = center.X;
            double pntOY = -center.Y;
            double X = (pntX - pntOX) * Math.Cos(angle) - (pntY - pntOY) * Math.Sin(angle) + pntOX;
            double Y = (pntX - pntOX) * Math.Sin(angle) + (pntY - pntOY) * Math.Cos(angle) + pntOY;
            Point point = new Point(X, -Y);
            return point;
        }

        /// <summary>
        /// With the player closed, the values go to the player through AddChange, and isChanged
        /// keeps its value. With the player open, they are drawn on the inlay and on any child
        /// inlay once per change, and isChanged is cleared so the caller does not send them again.
        /// </summary>
        private void AddChange_Video(PAZParameter paz, ref bool isChanged)
        {
            if (Player.Position != Player.VisiblePosition)
                //dragging
            {
                return;
            }
            if (_player.State == PAZStates.Closed)
            {
                _player.AddChange(paz.Zoom, paz.PositionX, paz.PositionY, paz.Rotation);
            }
            else
            {
                if (isChanged)
                {
                    VideoInlayView.UpdateView(paz);
                    if (VideoInlayView.Child != null)
                    {
                        VideoInlayView.Child.SetView(paz);
                    }
                    isChanged = false;
                }
            }
        }

        /// <summary>
        /// Writes the four pan-and-zoom values as keyframe values at the current position. Nothing
        /// is written while the base player plays.
        /// </summary>
        private void AddChange_NoVideo(PAZParameter paz, ref bool isChanged)
        {
            if (NoVideoSourcePlayerModel.IsPlaying)
            {
                return;
            }
            if (isChanged)
            {
                // The key time is the offset from RangeStart as a share of the property duration:
                // RangeStart 2, position 5 and duration 4 give 0.75. Within one frame of RangeEnd,
                // one frame length is added: with RangeEnd 6, position 5.98 and frame length 0.04,
                // the offset 3.98 becomes 4.02.
                var curtime = VisiblePosition - RangeStart;
                if (RangeEnd - VisiblePosition < FrameLength)
                {
                    curtime += FrameLength;
                }
                curtime = (MTime)curtime / _property.Duration;
                isChanged = false;
                // BeginSetValue and EndSetValue bracket the four writes; indices 0 to 3 follow the
                // PAZIDS order of zoom, X, Y and rotation.
                PAZWrapper.BeginSetValue();
                //zoom
                PAZWrapper.SetDoubleValue(curtime, 0, paz.Zoom);
                //x, y
                PAZWrapper.SetDoubleValue(curtime, 1, paz.PositionX);
                PAZWrapper.SetDoubleValue(curtime, 2, paz.PositionY);
                //angle
                PAZWrapper.SetDoubleValue(curtime, 3, paz.Rotation);

                PAZWrapper.EndSetValue();
                PAZWrapper.NotifyChanged();
            }
        }

        public void AddChange(PAZParameter paz, ref bool isChanged)
        {
            if (IsVideo)
            {
                AddChange_Video(paz, ref isChanged);
                return;
            }
            AddChange_NoVideo(paz, ref isChanged);
            // On the non-video path, AddChange_NoVideo is raised on the player as a property name,
            // and OnPlayerPropertyChanged passes it on to this model's listeners.
            _player.OnPropertyChanged("AddChange_NoVideo");
        }

        public void SeekPlayer(double time)
        {
            // Same as setting VisiblePosition, which ignores a time equal to the current position.
            VisiblePosition = time;
        }

        /// <summary>
        /// Begins an interactive edit. On the video path the call goes to the player; on the
        /// non-video path a playing base player is paused, since AddChange_NoVideo writes nothing
        /// while it plays.
        /// </summary>
        public void StartChange()
        {
            if (IsVideo)
            {
                _player.StartChange();
                return;
            }
            if (NoVideoSourcePlayerModel.IsPlaying)
            {
                NoVideoSourcePlayerModel.Player.Pause();
            }
        }
        public void EndChange()
        {
            // Only the video path has work to do at the end of an edit.
            if (IsVideo)
            {
                _player.EndChange();
                return;
            }
        }
        /// <summary>
        /// ISequence
        /// </summary>
        public ISequence Sequence
        {
            set 
            {
                if (_Sequence != value)
                {
                    _Sequence = value;
                }
            } 
            get 
            {
                return _Sequence; 
            }
        }

        public IBaseClip PAZClip 
        {
            get
            {
                return _pazClip;
            }
            set 
            {
                // Resolves the clip's database record, sets IsVideo and reloads the formatter
                // helper from the first video source of the sequence, then loads the clip. In edit
                // mode the clip is always stored, and only non-video clips go through SetClip
                // here. In view mode, SetClip runs only when the clip differs or _posChanged is
                // set.
                IDbObject dbo = SequenceHelper.GetClipDbObject(value);
                if (dbo != null && dbo.Record != null)
                {
                    _record = dbo.Record;
                }
                IAssetTypeRegistry regsitry = AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
                uint id = (uint)regsitry.GetTypeIdByName("Video");
                // Only the Video asset type uses the video path; any other type, or a missing
                // record, uses the non-video player.
                IsVideo = _record != null && _record.AssetType == id;
                IResolution r = (_Sequence == null) ? null : _Sequence.As<IResolution>();
                VideoSourceInfo vsi;
                if (r != null && r.GetVideoSourceInfo(0, out vsi))
                {
                    // A non-video clip keeps the frame length of the format that was in place
                    // before this call, not the new format's.
                    MTime length = _videoFormat.FrameLength;
                    _videoFormat = vsi.VideoFormat;
                    _lastParentRect = Rect.Empty;
                    if (!IsVideo)
                    {
                        _videoFormat.FrameLength = length;
                    }
                    // The helper gets the frame size in pixels and its display size, with the
                    // width scaled by pixel aspect, in fit mode.
                    _icf.Init(
                        (double)vsi.VideoFormat.PixelX.Value,
                        (double)vsi.VideoFormat.PixelY.Value,
                        vsi.VideoFormat.PixelAspect.Value,
                        vsi.VideoFormat.PixelX.Value * vsi.VideoFormat.PixelAspect.Value,
                        (double)vsi.VideoFormat.PixelY.Value,
                        FormatterScalerModes.Fit
                        );
                }
                if (!_isViewMode)
                {
                    _pazClip = value;
                    if (!IsVideo)
                    {
                        SetClip(_pazClip);
                    }
                    OnPropertyChanged("PreviewElement");
                    OnPropertyChanged("VisiblePosition");
                    return;
                }
                if (value == null && !_isViewMode)
                {
                    _videoInlayView.InitIopBitmap();
                }
                else if (_pazClip != value || _posChanged)
                {
                    _pazClip = value;
                    SetClip(_pazClip);
                    OnPropertyChanged("PAZClip");                    
                }
                _posChanged = false;
                OnPropertyChanged("PreviewElement");
            }
        }
        public double CurTime
        {
            get
            {
                return _curTime;
            }
            set
            {
                // The player is seeked only when open; a closed player is seeked to this time when
                // the inlay loads, in _inlayView_Loaded.
                if (_curTime != value)
                {
                    _curTime = value;
                    if (_player.State != PAZStates.Closed) 
                    {
                        _player.Seek(_curTime);
                    }
                    OnPropertyChanged("CurTime");
                }
            }
        }
        public uint TrackIndex { set; get; }
        public uint ClipIndex { set; get; }
        public VideoFormat VideoFormat
        {
            // Replaces the format and resets the content rect cache. With the player open, it also
            // sets the view size to 320 by 240 for standard presets or 320 by 180 otherwise.
            set
            {
                _videoFormat = value;
                _lastParentRect = Rect.Empty;
                if (_player.State == PAZStates.Closed)
                {
                    return;
                }
                if (VideoFormatPresets.IsStandard(VideoFormat))
                {
                    _player.SetViewDim(320, 240);
                }
                else
                {
                    _player.SetViewDim(320, 180);
                }
            }
            get
            {
                return _videoFormat;
            }
        }
        public IOperatorProperty Property
        {
            set
            {
                // A new property stops click play and goes to PAZWrapper and the player. The
                // player's keyframes get the track's formatter effect ID, which needs Sequence,
                // TrackIndex and ClipIndex to be set.
                if (_property != value)
                {
                    _player.IsClickPlay = false;
                    _property = value;
                    PAZWrapper.SetProperty(_property);
                    _player.Property = value;
                    _player.Keyframes.EffectID = GetPanAndZoomEffectID();
                    OnPropertyChanged("Property");
                }
            }
            get
            {
                return _property;
            }
        }
        public ICommandSequence CommandSequence
        { set; get; }
        public ID EffectId
        { set; get; }
        public int Idx
        { set; get; }

        /// <summary>
        /// Called from _inlayView_Unloaded with the current property.
        /// </summary>
        public PAZEffectChangedEventHandler PAZEffectChanged
        { set; get; }
        #region private member
        /// <summary>
        /// Fits a frame of PixelX times PixelAspect by PixelY into the parent rect at the smaller
        /// scale and centres it. For an 800 by 600 parent and a 1920 by 1080 frame with square
        /// pixels, the scale is min(0.4167, 0.5556), giving 0,75,800,450. The centre uses half the
        /// parent's size, not its Left and Top, so the result is in the parent's own coordinates.
        /// </summary>
        private Rect GetContentRect(Rect parentRect)
        {
            // The result is cached by parent rect. Assigning a new _videoFormat clears the
            // cache.
            if (parentRect == _lastParentRect)
            {
                return _lastContentRect;
            }
            double usablehHeight = (double)_videoFormat.PixelX.Value *(double)_videoFormat.PixelAspect.Value;
            double usablehWidth = (double)_videoFormat.PixelY.Value ;
            double wScaleFactor = parentRect.Width / usablehHeight;
            double hScaleFactor = parentRect.Height / usablehWidth;
            double scaleFactor = Math.Min(wScaleFactor, hScaleFactor);
            Point pCenter = new Point(parentRect.Width / 2, parentRect.Height / 2);
            double htFrame = usablehHeight * scaleFactor;
            double wtFrame = usablehWidth * scaleFactor;
            _lastContentRect = new Rect(pCenter.X - htFrame / 2, pCenter.Y - wtFrame / 2, htFrame, wtFrame);
            _lastParentRect = parentRect;
            return _lastContentRect;
        }
        /// <summary>
        /// Screen point of the view centre for a zoom and x/y, using the same shift mapping and
        /// sign convention as CalcRect; the keyframe dots and path samples use it. Returns the
        /// origin when no rect handler is set.
        /// </summary>
        private Point CalcPoint(double zoom, double X, double Y)
        {
            Rect rc = new Rect();
            if (QueryRectHandler==null)
            {
                return new Point();
            }
            QueryRectHandler(out rc); 
            rc = GetContentRect(rc);
            
            double factor = rc.Width / _videoFormat.PixelX.Value / _videoFormat.PixelAspect.Value;
            Size sz = _icf.ZoomToSize(zoom);
            sz.Width *= factor;
            sz.Height *= factor;
            var offset = _icf.XYToShift(X, Y);
            offset *= factor;
            Point center = new Point(rc.Left + rc.Width / 2, rc.Top + rc.Height / 2);
            center.Offset(-offset.X, offset.Y);
            return center;
        }
        /// <summary>
        /// Collects the distinct key times of the zoom, X, Y and rotation parameters, sorted
        /// ascending. A parameter counts only when its keyframes are enabled and it has exactly two
        /// of them; then both key times and the anchor point times of its first keyframe are added.
        /// A null property, or no qualifying parameter, gives an empty list.
        /// </summary>
        private List<double> GetKeyframePoints(IOperatorProperty prop)
        {
            // The set merges times shared between parameters, so two parameters both keyed at 0
            // and 4 add only two times.
            HashSet<double> keyframepoints = new HashSet<double>();
            if (prop == null)
            {
                return keyframepoints.ToList();
            }
            int[] idxs = { (int)PAZIDS.ID_ZOOM, (int)PAZIDS.ID_POSITIONX, (int)PAZIDS.ID_POSITIONY, (int)PAZIDS.ID_ROTATION };
            foreach (int idx in idxs)
            {
                IParameter parameter = prop.GetParameter(idx);
                if (parameter.KeyframesEnabled
                  && parameter.Keyframes != null
                  && parameter.Keyframes.Count == 2)
                {
                    keyframepoints.Add(parameter.Keyframes[0].key.Time);
                    keyframepoints.Add(parameter.Keyframes[1].key.Time);
                    if (parameter.Keyframes[0].AnchorPoints != null)
                    {
                        foreach (var anchorPoint in parameter.Keyframes[0].AnchorPoints)
                        {
                            keyframepoints.Add(anchorPoint.Time);
                        }
                    }
                }
            }
            List<double> keyframetimes = keyframepoints.ToList<double>();
            keyframetimes.Sort();
            return keyframetimes;
        }
        #endregion

        public void UpdateProperty(IOperatorProperty prop)
        {
            // Assigns the property, which has an effect only when it differs, then rebuilds the
            // keyframe geometry in every case.
            this.Property = prop;
            UpdateKeyframes(prop);
        }
        /// <summary>
        /// Edit mode only. Builds a dot at each key time from the interpolated zoom and position,
        /// then a path between the key points with an arrowhead at the end, and sets
        /// IsKeyframesMode to 1. With no key times it sets mode 0 and keeps the previous geometry.
        /// </summary>
        public void UpdateKeyframes(IOperatorProperty prop) 
        {
            if (IsViewMode)
            {
                return ;
            }
            List<double> keyframetimes = GetKeyframePoints(prop);
            if (keyframetimes.Count == 0)
            {
                IsKeyframesMode = 0;
                return;
            }

            List<Point> points = new List<Point>();
            // Each key time becomes the screen centre that CalcPoint gives for the zoom and
            // positions interpolated at that time.
            foreach (double time in keyframetimes)
            {
                double x = ((prop.Parameters[(int)PAZIDS.ID_ZOOM].InterpolatedValue((MTime)time)) as TypedParameterValue<double>).Value;
                double y = ((prop.Parameters[(int)PAZIDS.ID_POSITIONX].InterpolatedValue((MTime)time)) as TypedParameterValue<double>).Value;
                double z = ((prop.Parameters[(int)PAZIDS.ID_POSITIONY].InterpolatedValue((MTime)time)) as TypedParameterValue<double>).Value;
                double w = ((prop.Parameters[(int)PAZIDS.ID_ROTATION].InterpolatedValue((MTime)time)) as TypedParameterValue<double>).Value;
                points.Add(CalcPoint(x,y,z));
            }
            PathGeometry g = new PathGeometry();
            foreach (var pt in points)
            {
                g.AddGeometry(new EllipseGeometry(pt, er ,er));
            }
            _keysgeo = g;
            OnPropertyChanged("KeysGeo");

            g = new PathGeometry();
            MTime beginTime = (MTime)keyframetimes[0];
            MTime endTime;
            for (int i = 0; i < points.Count-1; i++)
            {
                endTime = (MTime)keyframetimes[i+1];
                // The sample count is the screen distance between the two key points, truncated:
                // points 50.7 apart give 50 samples spaced (end - begin) / 50 apart in time.
                // Points that coincide give 0, and that segment gets no curve.
                int frameNos = (int)(new Vector(points[i+1].X - points[i].X , points[i+1].Y - points[i].Y)).Length;
                if (frameNos == 0)
                {
                    continue;
                }                
                double[] values0 = prop.Parameters[(int)PAZIDS.ID_ZOOM].InterpolatedValues(beginTime, (endTime - beginTime) / frameNos, frameNos);
                double[] values1 = new double[frameNos];
                double[] values2 = new double[frameNos];

                // Zoom and positions are sampled at the same times; if either interpolation fails,
                // the segment is left out.
                if (values0 == null || !prop.InterpolatePositions(prop.Parameters[(int)PAZIDS.ID_POSITIONX].ID, prop.Parameters[(int)PAZIDS.ID_POSITIONY].ID,
                  beginTime, (endTime - beginTime) / frameNos, frameNos, values1, values2))
                {
                    continue;
                }
                var ps = new Point[frameNos];
                for (int k = 0; k < frameNos; k++)
                {
                    ps[k] = CalcPoint(values0[k],values1[k],values2[k]);
                }
                PathFigure figure = new PathFigure();
                figure.StartPoint = ps[0];
                figure.IsClosed = false;

                PolyLineSegment pls = new PolyLineSegment(ps, true);

                figure.Segments.Add(pls);
                g.Figures.Add(figure);
                // Only the last segment gets an arrowhead, and only with at least two samples,
                // since its direction comes from the last two.
                if (i == points.Count - 2 && ps.Length > 1)
                {
                    Point[] ps1 = new Point[3];
                    ps1[0] = new Point(-20, 10);
                    ps1[2] = new Point(-20, -10);//arrows
                    Point pt = new Point(ps[ps.Length - 1].X - ps[ps.Length - 2].X,
                        ps[ps.Length - 1].Y - ps[ps.Length - 2].Y);
                    // alpha is the direction angle of the last step, signed by its Y: a step of
                    // (3,4) gives about 53.13 degrees, and (3,-4) about -53.13. The wing points
                    // (-20,10) and (-20,-10) are passed through SequenceHelper.RotationPoint with
                    // alpha, then offset from the tip.
                    double alpha = ((pt.Y > 0) ? 1 : -1) * Math.Acos(pt.X / Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y));
                    ps1[0] = SequenceHelper.RotationPoint(ps1[0], alpha);
                    ps1[1] = ps[ps.Length - 1];
                    ps1[2] = SequenceHelper.RotationPoint(ps1[2], alpha);
                    ps1[0] = new Point(ps1[1].X + ps1[0].X, ps1[1].Y + ps1[0].Y);
                    ps1[2] = new Point(ps1[1].X + ps1[2].X, ps1[1].Y + ps1[2].Y);
                    PathFigure figure1 = new PathFigure();
                    figure1.StartPoint = ps1[0];
                    figure1.IsClosed = false;

                    PolyLineSegment pls1 = new PolyLineSegment(ps1, true);

                    figure1.Segments.Add(pls1);
                    g.Figures.Add(figure1);
                }

                beginTime = endTime;
            }
            _curvegeo = g;
            OnPropertyChanged("CurveGeo");
            IsKeyframesMode = 1;//keyframes
            OnPropertyChanged("ShowPathVisibility");
            OnPropertyChanged("FirstFrameVis");
            OnPropertyChanged("CurFrameVis");
            OnPropertyChanged("LastFrameVis");
            OnPropertyChanged("StaticFrameVis");
        }
        public void UpdatePropertyFormat(IOperatorProperty property)
        {
            // Passes the given property and the current Property to the shared formatter support's
            // Update360EffectVideoFormat.
            ICustomFormatterSupport supt = PublicInterface.Get<ICustomFormatterSupport>();
            supt.Update360EffectVideoFormat(property, this.Property);
        }

        /// <summary>
        /// Parameter indices of the pan-and-zoom property. ID_ZOOM to ID_ROTATION are 0 to 3, the
        /// indices the keyframe code reads; the crop IDs run from 100 to 103, and ID_FLICKERING is
        /// 110.
        /// </summary>
        public enum PAZIDS
        {
            //title
            ID_ZOOM = 0,
            ID_POSITIONX = 1,
            ID_POSITIONY = 2,
            ID_ROTATION = 3,
            //sd
            ID_SD_CROPLEFT = 100,
            ID_SD_CROPTOP,
            ID_SD_CROPRIGHT,
            ID_SD_CROPBOTTOM,
            ID_FLICKERING = 110,
        }

        public void Stop()
        {
            // Stops the player only when it is open.
            if (_player.State != PAZStates.Closed)
            {
                _player.Stop();
            }
        }
        private ID GetPanAndZoomEffectID()
        {
            // Needs Sequence to be set; returns null when the track is missing.
            ITrack track = this.Sequence.GetTrack(this.TrackIndex);
            if (track != null)
            {
                return track.GetFormatterEffectID(this.ClipIndex);
            }
            return null;
        }

        //hotkeys
        public void SelectFirstFrame()
        {
            // These hotkey methods raise property-change notifications whose names serve as
            // signals to the view; this model has no property with those names.
            OnPropertyChanged("SelectFirstFrame");
        }
        public void SelectLastFrame()
        {
            OnPropertyChanged("SelectLastFrame");
        }

        public void IsOnTheFly()
        {
            OnPropertyChanged("IsOnTheFly");
        }

        public void IsNotOnTheFly()
        {
            OnPropertyChanged("IsNotOnTheFly");
        }
        public void IsPAZCountDownOn(bool isOn)
        {
            // Only ExecuteTogglePlay reads this flag.
            _isPAZCountDown = isOn;
        }

        public void IsStayInTheArea(bool stayIn)
        {
            IsStayIn = stayIn;
            OnPropertyChanged("IsStayInTheArea");
        }
        #region public property
        public double KeyframeVisibleStartTime 
        {
          get 
          {
              // On the video path the player owns the value, and its change is relayed through
              // OnPlayerPropertyChanged when the player raises it; the non-video path stores and
              // raises it here.
              if (!IsVideo) 
              {
                  return _keyframeVisibleStartTime;
              }
              return _player.KeyframeVisibleStartTime; 
          }
          set 
          {
              if (KeyframeVisibleStartTime != value) 
              {
                  if (IsVideo)
                  {
                      _player.KeyframeVisibleStartTime = value;
                  }
                  else
                  {
                      _keyframeVisibleStartTime = value;
                      OnPropertyChanged("KeyframeVisibleStartTime");
                  }
              }
          }
        }

        public IBasePlayerModel NoVideoSourcePlayerModel
        {
            set;
            get;
        }

        public double FrameRate 
        {
            get 
            {
              return _player.FrameRate;
            }
         }
        public double FrameLength
        {
            // There is no setter: on the non-video path the value comes from UpdateRange, and on
            // the video path from the player.
            get
            {
                if (!IsVideo)
                {
                    return _frameLength;
                }
                return _player.FrameLength; 
            }
        }
        public double VisiblePosition
        {
            get
            {
                // On the non-video path the position is read from the base player model.
                if (!IsVideo) 
                {
                    return NoVideoSourcePlayerModel.Position;
                }
                return _player.VisiblePosition; 
            }
            set
            {
                // Equal values are ignored. On the non-video path the time is also stored on the
                // player before the base player is seeked.
                if (VisiblePosition != value )
                {
                    if (IsVideo)
                    {
                        _player.Seek(value);
                    }
                    else
                    {
                        _player.VisiblePosition = value;
                        NoVideoSourcePlayerModel.Player.Seek((MTime)value);
                    }
                    OnPropertyChanged("VisiblePosition");
                    OnPropertyChanged("CurFrameVis");
                }
            }
        }
        public double VisibleStartTimeValue
        {
            get
            {
                if (!IsVideo)
                {
                    return _visibleStartTimeValue;
                }
                return _player.VisibleStartTimeValue;
            }
            set
            {
                if (VisibleStartTimeValue != value)
                {
                    if (IsVideo)
                    {
                        _player.VisibleStartTimeValue = value;
                    }
                    else
                    {
                        // KeyframeVisibleStartTime is kept relative to RangeStart, so RangeStart 2
                        // and visible start 3 give 1.
                        KeyframeVisibleStartTime = value - RangeStart;
                        _visibleStartTimeValue = value;
                    }
                    OnPropertyChanged("VisibleStartTimeValue");
                }
            }
        }
        public double VisibleTimespanValue
        {
            get
            {
                if (!IsVideo)
                {
                    return _visibleTimespanValue;
                }
                return _player.VisibleTimespanValue;
            }
            set
            {
                if (VisibleTimespanValue != value)
                {
                    if (IsVideo)
                    {
                        _player.VisibleTimespanValue = value;
                    }
                    else
                    {
                        _visibleTimespanValue = value;
                    }
                    OnPropertyChanged("VisibleTimespanValue");
                }
            }
        }
        public double RangeStart
        {
            get
            {
                if (!IsVideo)
                {
                    return _rangeStart;
                }
                return _player.RangeStart;
            }
            set
            {
                // On the video path the setter only raises the notification, since the player owns
                // the value.
                if (RangeStart != value)
                {
                    if (!IsVideo)
                    {
                        _rangeStart = value;
                    }
                    OnPropertyChanged("RangeStart");
                }
            }
        }
        public double RangeEnd
        {
            get
            {
                if (!IsVideo)
                {
                    return _rangeEnd;
                }
                return _player.RangeEnd;
            }
            set
            {
                // Same rule as RangeStart: on the video path only the notification is raised.
                if (RangeEnd != value)
                {
                    if (!IsVideo)
                    {
                        _rangeEnd = value;
                    }
                    OnPropertyChanged("RangeEnd");
                }
            }
        }
        public PAZStates State
        {
            get 
            {
                if (IsVideo)
                {
                    return _player.State;
                }
                
                // The non-video state comes from IsPlaying alone, so it is only Playing or Paused
                // and never Closed.
                return (NoVideoSourcePlayerModel.IsPlaying ? PAZStates.Playing : PAZStates.Paused);
            }
        }
        public object PreviewElement
        {
            get
            {
                // Picks the element the view should host: the base player's view on the non-video
                // path, otherwise the inlay.
                if (!IsVideo)
                {
                    return _noVideoSourcePlayerView.UIElement;//Model
                }
                return _videoInlayView.UIElement;
            }
        }
        public PAZInlay VideoInlayView
        {
            get
            {
                return _videoInlayView;
            }
            set
            {
                _videoInlayView = value;
                OnPropertyChanged("VideoInlayView");
            }
        }
        public PAZPlayer Player
        {
            get
            {
                return _player;
            }
        }
        public bool IsViewMode
        {
            get
            {
                return _isViewMode;
            }
        }
        public bool IsDualMode
        {
            get
            {
                return _isDualMode;
            }
            set
            {
                if (_isDualMode != value)
                {
                    _isDualMode = value;
                    OnPropertyChanged("IsDualMode");
                    OnPropertyChanged("DualModeButtonVisibility");
                }
            }
        }
        public bool IsVideo
        {
            get
            {
                return _isVideo;
            }
            set
            {
                // Set by the PAZClip setter. Changing it switches every dual-source property
                // between the player and the local fields; only VisibleTimespanValue is raised
                // here alongside IsVideo.
                if (_isVideo != value)
                {
                    _isVideo = value;
                    OnPropertyChanged("IsVideo");
                    OnPropertyChanged("VisibleTimespanValue");
                }
            }
        }
        public int IsKeyframesMode
        {
            get
            {
                return _isKeyframesMode;
            }
            set
            {
                if (_isKeyframesMode != value)
                {
                    _isKeyframesMode = value;
                    OnPropertyChanged("IsKeyframesMode");
                }
            }
        }
        public Visibility ShowPathVisibility
        {
            get
            {
                // The path is hidden in view mode, without keyframes, or while the PAZPlayer
                // plays.
                bool isShow = _isKeyframesMode == 1 && !_isViewMode && !(this.Player.State == PAZStates.Playing) ;
                if (isShow)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;    
            }
        }

        public Visibility FirstFrameVis
        {
            get 
            {
                // The first and last frame markers need keyframe mode in edit mode and an open
                // player.
                if (!IsViewMode && _isKeyframesMode == 1 && Player.State != PAZStates.Closed)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility CurFrameVis
        {
            get 
            {
                // Shown only strictly between the visible start and the visible end: with start 2
                // and span 4 it shows at 3 but not at exactly 2 or 6.
                if (!IsViewMode && _isKeyframesMode == 1)
                {
                    if (VisiblePosition != VisibleStartTimeValue && VisiblePosition != VisibleStartTimeValue + VisibleTimespanValue)
                    { 
                        return Visibility.Visible; 
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility LastFrameVis
        {
            get 
            {
                if (!IsViewMode && _isKeyframesMode == 1 && Player.State != PAZStates.Closed)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility StaticFrameVis
        {
            get 
            {
                // Shown in edit mode when there are no keyframes.
                if (!IsViewMode && _isKeyframesMode == 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public bool KeyframeEnabled
        {
            get
            {
                // The player's KeyframesEnabled is an int flag; only 1 counts as enabled.
                return Player.KeyframesEnabled == 1;
            }
        }

        public Brush StaticBrush 
        {
            get 
            {
                // Skin brushes are read from application resources on every get. The active brush
                // is used while IsChanging, and a fixed colour when the resource is missing.
                Brush brushnormal1 = Application.Current.Resources["Skin02_PZFrameColor1normal_Brush"] as Brush;
                Brush brushactive1 = Application.Current.Resources["Skin02_PZFrameColor1active_Brush"] as Brush;
                if (!IsChanging)
                {
                    return brushnormal1 != null ? brushnormal1 : Brushes.White;
                }
                else
                {
                    return brushactive1 != null ? brushactive1 : Brushes.White;
                }
            }
        }

        public Brush StartBrush 
        {
            get 
            {
                Brush brushnormal2 = Application.Current.Resources["Skin02_PZFrameColor2normal_Brush"] as Brush;
                Brush brushactive2 = Application.Current.Resources["Skin02_PZFrameColor2active_Brush"] as Brush;
                // The start and end brushes also use the normal brush when there is no player.
                if (!IsChanging || _player == null)
                {
                    return brushnormal2 != null ? brushnormal2 : Brushes.Green;
                }
                else
                {
                    return brushactive2 != null ? brushactive2 : Brushes.Green;
                }
        } 
        }

        public Brush EndBrush 
        {
            get 
            {
                Brush brushnormal3 = Application.Current.Resources["Skin02_PZFrameColor3normal_Brush"] as Brush;
                Brush brushactive3 = Application.Current.Resources["Skin02_PZFrameColor3active_Brush"] as Brush;
                if (!IsChanging || _player == null)
                {
                    return brushnormal3 != null ? brushnormal3 : Brushes.Red;
                }
                else
                {
                    return brushactive3 != null ? brushactive3 : Brushes.Red;
                }
        } 
        }

        public Brush KeyframesBrush
        {
            get
            {
                Brush brushnormal3 = Application.Current.Resources["Skin02_PZKeyCurvenormal_Brush"] as Brush;
                Brush brushactive3 = Application.Current.Resources["Skin02_PZKeyCurveactive_Brush"] as Brush;
                if (!IsChanging)
                {
                    return brushnormal3 != null ? brushnormal3 : Brushes.White;
                }
                else
                {
                    return brushactive3 != null ? brushactive3 : Brushes.White;
                }
            }
        }

        public Geometry KeysGeo
        {
            get 
            {
                return _keysgeo;
            }
        }

        public Geometry CurveGeo
        {
            get 
            {
                return _curvegeo;
            }
        }

        public bool IsChanging
        {
            get 
            {
                if (!IsVideo)
                {
                    return _isChanging;
                }
                return _player.IsChanging;
            }
            set 
            {
                if (IsChanging != value)
                {
                    if (IsVideo)
                    {
                        _player.IsChanging = value;
                    }
                    else
                    {
                        _isChanging = value;
                    }
                    OnPropertyChanged("IsChanging");
                }
                // The brush notifications are raised on every set, even when the value is
                // unchanged.
                OnPropertyChanged("StaticBrush");
                OnPropertyChanged("StartBrush");
                OnPropertyChanged("EndBrush");
                OnPropertyChanged("KeyframesBrush");
            }
        }

        public string DragViewFrame 
        {
            // DragViewFrame, Pan, Tilt and Fov are stored without change notification; Fov starts
            // at 120.
            get 
            {
                return _dragViewFrame;
            }
            set 
            {
                if (_dragViewFrame != value)
                {
                    _dragViewFrame = value;
                }
            }
        }
        public double Pan 
        {
            get 
            {
                return _pan;
            }
            set 
            {
                if (_pan != value)
                {
                    _pan = value;
                }
            }
        }

        public double Tilt 
        {
            get 
            {
                return _tilt;
            }
            set 
            {
                if (_tilt != value)
                {
                    _tilt = value;
                }
            }
        }

        public double Fov 
        {
            get 
            {
                return _fov;
            }
            set 
            {
                if (_fov != value)
                {
                    _fov = value;
                }
            }
        }
        public ICommand PlayCommand 
        {
            get
            {
                return _playCmd;
            }
        }
        /// <summary>
        /// Video: a playing player gets Pause. Otherwise, in edit mode with the countdown enabled,
        /// only CountDownStart is raised, and play begins in OnCountdownComplete. Non-video: play
        /// is toggled, and IsClickPlay marks that the base player leads the position.
        /// </summary>
        protected virtual void ExecuteTogglePlay(object parameter)
        {
            if (IsVideo)
            {
                if (_player.State == PAZStates.Playing)
                {
                    _player.Pause();
                }
                else
                {
                    if (_isPAZCountDown && !IsViewMode)
                    {
                        OnPropertyChanged("CountDownStart");
                        return;
                    }
                    _player.Play();
                }
                return;
            }
            // Non-video: the base player's own state decides between pause and play.
            if (NoVideoSourcePlayerModel.Player.State == PlayerStates.PS_Playing)
            {
                _player.IsClickPlay = false;
                NoVideoSourcePlayerModel.Player.Pause();
            }
            else
            {
                _player.IsClickPlay = true;
                NoVideoSourcePlayerModel.Player.Play();
            }
        }
        public ICommand SeekCommand
        {
            get
            {
                return _seekCmd;
            }
        }
        /// <summary>
        /// Step codes are 1 for range start, 2 for one frame back, 3 for one frame forward and 4
        /// for range end; other values and other parameter types do nothing. The video path uses
        /// the player's own rewind and frame commands.
        /// </summary>
        protected virtual void ExecuteSeek(object parameter)
        {
            int step = 0;
            if (parameter is string)
            {
                // Convert.ToInt32 throws FormatException on a non-numeric string, and rounds a
                // double to the nearest integer, with ties to even, so 2.5 gives 2.
                step = Convert.ToInt32(parameter);
            }
            else if (parameter is int || parameter is double)
            {
                step = Convert.ToInt32(parameter);
            }
            if (IsVideo)
            {
                switch (step) 
                {
                  case 1 : _player.Rewind();return;
                  case 2 : _player.FrameBack();return;
                  case 3 : _player.FrameForward();return;
                  case 4 : _player.Forward();return;
                  default : return; 
                }
                
            }
            switch (step) 
            {
                case 1: NoVideoSourcePlayerModel.Player.Seek((MTime)RangeStart);return;
                // Frame steps are not clamped to the range: from 5, with frame length 0.04, they
                // seek to 4.96 or 5.04.
                case 2: NoVideoSourcePlayerModel.Player.Seek((MTime)(VisiblePosition - FrameLength));return;
                case 3: NoVideoSourcePlayerModel.Player.Seek((MTime)(VisiblePosition + FrameLength));return;
                case 4: NoVideoSourcePlayerModel.Player.Seek((MTime)RangeEnd);return;
                default: return;
            }
        }
        public ICommand ScrubbeCommand
        {
            get
            {
                return _scrubbeCmd;
            }
        }

        protected virtual void ExecuteScrubbe(object parameter)
        {
            double resultTime = 0;
            if (parameter is string)
            {
                resultTime = Convert.ToDouble(parameter as string);
            }
            else if (parameter is int || parameter is double)
            {
                resultTime = Convert.ToDouble(parameter);
            }
            else
            {
                return;
            }
            resultTime = (double)new MTime(resultTime).Aligned(FrameLength);

            if (IsVideo)
            {
                _player.Seek(resultTime);
            }
            else
            {
                NoVideoSourcePlayerModel.Player.Seek((MTime)resultTime);
            }
        }
        public void OnSliderDragStarted()
        {
            // A slider drag is bracketed by the player's StartZoomTick and EndZoomTick.
            _player.StartZoomTick();
        }
        public void OnSliderDragCompleted()
        {
            _player.EndZoomTick();
        }

        #endregion
    }
}
