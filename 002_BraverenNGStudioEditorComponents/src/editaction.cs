/*
 * Defines parameter objects that carry the arguments of timeline edit actions: transitions, clip
 * speed, clip replacement, media lookup, pasting into a montage, and clip or range selection. Most
 * classes derive from EditActionParameterTrackClipIndex and pass a clip index and a track index to
 * its constructor. The rest derive from EditActionParameterBase and keep their own indices. Each
 * constructor only stores the values it is given, and most classes expose them through read-only
 * properties. The exceptions are the public SubCommand field and the settable properties of the
 * range selection class.
 */
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Media;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Output;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EditActionParameterCopyTransition : EditActionParameterTrackClipIndex
    {
        private TransitionType _transitionType;
        /// <summary>
        /// Public and writable after construction; it is false unless the four-argument constructor
        /// is given true.
        /// </summary>
        public bool SubCommand=false;

        /// <summary>
        /// A call with exactly three arguments binds to this overload, because C# prefers a
        /// candidate that needs no default value filled in; SubCommand then keeps its initializer
        /// value of false.
        /// </summary>
        public EditActionParameterCopyTransition(uint clipIndex, uint trackIndex, TransitionType transitionType): base(clipIndex, trackIndex)
        {
            _transitionType = transitionType;
        }
        public EditActionParameterCopyTransition(uint clipIndex, uint trackIndex, TransitionType transitionType,bool subcommand = false) : base(clipIndex, trackIndex)
        {
            _transitionType = transitionType;
            SubCommand = subcommand;
        }
        public TransitionType TransitionType
        {
            get { return _transitionType; }
        }
    }

    public class EditActionParameterSetTransitionDuration : EditActionParameterTrackClipIndex
    {
        private TransitionType _transitionType;
        private MTime _duration;

        /// <summary>
        /// Pairs a transition type with a duration for one clip; the base receives clipIndex before
        /// trackIndex.
        /// </summary>
        public EditActionParameterSetTransitionDuration(uint clipIndex, uint trackIndex, TransitionType transitionType, MTime duration): base(clipIndex, trackIndex)
        {
            _transitionType = transitionType;
            _duration = duration;
        }
        public TransitionType TransitionType
        {
            get { return _transitionType; }
        }
        public MTime Duration
        {
            get { return _duration; }
        }
    }

    public class EditActionParameterSetSpeed : EditActionParameterTrackClipIndex
    {
        private double _speed;
        private MTime _anchorPosition;

        /// <summary>
        /// Mind the argument order: speed comes before anchorPosition here, while
        /// EditActionParameterApplySpeedEffect takes anchorPosition first.
        /// </summary>
        public EditActionParameterSetSpeed(uint clipIndex, uint trackIndex, double speed, MTime anchorPosition) : base(clipIndex, trackIndex)
        {
            _anchorPosition = anchorPosition;
            _speed = speed;
        }
        public MTime AnchorPosition
        {
            get { return _anchorPosition; }
        }
        public double Speed
        {
            get { return _speed; }
        }
    }

    public class EditActionParameterSetSpeedMode : EditActionParameterTrackClipIndex
    {
        private SpeedMode _speedMode;

        /// <summary>
        /// Holds only the speed mode; the speed value and the options travel in separate parameter
        /// classes.
        /// </summary>
        public EditActionParameterSetSpeedMode(uint clipIndex, uint trackIndex, SpeedMode speedMode) : base(clipIndex, trackIndex)
        {
            _speedMode = speedMode;
        }
        public SpeedMode SpeedMode
        {
            get { return _speedMode; }
        }
    }

    public class EditActionParameterSetSpeedOptions : EditActionParameterTrackClipIndex
    {
        private bool _reverse;
        private bool _smooth;
        private bool _holdPitch;

        /// <summary>
        /// The three flags are independent and stored as given; no combination is rejected.
        /// </summary>
        public EditActionParameterSetSpeedOptions(uint clipIndex, uint trackIndex, bool reverse, bool smooth, bool holdPitch) : base(clipIndex, trackIndex)
        {
            _reverse = reverse;
            _smooth = smooth;
            _holdPitch = holdPitch; 
        }
        public bool Reverse
        {
            get { return _reverse; }
        }
        public bool Smooth
        {
            get { return _smooth; }
        }
        public bool HoldPitch
        {
            get { return _holdPitch; }
        }
    }

    /// <summary>
    /// Carries in one object the same values that EditActionParameterSetSpeed,
    /// EditActionParameterSetSpeedMode and EditActionParameterSetSpeedOptions carry separately.
    /// </summary>
    public class EditActionParameterApplySpeedEffect : EditActionParameterTrackClipIndex
    {
        private double _speed;
        private MTime _anchorPosition;
        private SpeedMode _speedMode;
        private bool _reverse;
        private bool _smooth;
        private bool _holdPitch;


        public EditActionParameterApplySpeedEffect(uint clipIndex, uint trackIndex, MTime anchorPosition, double speed, SpeedMode speedMode, bool reverse, bool smooth, bool holdPitch) : base(clipIndex, trackIndex)
        {
            _anchorPosition = anchorPosition;
            _speed = speed;
            _speedMode = speedMode;
            _reverse = reverse;
            _smooth = smooth;
            _holdPitch = holdPitch; 
        }
        public MTime AnchorPosition
        {
            get { return _anchorPosition; }
        }
        public double Speed
        {
            get { return _speed; }
        }
        public SpeedMode SpeedMode
        {
            get { return _speedMode; }
        }
        public bool Reverse
        {
            get { return _reverse; }
        }
        public bool Smooth
        {
            get { return _smooth; }
        }
        public bool HoldPitch
        {
            get { return _holdPitch; }
        }
    }

    public class EditActionParameterClipReplace : EditActionParameterTrackClipIndex
    {
        private uint _multiCameraTrackIndex;
        private uint _multiCameraClipIndex;
        private SourceCategories _categories;
        private uint _virtualTrackIndex;

        /// <summary>
        /// Takes trackIndex before clipIndex, unlike most classes here, and swaps them when calling
        /// the base constructor; the camera indices, categories and virtual track index are only
        /// stored.
        /// </summary>
        public EditActionParameterClipReplace(uint trackIndex, uint clipIndex, uint cameraTrackIndex, uint cameraClipIndex, SourceCategories categories, uint virtualTrackIndex) : base(clipIndex, trackIndex)
        {
            _multiCameraTrackIndex = cameraTrackIndex;
            _multiCameraClipIndex = cameraClipIndex;
            _categories = categories;
            _virtualTrackIndex = virtualTrackIndex;
        }
 
        public uint MultiCameraTrackIndex
        {
            get { return _multiCameraTrackIndex; }
        }
        public uint MultiCameraClipIndex
        {
            get { return _multiCameraClipIndex; }
        }
        public SourceCategories Categories
        {
            get { return _categories; }
        }
        public uint VirtualTrackIndex
        {
            get { return _virtualTrackIndex; }
        }
    }

    /// <summary>
    /// Does not derive from EditActionParameterTrackClipIndex; it identifies media by a database
    /// object and an optional start and end.
    /// </summary>
    public class EditActionParameterFindMedia: Braveren.NGStudio.Api.EditActionParameterBase
    {
        private IDbObject _dbObject;
        private MTime _mediaStart;
        private MTime _mediaEnd;

        /// <summary>
        /// With this overload, MediaStart and MediaEnd keep the default value of MTime.
        /// </summary>
        public EditActionParameterFindMedia(IDbObject dbObject)
        {
            _dbObject = dbObject;
        }

        /// <summary>
        /// Chains to the one-argument constructor so that the database object is stored in one
        /// place, then adds the range.
        /// </summary>
        public EditActionParameterFindMedia(IDbObject dbObject, MTime mediaStart, MTime mediaEnd) : this(dbObject)
        {
            _mediaStart = mediaStart;
            _mediaEnd = mediaEnd;
        }
        public IDbObject DbObject
        {
            get { return _dbObject; }
        }
        public MTime MediaStart
        {
            get { return _mediaStart; }
        }
        public MTime MediaEnd
        {
            get { return _mediaEnd; }
        }
    }

    public class EditActionParameterPasteInputToMontage : EditActionParameterTrackClipIndex
    {
        uint _dropZoneIndex;
        /// <summary>
        /// The drop zone index is stored alongside the clip and track indices passed to the base.
        /// </summary>
        public EditActionParameterPasteInputToMontage(uint clipIndex, uint trackIndex,uint dropZoneIndex):base(clipIndex,trackIndex)
        {
            _dropZoneIndex = dropZoneIndex;
        }

        public uint DropZoneIndex
        {
            get { return _dropZoneIndex; }
        }
    }

    public class EditActionParameterCurClipIndex : Braveren.NGStudio.Api.EditActionParameterBase
    {
        uint _clipIndex;
        uint _trackIndex;
        /// <summary>
        /// Keeps its own track and clip indices instead of using the shared base class, and takes
        /// the track index first.
        /// </summary>
        public EditActionParameterCurClipIndex(uint trackIndex, uint clipIndex) 
        {
            _trackIndex = trackIndex;
            _clipIndex = clipIndex;
        }
        public uint TrackIndex
        {
            get { return _trackIndex; }
        }
        public uint ClipIndex
        {
            get { return _clipIndex; }
        }
    }
    
    public class EditActionParameterSlectClipRange : EditActionParameterBase
    {
        private uint _startClipIndex;
        private uint _startTrackIndex;
        private uint _endClipIndex;
        private uint _endTrackIndex;

        /// <summary>
        /// The two ends are stored as given; nothing orders them or checks that the start comes
        /// before the end.
        /// </summary>
        public EditActionParameterSlectClipRange(uint sTrackIndex, uint sClipIndex, uint eTrackIndex, uint eClipIndex)
        {
            _startClipIndex = sClipIndex;
            _startTrackIndex = sTrackIndex;
            _endClipIndex = eClipIndex;
            _endTrackIndex = eTrackIndex;
        }

        /// <summary>
        /// Unlike the other parameter classes, all four indices can be changed after construction.
        /// </summary>
        public uint StartTrackIndex
        {
            get { return _startTrackIndex; }
            set { _startTrackIndex = value; }
        }

        public uint StartClipIndex
        {
            get { return _startClipIndex; }
            set { _startClipIndex = value; }
        }

        public uint EndTrackIndex
        {
            get { return _endTrackIndex; }
            set { _endTrackIndex = value; }
        }

        public uint EndClipIndex
        {
            get { return _endClipIndex; }
            set { _endClipIndex = value; }
        }
    }
}
