/*
 * Draws an editing frame with drag handles over one clip of a sequence track, identified by track
 * index, clip index and a time position. Init reads the clip's position, size, rotation and crop
 * values into _propertyParam and turns them into a rectangle with SequenceHelper.CalcuFrame. It
 * then rotates the eight handle points and the rotation handle around that rectangle and raises
 * PropertyChanged for each one so that bindings move the buttons. The host drives a drag by
 * calling DealLeftButtonMouseDown, then DealMouseMove, then DealLeftButtonMouseUp. Mouse-down
 * picks a ChangeAction from the handle or area under the pointer, and each throttled move step
 * edits _propertyParam through a MoveAction_ method. Every step is sent to the DataContext model
 * as keyframe Set actions by NotifyPropertyValueChange, uncommitted during the drag and committed
 * when it ends.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.TimelineEditor;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// PipItem.xaml 的交互逻辑
    /// </summary>
    public partial class PipItem : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Fill that TestOverButton gives to the "ellipse" template part of the handle under the
        /// pointer.
        /// </summary>
        private static SolidColorBrush _buttonMouseOverBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xf1, 0x83, 0x58));
        /// <summary>
        /// Resting fill that TestOverButton restores on every handle it checks that is not under
        /// the pointer.
        /// </summary>
        private static SolidColorBrush _buttonOrigionBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xef, 0x5f, 0x27));
        /// <summary>
        /// Working copy of the clip's position, size, rotation and crop values. Init refills it
        /// while no drag is running, the MoveAction_ methods change it in place, and
        /// CreateEffectActions reads it to build the keyframes.
        /// </summary>
        private PropertyParam _propertyParam = new PropertyParam();
        /// <summary>
        /// Stays uint.MaxValue until the constructor stores the real index. Equal compares against
        /// this field and _clipIndex.
        /// </summary>
        private uint _trackIndex = uint.MaxValue;
        private uint _clipIndex = uint.MaxValue;
        /// <summary>
        /// Time inside the clip, relative to its start. ReloadThumbnail adds the clip's start time
        /// to get a sequence time, and CreateEffectActions stamps every keyframe with this value.
        /// </summary>
        private MTime _position = 0.0;
        /// <summary>
        /// Decides whether a handle click starts a resize action or a crop action (see
        /// SetStateByClickButton).
        /// </summary>
        private PipEditMode _mode = PipEditMode.PMM_SCALE;
        private bool _isInSplitScreenProject = false;
        /// <summary>
        /// Replaced only when a thumbnail request finishes at once. Otherwise the earlier image
        /// stays.
        /// </summary>
        private ImageSource _thumbnailSource = null;
        private double px;
        private double py;
        /// <summary>
        /// Copied from the content rectangle size in Init and used as the thumbnail request size.
        /// </summary>
        private double _clipWidth;
        private double _clipHeight;
        /// <summary>
        /// Drag state. Idle means no drag. While it is not Idle, Init keeps the edited
        /// _propertyParam instead of reading it back from the track, and DealMouseMove applies the
        /// matching MoveAction_ method.
        /// </summary>
        private ChangeAction _curAction = ChangeAction.Idle;
        /// <summary>
        /// Pointer position, in this control's coordinates, at the last applied move step. Each
        /// step measures its delta from here.
        /// </summary>
        private Point _lastPt = new Point();
        /// <summary>
        /// Time of the last applied move step, used for the 100 ms throttle. MinValue lets the
        /// first step through.
        /// </summary>
        private DateTime _lastTime = DateTime.MinValue;

        /// <summary>
        /// Stores which clip this frame edits, the time inside it and the edit mode. Nothing is
        /// computed until Init runs on Loaded or through Refresh. Sequence may be null, and then
        /// Track, Clip and EffectCollection all return null.
        /// </summary>
        public PipItem(uint trackIndex, uint clipIndex, ISequence sequence, MTime position, PipEditMode mode)
        {
            InitializeComponent();

            _trackIndex = trackIndex; _clipIndex = clipIndex;
            Sequence = sequence;
            _position = position;
            _mode = mode;

            // Double-clicks go to the parent PipCanvas (see PipItem_MouseDoubleClick).
            MouseDoubleClick += new MouseButtonEventHandler(PipItem_MouseDoubleClick);
        }

        /// <summary>
        /// Gates ReloadThumbnail: while false, no thumbnail is requested. A change raises
        /// PropertyChanged but does not reload the thumbnail; that waits for the next Init.
        /// </summary>
        public bool IsInSplitScreenProject
        {
            get { return _isInSplitScreenProject; }
            set
            {
                if(_isInSplitScreenProject != value)
                {
                    _isInSplitScreenProject = value;
                    OnPropertyChanged("IsInSplitScreenProject");
                }
            }
        }

        /// <summary>
        /// Read-only for bindings. Init raises its change notification after each ReloadThumbnail
        /// call.
        /// </summary>
        public System.Windows.Media.ImageSource ThumbnailSource
        {
            get { return _thumbnailSource; }
        }

        /// <summary>
        /// Identifies a handle. The crop handles map to the same values as the resize handles in
        /// GetButtonType, and SetStateByClickButton turns a value into a resize or crop action
        /// according to EditMode.
        /// </summary>
        public enum ButtonType
        {
            None = 0,
            LeftTop,
            CenterTop,
            RightTop,
            RightCenter,
            RightBottom,
            CenterBottom,
            LeftBottom,
            LeftCenter,
            Rotation
        }

        /// <summary>
        /// Drag state. The Corp* values come only from crop-mode handle clicks, Move only from a
        /// press inside the frame area, and Rotation from the rotation handle in either mode.
        /// </summary>
        private enum ChangeAction
        {
            Idle = 0,
            LeftTop,
            CenterTop,
            RightTop,
            RightCenter,
            RightBottom,
            CenterBottom,
            LeftBottom,
            LeftCenter,
            Rotation,
            Move,
            CorpTopLeft,
            CorpTopRight,
            CorpBottomRight,
            CorpBottomLeft,
            CorpLeft,
            CorpTop,
            CorpRight,
            CorpBottom
        }

        /// <summary>
        /// Shape sends the nine geometry parameters and Preview sends one boolean parameter (see
        /// CreateEffectActions). Every call in this class uses the default, Shape.
        /// </summary>
        private enum NotifyMode
        {
            Shape = 0,
            Preview
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the stored value is replaced. Init and the
        /// MoveAction_ methods change _propertyParam directly and raise no "PropertyParam" change.
        /// </summary>
        public PropertyParam PropertyParam
        {
            get { return _propertyParam; }
            set
            {
                if(_propertyParam != value)
                {
                    _propertyParam = value;
                    OnPropertyChanged("PropertyParam");
                }
            }
        }

        public Braveren.PinnacleServices.ISequence Sequence { get; set; }

        /// <summary>
        /// The TrackIndex and ClipIndex setters raise no notification and do not recompute the
        /// frame. Call Refresh after changing them.
        /// </summary>
        public uint TrackIndex
        {
            get { return _trackIndex; }
            set
            {
                if(_trackIndex != value)
                {
                    _trackIndex = value;
                }
            }
        }
        public uint ClipIndex
        {
            get { return _clipIndex; }
            set
            {
                if(_clipIndex != value)
                {
                    _clipIndex = value;
                }
            }
        }

        /// <summary>
        /// Looked up again on every access. Clip and EffectCollection each read this property
        /// twice.
        /// </summary>
        public ITrack Track
        {
            get
            {
                if (Sequence != null)
                {
                    return Sequence.GetTrack(TrackIndex);
                }
                return null;
            }
        }
        public IBaseClip Clip
        {
            get
            {
                if (Track != null)
                {
                    return Track.GetClip(ClipIndex);
                }
                return null;
            }
        }
        public IEffectCollection EffectCollection
        {
            get
            {
                if (Track != null)
                {
                    return Track.GetClipEffects(ClipIndex);
                }
                return null;
            }
        }

        /// <summary>
        /// Walks the clip's effect collection and returns the first effect whose property operator
        /// ID matches the fixed Guid. Returns null when there is no collection or no match.
        /// </summary>
        public IEffect Property
        {
            get
            {
                IEffectCollection eff = EffectCollection;
                if (eff == null)
                {
                    return null;
                }
                foreach (IEffect e in eff)
                {
                    if (e.GetProperty(e.Categories).ID.Operator.Equals(new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D")))
                    {
                        return e;
                    }
                }
                return null;
            }
        }

        public double ClipWidth { get { return _clipWidth; } }
        public double ClipHeight { get { return _clipHeight; } }

        /// <summary>
        /// Subtracted from the pointer angle in MoveAction_Rotation. It is not set inside this
        /// class, so it stays 0 unless the host sets it.
        /// </summary>
        public double DeviationAngle { get; set; }

        /// <summary>
        /// Anchor points in this control's coordinates. Init sets all of them together and then
        /// raises their notifications; the setters themselves raise none.
        /// </summary>
        public Point RotationBasePt { get; set; }
        public Point RotationPt { get; set; }
        public Point LeftTopPt { get; set; }
        public Point CenterTopPt { get; set; }
        public Point RightTopPt { get; set; }
        public Point RightCenterPt { get; set; }
        public Point RightBottomPt { get; set; }
        public Point CenterBottomPt { get; set; }
        public Point LeftBottomPt { get; set; }
        public Point LeftCenterPt { get; set; }

        /// <summary>
        /// Side length of the square resize and rotation handles. Each *ButtonPt getter moves half
        /// of this up and left so the handle is centred on its anchor point.
        /// </summary>
        public double ButtonWidth { get { return 10; } }

        /// <summary>
        /// The crop handles are bars CropButtonWidth by CropButtonHeight. The Crop*BtPt getters
        /// subtract CropButtonWidth on the right and bottom sides so the bar sits inside the
        /// corner.
        /// </summary>
        public double CropButtonWidth { get { return 20; } }

        public double CropButtonHeight { get { return 5; } }

        /// <summary>
        /// Top-left corner for a handle centred on RotationBasePt. For example, (100, 50) gives
        /// (95, 45).
        /// </summary>
        public Point RotationBaseButtonPt
        {
            get
            {
                Point pt = RotationBasePt;
                return new Point(pt.X - ButtonWidth / 2, RotationBasePt.Y - ButtonWidth / 2);
            }
        }
        public Point RotationButtonPt
        {
            get
            {
                Point pt = RotationPt;
                return new Point(pt.X - ButtonWidth / 2, RotationPt.Y - ButtonWidth / 2);
            }
        }

        public Point LeftTopButtonPt
        {
            get
            {
                Point pt = LeftTopPt;
                return new Point(pt.X - ButtonWidth / 2, LeftTopPt.Y - ButtonWidth / 2);
            }
        }
        public Point CenterTopButtonPt
        {
            get
            {
                Point pt = CenterTopPt;
                return new Point(pt.X - ButtonWidth / 2, CenterTopPt.Y - ButtonWidth / 2);
            }
        }
        public Point RightTopButtonPt
        {
            get
            {
                Point pt = RightTopPt;
                return new Point(pt.X - ButtonWidth / 2, RightTopPt.Y - ButtonWidth / 2);
            }
        }
        public Point RightCenterButtonPt
        {
            get
            {
                Point pt = RightCenterPt;
                return new Point(pt.X - ButtonWidth / 2, RightCenterPt.Y - ButtonWidth / 2);
            }
        }
        public Point RightBottomButtonPt
        {
            get
            {
                Point pt = RightBottomPt;
                return new Point(pt.X - ButtonWidth / 2.0, RightBottomPt.Y - ButtonWidth / 2.0);
            }
        }
        public Point CenterBottomButtonPt
        {
            get
            {
                Point pt = CenterBottomPt;
                return new Point(pt.X - ButtonWidth / 2, CenterBottomPt.Y - ButtonWidth / 2);
            }
        }
        public Point LeftBottomButtonPt
        {
            get
            {
                Point pt = LeftBottomPt;
                return new Point(pt.X - ButtonWidth / 2, LeftBottomPt.Y - ButtonWidth / 2);
            }
        }
        public Point LeftCenterButtonPt
        {
            get
            {
                Point pt = LeftCenterPt;
                return new Point(pt.X - ButtonWidth / 2, LeftCenterPt.Y - ButtonWidth / 2);
            }
        }

        /// <summary>
        /// Turns the rotation from degrees to radians, rotates a one-pixel outward offset by it and
        /// adds it to the corner. At rotation 0 with LeftTopPt at (50, 40), the result is (49, 39).
        /// </summary>
        public Point CropLeftTopBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(-1.0 ,-1.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point leftTop = LeftTopPt;
                return new Point(leftTop.X + pt.X, LeftTopPt.Y + pt.Y);
            }
        }

        /// <summary>
        /// Centres the bar horizontally on the top edge. At rotation 0 with CenterTopPt at (150,
        /// 40), the result is (150 - 10 + 0, 40 - 1) = (140, 39).
        /// </summary>
        public Point CropTopBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(0.0, -1.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point CenterTop = CenterTopPt;
                return new Point(CenterTop.X - CropButtonWidth / 2 + pt.X, CenterTopPt.Y + pt.Y);
            }
        }

        /// <summary>
        /// Moves the bar left by its full width so it ends at the corner. At rotation 0 with
        /// RightTopPt at (200, 40), the result is (181, 39).
        /// </summary>
        public Point CropTopRightBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(1.0, -1.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point RightTop = RightTopPt;
                return new Point(RightTop.X - CropButtonWidth + pt.X, RightTopPt.Y + pt.Y);
            }
        }
        /// <summary>
        /// Moves the bar left by CropButtonWidth and up by half of CropButtonWidth, then adds the
        /// rotated outward offset.
        /// </summary>
        public Point CropRightBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(1.0, 0.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point RightCenter = RightCenterPt;
                return new Point(RightCenter.X - CropButtonWidth + pt.X, RightCenterPt.Y - CropButtonWidth / 2 + pt.Y);
            }
        }
        public Point CropRightBottomBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(1.0, 1.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point RightBottom = RightBottomPt;
                return new Point(RightBottom.X - CropButtonWidth + pt.X, RightBottomPt.Y - CropButtonWidth + pt.Y);
            }
        }
        public Point CropBottomBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(0.0, 1.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point CenterBottom = CenterBottomPt;
                return new Point(CenterBottom.X - CropButtonWidth / 2 + pt.X, CenterBottomPt.Y - CropButtonWidth + pt.Y);
            }
        }
        public Point CropLeftBottomBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(-1.0, 1.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point LeftBottom = LeftBottomPt;
                return new Point(LeftBottom.X + pt.X, LeftBottomPt.Y - CropButtonWidth + pt.Y);
            }
        }
        public Point CropLeftBtPt
        {
            get
            {
                Point pt = SequenceHelper.RotationPoint(new Point(-1.0, 0.0), (PropertyParam.Rotation / 180) * Math.PI);
                Point LeftCenter = LeftCenterPt;
                return new Point(LeftCenter.X + pt.X, LeftCenterPt.Y - CropButtonWidth / 2 + pt.Y);
            }
        }

        /// <summary>
        /// Changing the position raises no notification. Refresh reads the clip at the new time.
        /// </summary>
        public MTime Position { get { return _position; } 
            set { if (_position != value) { _position = value; } } }

        /// <summary>
        /// Clip rotation in degrees, the same value that Init uses to rotate the handle points.
        /// </summary>
        public double RotationAngle
        {
            get
            {
                return PropertyParam.Rotation;
            }
        }

        /// <summary>
        /// Raises only "IsCropMode". LineStrokeDashArray and the handle positions are announced
        /// again only by Init.
        /// </summary>
        public PipEditMode EditMode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnPropertyChanged("IsCropMode");
                }
            }
        }

        public bool IsCropMode
        {
            get
            {
                return _mode == PipEditMode.PMM_CROP;
            }
        }

        /// <summary>
        /// Two-unit dashes in crop mode. Null gives a solid line.
        /// </summary>
        public DoubleCollection LineStrokeDashArray
        {
            get
            {
                if (_mode == PipEditMode.PMM_CROP)
                {
                    return new DoubleCollection() { 2.0 };
                }
                return null;
            }
        }

        /// <summary>
        /// Width of the parent PipCanvas content rectangle, or 0 when the parent is not a
        /// PipCanvas. The MoveAction_ methods divide by it and by ContentHeight to turn pixels into
        /// percentages, so they need a PipCanvas parent.
        /// </summary>
        double ContentWidth
        {
            get
            {
                PipCanvas pipCanvas = this.Parent as PipCanvas;
                if (pipCanvas != null)
                {
                    return pipCanvas.ContentRect.Width;
                }
                return 0.0;
            }
        }
        double ContentHeight
        {
            get
            {
                PipCanvas pipCanvas = Parent as PipCanvas;
                if (pipCanvas != null)
                {
                    return pipCanvas.ContentRect.Height;
                }
                return 0.0;
            }
        }
        double ContentX
        {
            get
            {
                PipCanvas pipCanvas = Parent as PipCanvas;
                if (pipCanvas != null)
                {
                    return pipCanvas.ContentRect.X;
                }
                return 0.0;
            }
        }
        double ContentY
        {
            get
            {
                PipCanvas pipCanvas = Parent as PipCanvas;
                if (pipCanvas != null)
                {
                    return pipCanvas.ContentRect.Y;
                }
                return 0.0;
            }
        }

        
        // Proprery Changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged is read once for the null check and once for the call.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// True when this frame edits the given track and clip, so the host can find the frame for
        /// a clip.
        /// </summary>
        public bool Equal(uint trackIndex, uint clipIndex)
        {
            return (trackIndex == _trackIndex) && (clipIndex == _clipIndex);
        }
        /// <summary>
        /// Recomputes the frame. During a drag, Init keeps the in-progress values instead of
        /// rereading them.
        /// </summary>
        public void Refresh()
        {
            Init();
        }

        /// <summary>
        /// Hit test for the rotated frame. Gets the frame rectangle, moves its centre into this
        /// control's coordinates, turns the pointer offset back by the rotation into the frame's
        /// own axes, and compares it with the half extents. Example: a 100 by 50 frame with the
        /// pointer 30 px right and 20 px below the centre gives |30| &lt; 50 and |20| &lt; 25, so
        /// it returns true.
        /// </summary>
        public bool TestOverArea(MouseEventArgs e)
        {
            if (!IsLoaded)
            {
                return false;
            }
            if (mainCanvas.Visibility == System.Windows.Visibility.Collapsed)
            {
                return false;
            }
            Point pt = e.GetPosition(this);
            // CalcuFrame is called here with the rotation negated, as Init also does. Both exit
            // paths restore the sign so the shared _propertyParam is left unchanged.
            _propertyParam.Rotation = -_propertyParam.Rotation;
            PipRectParam rectParam = new PipRectParam();
            if (!GetFrame(ref rectParam))
            {
                _propertyParam.Rotation = -_propertyParam.Rotation;
                return false;
            }
                    
            // GetFrame includes the ContentX/ContentY offset, while the pointer is relative to
            // this control, which Init places at that offset.
            rectParam.CenterPoint.X -= ContentX;
            rectParam.CenterPoint.Y -= ContentY;
            Point ptResult = SequenceHelper.RotationPoint(new Point(pt.X - rectParam.CenterPoint.X, pt.Y - rectParam.CenterPoint.Y),
                (_propertyParam.Rotation / 180) * Math.PI);
            _propertyParam.Rotation = -_propertyParam.Rotation;
            // The comparisons are strict, so a point exactly on the edge counts as outside.
            if (Math.Abs(ptResult.X) < rectParam.Width / 2 && Math.Abs(ptResult.Y) < rectParam.Height / 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opposite handles share a base angle: 45 for the main diagonal, 135 for the other
        /// diagonal, 90 for vertical and 0 for horizontal. The clip rotation is added so the resize
        /// cursor follows the tilt. For example, rotation 30 on CenterTop asks for 120. None uses
        /// angle 0.
        /// </summary>
        public System.Windows.Input.Cursor GetCursor(ButtonType tp)
        {
            double angle = 0.0;
            switch (tp)
            {
                case ButtonType.LeftTop:
                    angle = 45;
                    break;
                case ButtonType.CenterTop:
                    angle = 90;
                    break;
                case ButtonType.RightTop:
                    angle = 135;
                    break;
                case ButtonType.RightCenter:
                    angle = 0;
                    break;
                case ButtonType.RightBottom:
                    angle = 45;
                    break;
                case ButtonType.CenterBottom:
                    angle = 90;
                    break;
                case ButtonType.LeftBottom:
                    angle = 135;
                    break;
                case ButtonType.LeftCenter:
                    angle = 0;
                    break;
                case ButtonType.Rotation:
                    // FindResource throws when the key is not found. A null from the as-cast would
                    // also fail on .Cursor.
                    return (Application.Current.FindResource("TitlePlayerRotateCursor") as Braveren.AppFramework.WPF.CursorHelper).Cursor;
            }
            return SequenceHelper.GetResizeCursor(_propertyParam.Rotation + angle);
        }

        /// <summary>
        /// Highlights the first handle under the pointer and reports its type through the ref
        /// parameter. Handles checked before it are reset; handles after it are not reset on this
        /// call. It returns false, leaving the type unchanged, while the control is not loaded or
        /// the frame is collapsed.
        /// </summary>
        public bool TestOverButton(MouseEventArgs e, ref ButtonType type)
        {
            if (!IsLoaded)
            {
                return false;
            }
            if (mainCanvas.Visibility == System.Windows.Visibility.Collapsed)
            {
                return false;
            }
            Point pt = e.GetPosition(this);     
            // Only Button children count as handles. Other shapes on mainCanvas are skipped.
            foreach (UIElement ueChild in mainCanvas.Children)
            {
                if (ueChild is System.Windows.Controls.Button)
                {
                    if (IsOverButton(ueChild as System.Windows.Controls.Button, pt))
                    {
                        SetButton(_buttonMouseOverBrush, ueChild as System.Windows.Controls.Button);
                        type = GetButtonType(ueChild as System.Windows.Controls.Button);
                        return true;
                    }
                    else
                    {
                        SetButton(_buttonOrigionBrush, ueChild as System.Windows.Controls.Button);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies one drag step. The pointer delta is taken from _lastPt, rotated into the clip's
        /// own axes and passed to the MoveAction_ method for _curAction. The step is then sent
        /// uncommitted. Mouse movement without a drag does nothing.
        /// </summary>
        public void DealMouseMove(MouseEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (mainCanvas.Visibility == System.Windows.Visibility.Collapsed)
            {
                return;
            }
            // Covers a button release that never reached DealLeftButtonMouseUp: the pending change
            // is committed and the drag ends here.
            if (Mouse.LeftButton != MouseButtonState.Pressed && _curAction != ChangeAction.Idle)
            {
                NotifyPropertyValueChange(true);
                _curAction = ChangeAction.Idle;
            }
            Point pt = e.GetPosition(this);

            if (_curAction != ChangeAction.Idle)
            {
                // The event is marked handled even for throttled steps, so a drag never passes
                // movement on to other handlers.
                e.Handled = true;
                // At most one step per 100 ms. A skipped event does not update _lastPt, so the
                // next applied step includes all movement since the last one. For example, events
                // every 16 ms produce about one step every 100 ms covering six events' worth of
                // motion.
                TimeSpan ts = DateTime.Now - _lastTime;
                if (ts.TotalMilliseconds < 100)
                {
                    return;
                }
                _lastTime = DateTime.Now;
                PipRectParam rectParam = new PipRectParam();
                if (!GetFrame(ref rectParam))
                {
                    return;
                }
                // The step goes ahead only when the clip exposes IResolution and
                // GetVideoSourceInfo(0) succeeds. Otherwise it is dropped without moving _lastPt.
                IResolution resolution = Clip.As<IResolution>();
                if (resolution == null)
                {
                    return;
                }
                VideoSourceInfo info;
                if (!resolution.GetVideoSourceInfo(0, out info))
                {
                    return;
                }
                // Sizes before this step. The resize methods pass them to fitWidthHeight as the
                // reference aspect ratio.
                double originSizeX = _propertyParam.SizeX;
                double originSizeY = _propertyParam.SizeY;
                double dX = pt.X - _lastPt.X;
                double dY = pt.Y - _lastPt.Y;
                // Rotating the screen delta by minus the clip rotation gives the motion along the
                // clip's own width and height. The resize and crop methods work with this value.
                Point tmpPt = SequenceHelper.RotationPoint(new Point(dX, dY),
                    -_propertyParam.Rotation / 180 * Math.PI);
                switch (_curAction)
                {
                    case ChangeAction.LeftTop:
                        // The two zeros only fill dpx and dpy, which the method overwrites.
                        // Holding Ctrl switches the resize from a fixed opposite edge to an anchor
                        // based on the crop offsets.
                        MoveAction_TopLeft(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CenterTop:
                        MoveAction_TopCenter(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.RightTop:
                        MoveAction_TopRight(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.RightCenter:
                        MoveAction_RightCenter(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.RightBottom:
                        MoveAction_BottomRight(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CenterBottom:
                        MoveAction_BottomCenter(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.LeftBottom:
                        MoveAction_BottomLeft(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.LeftCenter:
                        MoveAction_LeftCenter(rectParam, tmpPt, originSizeX, originSizeY, 0, 0,
                            Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    // Move uses the raw screen delta, because the position is not rotated with the
                    // clip.
                    case ChangeAction.Move:
                        MoveAction_Move(rectParam, dX, dY);
                        break;
                    case ChangeAction.Rotation:
                        // The angle is measured against rectParam.CenterPoint, which includes the
                        // content offset, so the pointer is taken in the parent canvas's
                        // coordinates when the parent is a Canvas.
                        Canvas parent = Parent as Canvas;
                        Point newPt = new Point(pt.X, pt.Y);
                        if (parent != null)
                        {                           
                            newPt = e.GetPosition(parent);
                        }
                        // Shift snaps the angle to 15-degree steps.
                        MoveAction_Rotation(rectParam, 0, 0, newPt, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                        break;
                    case ChangeAction.CorpLeft:
                        MoveAction_CorpLeftCenter(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CorpTop:
                        MoveAction_CorpTopCenter(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CorpRight:
                        MoveAction_CorpRightCenter(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CorpBottom:
                        MoveAction_CorpBottomCenter(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CorpTopLeft:
                        MoveAction_CorpTopLeft(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CorpTopRight:
                        MoveAction_CorpTopRight(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CorpBottomRight:
                        MoveAction_CorpBottomRight(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    case ChangeAction.CorpBottomLeft:
                        MoveAction_CorpBottomLeft(rectParam, tmpPt, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
                        break;
                    // Idle cannot get here because of the check above. Anything unhandled ends the
                    // step without moving _lastPt or notifying.
                    default:
                        return;
                }
                // The next delta starts from here, and the uncommitted notify lets the model
                // preview the step.
                _lastPt = pt;
                NotifyPropertyValueChange(false);
            }

        }
        /// <summary>
        /// With bCheckButton true, a press on a handle starts a resize, crop or rotate action. With
        /// it false, a press inside the frame starts Move. The caller picks which test runs, so
        /// both tests take two calls. Handled is set only when an action starts.
        /// </summary>
        public void DealLeftButtonMouseDown(MouseButtonEventArgs e, bool bCheckButton)
        {
            if (!IsLoaded)
            {
                return;
            }
            Point pt = e.GetPosition(this);
            if (bCheckButton)
            {
                PipItem.ButtonType tp = ButtonType.None;
                if (TestOverButton(e, ref tp))
                {
                    // A named button that GetButtonType does not know returns None, which leaves
                    // _curAction unchanged.
                    SetStateByClickButton(tp);
                    if (tp != PipItem.ButtonType.None)
                    {
                        _lastPt = pt;
                        e.Handled = true;
                    }
                }
            }
            else
            {
                if (TestOverArea(e))
                {
                    _lastPt = pt;
                    e.Handled = true;
                    _curAction = ChangeAction.Move;
                }
            }
        }
        /// <summary>
        /// Sends the committed version of the last values only if a drag was running, then always
        /// returns to Idle.
        /// </summary>
        public void DealLeftButtonMouseUp(MouseButtonEventArgs e)
        {
            if (_curAction != ChangeAction.Idle)
            {
                NotifyPropertyValueChange(true);
            }
            _curAction = ChangeAction.Idle;
        }

        /// <summary>
        /// Requests a thumbnail of the track at this frame's time, sized to the content rectangle,
        /// only in split-screen projects. Exits without changing the current image when Sequence or
        /// Track is missing, the sequence has no IImageSource, or the time falls before the clip
        /// start.
        /// </summary>
        void ReloadThumbnail()
        {
            if(!_isInSplitScreenProject)
                return;
            if (Sequence == null || Track == null)
            {
                return;
            }
            IImageSource imgSource = Sequence.As<IImageSource>();
            if (imgSource == null)
                return;
            VideoFormat format = new VideoFormat();
            Sequence.GetVideoFormat(ref format);
            MTime startTime = Track.GetClipTime(_clipIndex, (uint)TimeEdge.Start);
            MTime stopTime = Track.GetClipTime(_clipIndex, (uint)TimeEdge.Stop);
            // Position is relative to the clip, so the clip's start is added. When the result
            // lands exactly on the stop time, it moves back one frame length so the request stays
            // inside the clip.
            MTime imgPos = Position + startTime;
            if (imgPos == stopTime)
                imgPos -= format.FrameLength;
            if (imgPos < startTime)
                return;
            // Convert.ToUInt32 rounds the fractional content size to whole pixels. Track effects
            // are left out of the image.
            ImageParameters iParam = new ImageParameters{
                TrackIndex = TrackIndex,
                Position = imgPos,
                Height = Convert.ToUInt32(_clipHeight),
                Width = Convert.ToUInt32(_clipWidth),
                IgnoreTrackEffect = true, 
            };

            var del = new Braveren.AppFramework.DelayLoadedMrThumbnail();
            Braveren.AppFramework.ICacheRequest request = imgSource.GetImage(del, iParam, ThumbnailRequestOptions.None, null);
            // Only a result that is already Loaded is used. A request that finishes later does not
            // update ThumbnailSource here.
            if (request.State == Braveren.AppFramework.CacheRequestState.Loaded)
                _thumbnailSource = del.BitmapSource;
        }

        /// <summary>
        /// Computes the frame rectangle in the parent canvas's coordinates, with the content offset
        /// included, and widens it for anamorphic clips. Returns false when CalcuFrame cannot
        /// produce a frame, and the callers stop there. Init calls CalcuFrame directly with a zero
        /// offset instead.
        /// </summary>
        bool GetFrame(ref PipRectParam rectParam)
        {
            bool bWideScreen = false;
            FormatterScalerModes formatter = Track.GetFormatterScalerMode(ClipIndex);
            if (formatter == FormatterScalerModes.FormatterScalerModeAnamorphic)
            {
                bWideScreen = true;
            }
            return SequenceHelper.CalcuFrame(Clip, ContentX, ContentY, ContentWidth, ContentHeight, _propertyParam, ref rectParam, bWideScreen);
        }

        /// <summary>
        /// Sends the current values to whichever model the DataContext provides: a
        /// TimelineEditorPreviewView wrapping a GenericPreviewModel, or an IClipEditorAVModel. Each
        /// one that matches receives the same actions. commit is false for live drag steps and true
        /// when the drag ends.
        /// </summary>
        void NotifyPropertyValueChange(bool commit, NotifyMode mode = NotifyMode.Shape, bool isPIPEnabled = false)
        {
            TimelineEditorPreviewView timelEditor = DataContext as TimelineEditorPreviewView;
            GenericPreviewModel preViewModel = timelEditor == null ? null : timelEditor.Model as GenericPreviewModel;
            IClipEditorAVModel workArea = DataContext as IClipEditorAVModel;
            OperatorInterpolationAction[] actions = CreateEffectActions(mode, isPIPEnabled);

            if (preViewModel != null)
            {
                preViewModel.NotifyClipPropertyChanged(TrackIndex, ClipIndex, actions, commit);
            }
            if (workArea != null)
            {
                workArea.OnClipPropertyChanged(TrackIndex, ClipIndex, actions, commit);
            }
        }


        #region Transaction
        /// <summary>
        /// Keeps the earlier aspect ratio: whichever side changed more in relative terms is kept
        /// and the other is derived from it. Example: 100x50 to 120x52 gives rates 0.2 and 0.04, so
        /// height becomes 60. The result is then scaled down so neither side exceeds 200; for
        /// example, 300x150 becomes 200x100.
        /// </summary>
        private void fitWidthHeight(double prewidth, double preheight, ref double width, ref double height)
        {
            double prWidthRate = Math.Abs(1 - width / prewidth);
            double prHeightRate = Math.Abs(1 - height / preheight);
            if (prWidthRate > prHeightRate)
            {
                height = preheight * width / prewidth;
            }
            else
            {
                width = prewidth * height / preheight;
            }
            if (width > 200 || height > 200)
            {
                double max = 1;
                max = Math.Max(width, height) / 200;
                width = width / max;
                height = height / max;
            }
        }

        /// <summary>
        /// Builds keyframe Set actions at Position with hold interpolation in clip time. Shape
        /// gives nine actions: IDs 1 to 5 take PositionX, PositionY, SizeX, SizeY and Rotation, and
        /// IDs 16 to 19 take CorpLeft, CorpTop, CorpRight and CorpBottom. Preview gives one boolean
        /// action.
        /// </summary>
        OperatorInterpolationAction[] CreateEffectActions(NotifyMode mode = NotifyMode.Shape, bool isPIPEnabled = false)
        {
            MTime pos = Position;

            OperatorInterpolationAction[] actions;
            if (mode == NotifyMode.Shape)
            {
                // The array elements are given their fields in place without being constructed,
                // which works because OperatorInterpolationAction is a value type.
                actions = new OperatorInterpolationAction[9];
                for (int i = 0; i < 9; i++)
                {
                    actions[i].type = OperatorInterpolationActionType.Set;
                }
                actions[0].ParameterID = 1;
                actions[0].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.PositionX), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[1].ParameterID = 2;
                actions[1].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.PositionY), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[2].ParameterID = 3;
                actions[2].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.SizeX), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[3].ParameterID = 4;
                actions[3].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.SizeY), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[4].ParameterID = 5;
                actions[4].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.Rotation), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[5].ParameterID = 16;
                actions[5].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.CorpLeft), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[6].ParameterID = 17;
                actions[6].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.CorpTop), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[7].ParameterID = 18;
                actions[7].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.CorpRight), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
                actions[8].ParameterID = 19;
                actions[8].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _propertyParam.CorpBottom), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
            }
            else
            {
                actions = new OperatorInterpolationAction[1];
                actions[0].type = OperatorInterpolationActionType.Set;
                actions[0].ParameterID = 29;
                // The flag is stored as a Bool-typed parameter holding the integer 1 or 0.
                actions[0].key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Bool, Convert.ToInt32(isPIPEnabled)), pos),
                    null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Clip);
            }
            return actions;
        }

        #endregion

        /// <summary>
        /// Maps a handle to its type by the element Name. The crop handles give the same values as
        /// the resize handles in the same place. Any other name gives None.
        /// </summary>
        ButtonType GetButtonType(System.Windows.Controls.Button bt)
        {
            if (bt.Name == "LeftTop")
            {
                return ButtonType.LeftTop;
            }
            if (bt.Name == "CenterTop")
            {
                return ButtonType.CenterTop;
            }
            if (bt.Name == "RightTop")
            {
                return ButtonType.RightTop;
            }
            if (bt.Name == "RightCenter")
            {
                return ButtonType.RightCenter;
            }
            if (bt.Name == "RightBottom")
            {
                return ButtonType.RightBottom;
            }
            if (bt.Name == "CenterBottom")
            {
                return ButtonType.CenterBottom;
            }
            if (bt.Name == "LeftBottom")
            {
                return ButtonType.LeftBottom;
            }
            if (bt.Name == "LeftCenter")
            {
                return ButtonType.LeftCenter;
            }
            if (bt.Name == "Rotation")
            {
                return ButtonType.Rotation;
            }
            if (bt.Name == "CropLeftTop")
            {
                return ButtonType.LeftTop;
            }
            if (bt.Name == "CropTop")
            {
                return ButtonType.CenterTop;
            }
            if (bt.Name == "CropRightTop")
            {
                return ButtonType.RightTop;
            }
            if (bt.Name == "CropRight")
            {
                return ButtonType.RightCenter;
            }
            if (bt.Name == "CropRightBottom")
            {
                return ButtonType.RightBottom;
            }
            if (bt.Name == "CropBottom")
            {
                return ButtonType.CenterBottom;
            }
            if (bt.Name == "CropBottomLeft")
            {
                return ButtonType.LeftBottom;
            }
            if (bt.Name == "CropLeft")
            {
                return ButtonType.LeftCenter;
            }
            return ButtonType.None;
        }

        /// <summary>
        /// Turns a handle click into the drag action for the current mode: resize actions in scale
        /// mode, crop actions in crop mode, and Rotation in both. None, or any other mode, leaves
        /// _curAction unchanged.
        /// </summary>
        void SetStateByClickButton(ButtonType type)
        {
            switch (EditMode)
            {
                case PipEditMode.PMM_SCALE:
                    {
                        switch (type)
                        {
                            case ButtonType.LeftTop:
                                _curAction = ChangeAction.LeftTop;
                                break;
                            case ButtonType.CenterTop:
                                _curAction = ChangeAction.CenterTop;
                                break;
                            case ButtonType.RightTop:
                                _curAction = ChangeAction.RightTop;
                                break;
                            case ButtonType.RightCenter:
                                _curAction = ChangeAction.RightCenter;
                                break;
                            case ButtonType.RightBottom:
                                _curAction = ChangeAction.RightBottom;
                                break;
                            case ButtonType.CenterBottom:
                                _curAction = ChangeAction.CenterBottom;
                                break;
                            case ButtonType.LeftBottom:
                                _curAction = ChangeAction.LeftBottom;
                                break;
                            case ButtonType.LeftCenter:
                                _curAction = ChangeAction.LeftCenter;
                                break;
                            case ButtonType.Rotation:
                                _curAction = ChangeAction.Rotation;
                                break;
                        }
                    }
                    break;
                case PipEditMode.PMM_CROP:
                    {
                        switch (type)
                        {
                            case ButtonType.LeftTop:
                                _curAction = ChangeAction.CorpTopLeft;
                                break;
                            case ButtonType.CenterTop:
                                _curAction = ChangeAction.CorpTop;
                                break;
                            case ButtonType.RightTop:
                                _curAction = ChangeAction.CorpTopRight;
                                break;
                            case ButtonType.RightCenter:
                                _curAction = ChangeAction.CorpRight;
                                break;
                            case ButtonType.RightBottom:
                                _curAction = ChangeAction.CorpBottomRight;
                                break;
                            case ButtonType.CenterBottom:
                                _curAction = ChangeAction.CorpBottom;
                                break;
                            case ButtonType.LeftBottom:
                                _curAction = ChangeAction.CorpBottomLeft;
                                break;
                            case ButtonType.LeftCenter:
                                _curAction = ChangeAction.CorpLeft;
                                break;
                            case ButtonType.Rotation:
                                _curAction = ChangeAction.Rotation;
                                break;
                        }
                    }
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Recolours the handle's "ellipse" template part. Does nothing when the applied template
        /// has no such element.
        /// </summary>
        void SetButton(SolidColorBrush brush, System.Windows.Controls.Button bt)
        {
            Ellipse ellipse = bt.Template.FindName("ellipse", bt) as Ellipse;
            if (ellipse == null)
            {
                return;
            }
            ellipse.Fill = brush;          
        }
        /// <summary>
        /// Only visible buttons count. The point is translated into the button's own coordinates
        /// and checked against its explicit Width and Height, edges included. An unset Width or
        /// Height is NaN, so that button never matches.
        /// </summary>
        bool IsOverButton(System.Windows.Controls.Button bt, Point pt)
        {
            if (bt.Visibility != System.Windows.Visibility.Visible)
            {
                return false;
            }
            Point ptResult = this.TranslatePoint(pt, bt);
            if (ptResult.X >= 0 && ptResult.X <= bt.Width && ptResult.Y >= 0 && ptResult.Y <= bt.Height)
            {
                return true;
            }
            return false;
        }

        #region Event Process
        /// <summary>
        /// Computes the frame as soon as the control is loaded, then announces IsCropMode, which
        /// Init itself does not raise.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
            OnPropertyChanged("IsCropMode");
        }
        /// <summary>
        /// Recomputes the frame and every handle point from _propertyParam, then raises
        /// notifications for all bound properties. When idle, it first reads the clip's values at
        /// Position and exits quietly if that fails or there is no Canvas parent. During a drag, it
        /// reuses the edited values.
        /// </summary>
        void Init()
        {
            ITrack track = Track;
            Canvas parent = Parent as Canvas;
            if (_curAction == ChangeAction.Idle)
            {
                if (parent == null || !SequenceHelper.GetProperty(track, ClipIndex, Position, ref _propertyParam))
                {
                    return;
                }
            }
            PipRectParam rectParam = new PipRectParam();
            bool bWideScreen = false;
            FormatterScalerModes formatter = track.GetFormatterScalerMode(ClipIndex);
            if (formatter == FormatterScalerModes.FormatterScalerModeAnamorphic)
            {
                bWideScreen = true;
            }
            // The rotation is negated only for the CalcuFrame call and restored on both paths. The
            // frame is computed with a zero offset, so the points come out in this control's
            // coordinates while the control itself is placed at ContentX/ContentY.
            _propertyParam.Rotation = -_propertyParam.Rotation;
            if (!SequenceHelper.CalcuFrame(Clip, 0.0, 0.0, ContentWidth, ContentHeight,
                _propertyParam, ref rectParam, bWideScreen))
            {
                // A collapsed frame hides the handles, and TestOverArea, TestOverButton and
                // DealMouseMove then ignore input.
                mainCanvas.Visibility = System.Windows.Visibility.Collapsed;
                _propertyParam.Rotation = -_propertyParam.Rotation;
                return;
            }
            mainCanvas.Visibility = System.Windows.Visibility.Visible;
            _propertyParam.Rotation = -_propertyParam.Rotation;

            // pt0 to pt7 are the corners and edge midpoints of the rectangle in clockwise order
            // from top-left, relative to its centre and rotated by the clip rotation. At rotation
            // 0, a 200x100 frame gives pt0 = (-100, -50) and pt3 = (100, 0).
            Point pt0 = SequenceHelper.RotationPoint(new Point(-rectParam.Width / 2, -rectParam.Height / 2),
                (_propertyParam.Rotation / 180) * Math.PI);
            Point pt1 = SequenceHelper.RotationPoint(new Point(0, -rectParam.Height / 2),
                (_propertyParam.Rotation / 180) * Math.PI);
            Point pt2 = SequenceHelper.RotationPoint(new Point(rectParam.Width / 2, -rectParam.Height / 2),
                (_propertyParam.Rotation / 180) * Math.PI);
            Point pt3 = SequenceHelper.RotationPoint(new Point(rectParam.Width / 2, 0),
                (_propertyParam.Rotation / 180) * Math.PI);
            Point pt4 = SequenceHelper.RotationPoint(new Point(rectParam.Width / 2, +rectParam.Height / 2),
               (_propertyParam.Rotation / 180) * Math.PI);
            Point pt5 = SequenceHelper.RotationPoint(new Point(0, rectParam.Height / 2),
                (_propertyParam.Rotation / 180) * Math.PI);
            Point pt6 = SequenceHelper.RotationPoint(new Point(-rectParam.Width / 2, rectParam.Height / 2),
                (_propertyParam.Rotation / 180) * Math.PI);
            Point pt7 = SequenceHelper.RotationPoint(new Point(-rectParam.Width / 2, 0),
                (_propertyParam.Rotation / 180) * Math.PI);
            Point ptCenter = SequenceHelper.RotationPoint(new Point(-rectParam.Width / 2 * (1 - px) + rectParam.Width / 2 * px,
                -rectParam.Height / 2 * (1 - py) + rectParam.Height / 2 * py),
                (_propertyParam.Rotation / 180) * Math.PI);
            // The rotation handle sits 20 px above the top-edge midpoint and turns with the frame.
            Point ptRotation = SequenceHelper.RotationPoint(new Point(0, -rectParam.Height / 2 - 20),
                (_propertyParam.Rotation / 180) * Math.PI);

            LeftTopPt = new Point(rectParam.CenterPoint.X + pt0.X, rectParam.CenterPoint.Y + pt0.Y);
            CenterTopPt = new Point(rectParam.CenterPoint.X + pt1.X, rectParam.CenterPoint.Y + pt1.Y);
            RightTopPt = new Point(rectParam.CenterPoint.X + pt2.X, rectParam.CenterPoint.Y + pt2.Y);
            RightCenterPt = new Point(rectParam.CenterPoint.X + pt3.X, rectParam.CenterPoint.Y + pt3.Y);
            RightBottomPt = new Point(rectParam.CenterPoint.X + pt4.X, rectParam.CenterPoint.Y + pt4.Y);
            CenterBottomPt = new Point(rectParam.CenterPoint.X + pt5.X, rectParam.CenterPoint.Y + pt5.Y);
            LeftBottomPt = new Point(rectParam.CenterPoint.X + pt6.X, rectParam.CenterPoint.Y + pt6.Y);
            LeftCenterPt = new Point(rectParam.CenterPoint.X + pt7.X, rectParam.CenterPoint.Y + pt7.Y);
            RotationPt = new Point(rectParam.CenterPoint.X + ptRotation.X, rectParam.CenterPoint.Y + ptRotation.Y);
            // The rotation handle's stalk starts at the top-edge midpoint.
            RotationBasePt = CenterTopPt;

            // X, Y, Width, Height
            Canvas.SetLeft(this, ContentX);
            // Canvas.Left and Canvas.Top take effect only when the parent is a Canvas.
            Canvas.SetTop(this, ContentY);
            // The clip size exposed to bindings and to the thumbnail request is the full content
            // rectangle, not the frame rectangle.
            _clipWidth = ContentWidth;
            _clipHeight = ContentHeight;

            // Reload Thumbnail
            ReloadThumbnail();

            // The *ButtonPt and Crop*BtPt getters derive from these points, so every one of them
            // is announced as well. Otherwise the bound handles would stay where they were.
            OnPropertyChanged("RotationPt");
            OnPropertyChanged("RotationBasePt");
            OnPropertyChanged("RotationButtonPt");
            OnPropertyChanged("RotationBaseButtonPt");
            OnPropertyChanged("ClipWidth");
            OnPropertyChanged("ClipHeight");

            #region On Property Changed Notify
            OnPropertyChanged("LeftTopPt");
            OnPropertyChanged("CenterTopPt");
            OnPropertyChanged("RightTopPt");
            OnPropertyChanged("RightCenterPt");
            OnPropertyChanged("RightBottomPt");
            OnPropertyChanged("CenterBottomPt");
            OnPropertyChanged("LeftBottomPt");
            OnPropertyChanged("LeftCenterPt");

            OnPropertyChanged("LeftTopButtonPt");
            OnPropertyChanged("CenterTopButtonPt");
            OnPropertyChanged("RightTopButtonPt");
            OnPropertyChanged("RightCenterButtonPt");
            OnPropertyChanged("RightBottomButtonPt");
            OnPropertyChanged("CenterBottomButtonPt");
            OnPropertyChanged("LeftBottomButtonPt");
            OnPropertyChanged("LeftCenterButtonPt");

            // The crop bars also depend on the rotation, so they are announced together with it.
            OnPropertyChanged("CropLeftTopBtPt");
            OnPropertyChanged("CropTopBtPt");
            OnPropertyChanged("CropTopRightBtPt");
            OnPropertyChanged("CropRightBtPt");
            OnPropertyChanged("CropRightBottomBtPt");
            OnPropertyChanged("CropBottomBtPt");
            OnPropertyChanged("CropLeftBottomBtPt");
            OnPropertyChanged("CropLeftBtPt");

            OnPropertyChanged("RotationAngle");
            OnPropertyChanged("LineStrokeDashArray");
            OnPropertyChanged("ThumbnailSource");
            #endregion
        }

        /// <summary>
        /// Passes double-clicks to the parent PipCanvas. Without that parent they are ignored.
        /// </summary>
        void PipItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PipCanvas pip = Parent as PipCanvas;
            if (pip == null)
            {
                return;
            }
            pip.NotifyDoubleClick(e);
        }
        #endregion


        #region Move Action
        /// <summary>
        /// New size as a percentage of the original. The displayed width minus the local delta is
        /// divided by the visible fraction (100 minus both crops) and by OrigionWidth. Example:
        /// width 300, dx -30, no crop, OrigionWidth 600 gives 55. After the aspect fit, the centre
        /// shifts so the bottom-right stays put. SizeX 50 to 55 gives dpx = -5*600/200 = -15, half
        /// the 30 px growth. PositionY grows upward (see MoveAction_Move).
        /// </summary>
        void MoveAction_TopLeft(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            _propertyParam.SizeX = Convert.ToDouble(((rectParam.Width - tmpPt.X) / (100 - _propertyParam.CorpLeft - _propertyParam.CorpRight) * 100 / rectParam.OrigionWidth) * 100);
            _propertyParam.SizeY = Convert.ToDouble(((rectParam.Height - tmpPt.Y) / (100 - _propertyParam.CorpTop - _propertyParam.CorpBottom) * 100 / rectParam.OrigionHeight) * 100);
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = -(1 - _propertyParam.CorpRight / 50) * (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 200;
                dpy = (1 - _propertyParam.CorpBottom / 50) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 200;
            }
            else
            {
                // With Ctrl, the shift depends only on crop asymmetry. With no crop, dpx and dpy
                // are 0 and the frame grows about its centre.
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            // The offset is rotated back into screen axes and turned into percentages of the
            // content size before being added to the position.
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// Mirror of MoveAction_TopLeft. The width grows with a rightward delta, and the left and
        /// bottom edges stay put, so the x shift is weighted by CorpLeft and is positive.
        /// </summary>
        void MoveAction_TopRight(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            _propertyParam.SizeX = Convert.ToDouble(((rectParam.Width + tmpPt.X) / (100 - _propertyParam.CorpLeft - _propertyParam.CorpRight) * 100 / rectParam.OrigionWidth) * 100);
            _propertyParam.SizeY = Convert.ToDouble(((rectParam.Height - tmpPt.Y) / (100 - _propertyParam.CorpTop - _propertyParam.CorpBottom) * 100 / rectParam.OrigionHeight) * 100);
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = (1 - _propertyParam.CorpLeft / 50) * (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 200;
                dpy = (1 - _propertyParam.CorpBottom / 50) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 200;
            }
            else
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// The width and height grow with rightward and downward deltas. The top-left stays put, so
        /// dpx is positive and dpy is negative (PositionY grows upward).
        /// </summary>
        void MoveAction_BottomRight(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            _propertyParam.SizeX = Convert.ToDouble(((rectParam.Width + tmpPt.X) / (100 - _propertyParam.CorpLeft - _propertyParam.CorpRight) * 100 / rectParam.OrigionWidth) * 100);
            _propertyParam.SizeY = Convert.ToDouble(((rectParam.Height + tmpPt.Y) / (100 - _propertyParam.CorpTop - _propertyParam.CorpBottom) * 100 / rectParam.OrigionHeight) * 100);
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = (1 - _propertyParam.CorpLeft / 50) * (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 200;
                dpy = -(1 - _propertyParam.CorpTop / 50) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 200;
            }
            else
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// The width grows with a leftward delta and the height with a downward one. The top-right
        /// stays put, so both shifts are negative.
        /// </summary>
        void MoveAction_BottomLeft(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            _propertyParam.SizeX = Convert.ToDouble(((rectParam.Width - tmpPt.X) / (100 - _propertyParam.CorpLeft - _propertyParam.CorpRight) * 100 / rectParam.OrigionWidth) * 100);
            _propertyParam.SizeY = Convert.ToDouble(((rectParam.Height + tmpPt.Y) / (100 - _propertyParam.CorpTop - _propertyParam.CorpBottom) * 100 / rectParam.OrigionHeight) * 100);
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = -(1 - _propertyParam.CorpRight / 50) * (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 200;
                dpy = -(1 - _propertyParam.CorpTop / 50) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 200;
            }
            else
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;

            }
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// Only SizeY follows the pointer, limited to 0..200. fitWidthHeight then derives SizeX
        /// from the earlier aspect ratio because SizeX has not changed. The bottom edge stays put.
        /// Horizontally the frame stays centred except for the crop-asymmetry term.
        /// </summary>
        void MoveAction_TopCenter(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            double test = Convert.ToDouble(((rectParam.Height - tmpPt.Y) / (100 - _propertyParam.CorpTop - _propertyParam.CorpBottom) * 100 / rectParam.OrigionHeight) * 100);
            _propertyParam.SizeY = Math.Max(0, Math.Min(200, test));
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = (1 - _propertyParam.CorpBottom / 50) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 200;
            }
            else
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// Only SizeX follows the pointer, limited to 0..200, and fitWidthHeight then adjusts SizeY
        /// to keep the aspect ratio. The left edge stays put, and the vertical shift depends only
        /// on crop asymmetry.
        /// </summary>
        void MoveAction_RightCenter(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            double test = Convert.ToDouble(((rectParam.Width + tmpPt.X) / (100 - _propertyParam.CorpLeft - _propertyParam.CorpRight) * 100 / rectParam.OrigionWidth) * 100);
            _propertyParam.SizeX = Math.Max(0, Math.Min(200, test));
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = (1 - _propertyParam.CorpLeft / 50) * (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 200;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            else
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// Like MoveAction_TopCenter, but the height grows with a downward delta and the top edge
        /// stays put, so dpy is negative.
        /// </summary>
        void MoveAction_BottomCenter(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            double test = Convert.ToDouble(((rectParam.Height + tmpPt.Y) / (100 - _propertyParam.CorpTop - _propertyParam.CorpBottom) * 100 / rectParam.OrigionHeight) * 100);
            _propertyParam.SizeY = Math.Max(0, Math.Min(200, test));
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(1 - _propertyParam.CorpTop / 50) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 200;
            }
            else
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// Like MoveAction_RightCenter, but the width grows with a leftward delta and the right
        /// edge stays put, so dpx is negative.
        /// </summary>
        void MoveAction_LeftCenter(PipRectParam rectParam, Point tmpPt, double prewidth,
            double preheight, double dpx, double dpy, bool ctrlButtonPressed = false)
        {
            double test = Convert.ToDouble(((rectParam.Width - tmpPt.X) / (100 - _propertyParam.CorpLeft - _propertyParam.CorpRight) * 100 / rectParam.OrigionWidth) * 100);
            _propertyParam.SizeX = Math.Max(0, Math.Min(200, test));
            fitWidthHeight(prewidth, preheight, ref _propertyParam.SizeX, ref _propertyParam.SizeY);
            if (!ctrlButtonPressed)
            {
                dpx = -(1 - _propertyParam.CorpRight / 50) * (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 200;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            else
            {
                dpx = -(_propertyParam.CorpLeft - _propertyParam.CorpRight) *
                    (_propertyParam.SizeX - prewidth) * rectParam.OrigionWidth / 20000;
                dpy = -(_propertyParam.CorpBottom - _propertyParam.CorpTop) * (_propertyParam.SizeY - preheight) * rectParam.OrigionHeight / 20000;
            }
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
            _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
        }
        /// <summary>
        /// Pixels become percentages of the content size. Example: 800 px wide content and dX 40
        /// gives PositionX +5. dY is subtracted because screen y points down and PositionY grows
        /// upward.
        /// </summary>
        void MoveAction_Move(PipRectParam rectParam, double dX, double dY)
        {
            _propertyParam.PositionX += dX / ContentWidth * 100;
            _propertyParam.PositionY -= dY / ContentHeight * 100;
        }


        /// <summary>
        /// Sets the rotation from the pointer angle around the frame centre: 0 degrees straight
        /// above, 90 to the right. The step from the current rotation is wrapped into -180..180 so
        /// crossing the bottom does not jump a full turn. The total rotation is kept within
        /// -720..720 by steps of 1440.
        /// </summary>
        void MoveAction_Rotation(PipRectParam rectParam, double dpx, double dpy, Point pt, bool shiftButtonPressed)
        {
            Point deltaPt = new Point(rectParam.CenterPoint.X - pt.X, rectParam.CenterPoint.Y - pt.Y);
            double curRotation =  ((deltaPt.X < 0 ? 1 : -1) * Math.Acos(deltaPt.Y / Math.Sqrt(deltaPt.X * deltaPt.X + deltaPt.Y * deltaPt.Y)) / Math.PI * 180);
            double deTa = curRotation - DeviationAngle - _propertyParam.Rotation;
            while (deTa > 180)
            {
                deTa -= 360;
            }
            while (deTa < -180)
            {
                deTa += 360;
            }
            curRotation = _propertyParam.Rotation + deTa;
            while (curRotation < -720)
            {
                curRotation += 1440;
            }
            while (curRotation > 720)
            {
                curRotation -= 1440;
            }
            // The visible area's centre is offset from the frame centre by half the crop
            // difference on each axis. Computing that offset before and after the new angle and
            // shifting the position by the difference makes the frame turn about the visible
            // centre. With no crop, dpx and dpy are 0 and the position does not change.
            double rectWidth = rectParam.OrigionWidth * _propertyParam.SizeX / 100;
            double rectLeftPara = _propertyParam.CorpLeft / 100;
            double rectRightPara = _propertyParam.CorpRight / 100;
            double rectTopPara = _propertyParam.CorpTop / 100;
            double rectBottomPara = _propertyParam.CorpBottom / 100;
            dpx = (rectLeftPara * rectWidth - rectRightPara * rectWidth) / 2;
            double rectHeight = rectParam.OrigionHeight * _propertyParam.SizeY / 100;
            dpy = (rectTopPara * rectHeight - rectBottomPara * rectHeight) / 2;
            Point tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
  
            Point prePt = new Point(rectParam.CenterPoint.X - tmpPt.X, rectParam.CenterPoint.Y - tmpPt.Y);
            if (shiftButtonPressed)
            {
                // Convert.ToInt32 rounds to the nearest step. For example, 37 / 15 = 2.47 rounds
                // to 2, giving 30 degrees.
                curRotation = Convert.ToInt32(curRotation / 15) * 15;
            }
            _propertyParam.Rotation = curRotation;
            while (_propertyParam.Rotation > 720)
            {
                _propertyParam.Rotation -= 1440;
            }
            while (_propertyParam.Rotation < -720)
            {
                _propertyParam.Rotation += 1440;
            }          
            tmpPt = SequenceHelper.RotationPoint(new Point(dpx, dpy),
                -_propertyParam.Rotation / 180 * Math.PI);
            Point postPt = new Point(rectParam.CenterPoint.X - tmpPt.X, rectParam.CenterPoint.Y - tmpPt.Y);
            _propertyParam.PositionX += (postPt.X - prePt.X) / ContentWidth * 100;
            _propertyParam.PositionY -= (postPt.Y - prePt.Y) / ContentHeight * 100;
        }

        /// <summary>
        /// Turns the local delta into crop percent: delta / SizeX / OrigionWidth * 10000. Example:
        /// SizeX 50, OrigionWidth 600 and dx 30 give +10. The axis with the larger change relative
        /// to the visible span wins, and the other follows so the visible area keeps its
        /// width-to-height ratio. Each crop value is then limited to 0..100.
        /// </summary>
        void MoveAction_CorpTopLeft(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double corpLeftRight = 100 - _propertyParam.CorpLeft - _propertyParam.CorpRight;
            double corpTopBottom = 100 - _propertyParam.CorpTop - _propertyParam.CorpBottom;
            double deltaX = (tmpPt.X / _propertyParam.SizeX) / rectParam.OrigionWidth * 10000;
            double deltaY = (tmpPt.Y / _propertyParam.SizeY) / rectParam.OrigionHeight * 10000;
            if (Math.Abs(deltaX / corpLeftRight) > Math.Abs(deltaY / corpTopBottom))
            {
                deltaY = deltaX / corpLeftRight * corpTopBottom;
            }
            else
            {
                deltaX = deltaY / corpTopBottom * corpLeftRight;
            }
            _propertyParam.CorpLeft += deltaX;
            _propertyParam.CorpTop += deltaY;
            _propertyParam.CorpLeft = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpLeft));
            _propertyParam.CorpTop = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpTop));
            // With Ctrl, the position moves by half the change in crop asymmetry. Example:
            // CorpLeft 0 to 10, SizeX 50, OrigionWidth 600 gives deAccueLeft = -10*50*600/20000 =
            // -15 px before rotation and conversion to percent.
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        /// <summary>
        /// Top-right crop. A rightward delta reduces CorpRight, so the coupled axis is negated to
        /// keep the visible ratio. The Ctrl shift is computed as in MoveAction_CorpTopLeft.
        /// </summary>
        void MoveAction_CorpTopRight(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double corpLeftRight = 100 - _propertyParam.CorpLeft - _propertyParam.CorpRight;
            double corpTopBottom = 100 - _propertyParam.CorpTop - _propertyParam.CorpBottom;
            double deltaX = (tmpPt.X / _propertyParam.SizeX) / rectParam.OrigionWidth * 10000;
            double deltaY = (tmpPt.Y / _propertyParam.SizeY) / rectParam.OrigionHeight * 10000;
            if (Math.Abs(deltaX / corpLeftRight) > Math.Abs(deltaY / corpTopBottom))
            {
                deltaY = -deltaX / corpLeftRight * corpTopBottom;
            }
            else
            {
                deltaX = -deltaY / corpTopBottom * corpLeftRight;
            }
            _propertyParam.CorpRight -= deltaX;
            _propertyParam.CorpTop += deltaY;
            _propertyParam.CorpRight = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpRight));
            _propertyParam.CorpTop = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpTop));
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        /// <summary>
        /// Bottom-right crop. Rightward and downward deltas reduce CorpRight and CorpBottom, so
        /// both signs flip together and the coupling keeps its sign.
        /// </summary>
        void MoveAction_CorpBottomRight(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double corpLeftRight = 100 - _propertyParam.CorpLeft - _propertyParam.CorpRight;
            double corpTopBottom = 100 - _propertyParam.CorpTop - _propertyParam.CorpBottom;
            double deltaX = (tmpPt.X / _propertyParam.SizeX) / rectParam.OrigionWidth * 10000;
            double deltaY = (tmpPt.Y / _propertyParam.SizeY) / rectParam.OrigionHeight * 10000;
            if (Math.Abs(deltaX / corpLeftRight) > Math.Abs(deltaY / corpTopBottom))
            {
                deltaY = deltaX / corpLeftRight * corpTopBottom;
            }
            else
            {
                deltaX = deltaY / corpTopBottom * corpLeftRight;
            }
            _propertyParam.CorpRight -= deltaX;
            _propertyParam.CorpBottom -= deltaY;
            _propertyParam.CorpRight = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpRight));
            _propertyParam.CorpBottom = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpBottom));
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        /// <summary>
        /// Bottom-left crop. A rightward delta adds to CorpLeft, and a downward delta reduces
        /// CorpBottom, so the coupled axis is negated.
        /// </summary>
        void MoveAction_CorpBottomLeft(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double corpLeftRight = 100 - _propertyParam.CorpLeft - _propertyParam.CorpRight;
            double corpTopBottom = 100 - _propertyParam.CorpTop - _propertyParam.CorpBottom;
            double deltaX = (tmpPt.X / _propertyParam.SizeX) / rectParam.OrigionWidth * 10000;
            double deltaY = (tmpPt.Y / _propertyParam.SizeY) / rectParam.OrigionHeight * 10000;
            if (Math.Abs(deltaX / corpLeftRight) > Math.Abs(deltaY / corpTopBottom))
            {
                deltaY = -deltaX / corpLeftRight * corpTopBottom;
            }
            else
            {
                deltaX = -deltaY / corpTopBottom * corpLeftRight;
            }
            _propertyParam.CorpLeft += deltaX;
            _propertyParam.CorpBottom -= deltaY;
            _propertyParam.CorpLeft = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpLeft));
            _propertyParam.CorpBottom = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpBottom));
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        /// <summary>
        /// Edge crop on one axis only, with no ratio coupling. A downward delta raises CorpTop,
        /// limited to 0..100.
        /// </summary>
        void MoveAction_CorpTopCenter(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double deltaY = (tmpPt.Y / _propertyParam.SizeY) / rectParam.OrigionHeight * 10000;
            _propertyParam.CorpTop += deltaY;
            _propertyParam.CorpTop = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpTop));
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        /// <summary>
        /// A rightward delta lowers CorpRight, limited to 0..100. The height is not touched.
        /// </summary>
        void MoveAction_CorpRightCenter(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double deltaX = (tmpPt.X / _propertyParam.SizeX) / rectParam.OrigionWidth * 10000;
            _propertyParam.CorpRight -= deltaX;
            _propertyParam.CorpRight = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpRight));
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        /// <summary>
        /// A downward delta lowers CorpBottom, limited to 0..100. The width is not touched.
        /// </summary>
        void MoveAction_CorpBottomCenter(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double deltaY = (tmpPt.Y / _propertyParam.SizeY) / rectParam.OrigionHeight * 10000;
            _propertyParam.CorpBottom -= deltaY;
            _propertyParam.CorpBottom = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpBottom));
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        /// <summary>
        /// A rightward delta raises CorpLeft, limited to 0..100. With Ctrl, the position shifts by
        /// half the change, as in the corner crops.
        /// </summary>
        void MoveAction_CorpLeftCenter(PipRectParam rectParam, Point tmpPt, bool ctrlButtonPressed = false)
        {
            double preCorpLeft = _propertyParam.CorpLeft;
            double preCorpTop = _propertyParam.CorpTop;
            double preCorpRight = _propertyParam.CorpRight;
            double preCorpBottom = _propertyParam.CorpBottom;
            double deltaX = (tmpPt.X / _propertyParam.SizeX) / rectParam.OrigionWidth * 10000;
            _propertyParam.CorpLeft += deltaX;
            _propertyParam.CorpLeft = Math.Max(0.0, Math.Min(100.0, _propertyParam.CorpLeft));
            if (ctrlButtonPressed)
            {
                double deAccueLeft = (preCorpLeft - preCorpRight - _propertyParam.CorpLeft +
                    _propertyParam.CorpRight) * _propertyParam.SizeX * rectParam.OrigionWidth / 20000;
                double deAccueTop = (preCorpBottom - preCorpTop - _propertyParam.CorpBottom + _propertyParam.CorpTop) *
                     _propertyParam.SizeY * rectParam.OrigionHeight / 20000;
                tmpPt = SequenceHelper.RotationPoint(new Point(deAccueLeft, deAccueTop),
                    -_propertyParam.Rotation / 180 * Math.PI);
                _propertyParam.PositionX += tmpPt.X / ContentWidth * 100;
                _propertyParam.PositionY += tmpPt.Y / ContentHeight * 100;
            }
        }
        #endregion
    }
}
