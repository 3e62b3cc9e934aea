/*
 * Defines parameter objects, each carrying the arguments of one timeline editing action, such as
 * inserting, trimming, moving or selecting clips, changing tracks, adding or deleting effects, and
 * editing keyframes. Each class derives from EditActionParameterBase, EditActionParameterTime or
 * another class here, so a caller can pass any of them where the base type is expected and then
 * cast to the concrete type to read its values. Most values are set once in a constructor and
 * exposed through get-only properties; a few members also have setters. Many classes build on
 * EditActionParameterTrackIndex and EditActionParameterTrackClipIndex, so track and clip indices
 * live in those bases. Times appear either as double or as PinnacleServices.MTime, depending on
 * the class.
 */
using System;
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices.AssetDb;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Adds a duration and a track and clip position to the time held by EditActionParameterTime.
    /// When the last two arguments are omitted, both indices are UInt32.MaxValue. A reader that
    /// needs to know whether indices were supplied has to compare them against that value.
    /// </summary>
    public class EditActionParameterTimeFreezeTime: EditActionParameterTime
    {
        private double _duration;
        private uint _trackIndex;
        private uint _clipIndex;
        public EditActionParameterTimeFreezeTime(double time, double duration, uint uTrackIndex = UInt32.MaxValue,
                                                    uint uClipIndex = UInt32.MaxValue):base (time)
        {
            _duration = duration;
            _trackIndex = uTrackIndex;
            _clipIndex = uClipIndex;
        }
        public double Duration
        {
            get { return _duration; }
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
    /// <summary>
    /// The nullable fields let a reader tell "not supplied" (null) apart from false or zero. With
    /// the keyboard constructor, FadeArea, FocusTime and TrackIndex stay null and both flags stay
    /// false. The four-argument constructor sets the nullable values but leaves MagneticOff and
    /// AdjustTran false. The six-argument constructor sets everything, and AdjustTran defaults to
    /// false when omitted.
    /// </summary>
    public class EditActionParameterTrim : EditActionParameterTime
    {
        private bool? _fadeArea;
        private double? _focusTime;
        private uint? _trackIndex;
        private bool _magneticOff;
        private bool _adjustTran;

        /// <summary>
        /// A trim by the keyboard: only the time is given.
        /// </summary>
        public EditActionParameterTrim(double time, bool isKeyboard)
            : base(time)
        {
        }

        /// <summary>
        /// Stores the three nullable values exactly as passed, so a caller can pass null for any of
        /// them.
        /// </summary>
        public EditActionParameterTrim(double time, bool? fadeArea, double? focusTime, uint? trackIndex)
            : base(time)
        {
            _fadeArea = fadeArea;
            _focusTime = focusTime;
            _trackIndex = trackIndex;
        }

        /// <summary>
        /// Copies the same three values as the shorter overload and then sets the two flags. The
        /// flags are not chained through the shorter constructor.
        /// </summary>
        public EditActionParameterTrim(double time, bool? fadeArea, double? focusTime, uint? trackIndex, bool magneticOff, bool adjustTran = false)
            : base(time)
        {
            _fadeArea = fadeArea;
            _focusTime = focusTime;
            _trackIndex = trackIndex;
            _magneticOff = magneticOff;
            _adjustTran = adjustTran;
        }

        public bool? FadeArea
        {
            get { return _fadeArea; }
        }

        public double? FocusTime
        {
            get { return _focusTime; }
        }

        public uint? TrackIndex
        {
            get { return _trackIndex; }
        }
        public bool MagneticOff
        {
            get { return _magneticOff; }
        }
        public bool AdjustTran
        {
            get { return _adjustTran; }
        }
    }

    /// <summary>
    /// Wraps a single bool for actions whose only argument is a flag. The value is fixed at
    /// construction.
    /// </summary>
    public class EditActionParameterBool : EditActionParameterBase
    {
        private bool _value;
        public EditActionParameterBool(bool value)
        {
            _value = value;
        }
        public bool Value
        {
            get { return _value; }
        }
    }
    /// <summary>
    /// Wraps a single double for actions that take one numeric argument. The value cannot be
    /// changed after construction.
    /// </summary>
    public class EditActionParameterDouble : EditActionParameterBase
    {
        private double _value;
        public EditActionParameterDouble(double value)
        {
            _value = value;
        }
        public double Value
        {
            get { return _value; }
        }
    }
    /// <summary>
    /// Uses MTime for duration and position, unlike EditActionParameterTimeFreezeTime, which uses
    /// double. The constructor takes duration before position. FileRecord is the only member with a
    /// setter, so the file record can be replaced after construction while the indices and times
    /// stay fixed.
    /// </summary>
    public class EditActionParameterTimeFreeze : EditActionParameterBase
    {
        private DbFileRecord _fileRecord;
        private uint _trackIndex;
        private uint _clipIndex;
        private PinnacleServices.MTime _duration;
        private PinnacleServices.MTime _position;
        public EditActionParameterTimeFreeze(DbFileRecord fileRecord, uint trackIndex, uint clipIndex, PinnacleServices.MTime duration, PinnacleServices.MTime position)
        {
            _fileRecord = fileRecord;
            _trackIndex = trackIndex;
            _duration = duration;
            _clipIndex = clipIndex;
            _position = position;
        }
        public DbFileRecord FileRecord
        {
            get { return _fileRecord; }
            // The setter lets the file record be swapped on an existing instance without
            // rebuilding the other values.
            set { _fileRecord = value; }
        }
        public uint TrackIndex
        {
            get { return _trackIndex; }
        }
        public uint ClipIndex
        {
            get { return _clipIndex; }
        }
        public PinnacleServices.MTime Duration
        {
            get { return _duration; }
        }
        public PinnacleServices.MTime Position
        {
            get { return _position; }
        }
    }
    /// <summary>
    /// Carries a video format and a flag. When the flag is omitted, IsSetApply is false.
    /// </summary>
    public class EditActionParameterVideoFormat : EditActionParameterBase
    {
        private PinnacleServices.VideoFormat _videoFormat;
        private bool _isSetApply;
        public EditActionParameterVideoFormat(PinnacleServices.VideoFormat videoFormat, bool isSetApply = false)
        {
            _videoFormat = videoFormat;
            _isSetApply = isSetApply;
        }
        public PinnacleServices.VideoFormat VideoFormat
        {
            get { return _videoFormat; }
        }
        public bool IsSetApply
        {
            get { return _isSetApply; }
        }
    }

    /// <summary>
    /// Unlike the other classes, this one has no constructor and exposes public fields. Every field
    /// starts at its type default except IsAlignIn, so a caller must assign the times, mark types
    /// and edit mode itself.
    /// </summary>
    public class EditActionParameterMarkInsert : EditActionParameterBase
    {
        public double InsertIn;
        public double InsertOut;
        public double SourceIn; 
        public double SourceOut;
        public double SourceDuration;
        /// <summary>
        /// Starts true, while every other field in this class starts at its default value.
        /// </summary>
        public bool IsAlignIn = true;
        public PinnacleServices.SourceCategories SourceCategory;
        public MarkType SourceInMarkType;
        public MarkType SourceOutMarkType;
        public MarkType TLInMarkType;
        public MarkType TLOutMarkType;
        public PinnacleServices.SequenceEditMode EditMode;
        /// <summary>
        /// Holds a nested clip-insert parameter. It is null until assigned, so readers must check
        /// for null before using it.
        /// </summary>
        public EditActionParameterClipInsert param { get; set; }
    }

    /// <summary>
    /// Describes a span on one track. startTime and endTime are stored as given, so any required
    /// ordering between them is up to the caller.
    /// </summary>
    public class EditActionParameterMaskClipInsert : Api.EditActionParameterBase
    {
        private uint _trackIndex;
        private double _startTime;
        private double _endTime;

        public EditActionParameterMaskClipInsert(uint trackIndex, double startTime, double endTime)
        {
            _trackIndex = trackIndex;
            _startTime = startTime;
            _endTime = endTime;
        }

        public uint TrackIndex
        {
            get { return _trackIndex; }
        }
        public double StartTime
        {
            get { return _startTime; }
        }
        public double EndTime
        {
            get { return _endTime; }
        }
    }

    /// <summary>
    /// Describes inserting data onto a track at a time. The constructor chosen decides which flags
    /// keep their initial values. UseMagnetic, IsKeepSpeed and RequireSeek start true, while
    /// CheckSelection and the remaining flags start false.
    /// </summary>
    public class EditActionParameterClipInsert : Api.EditActionParameterBase
    {
        /// <summary>
        /// Typed as object and stored by reference as passed. Consumers must cast it to whatever
        /// type they expect.
        /// </summary>
        private object _data;
        private uint _toTrackIndex;
        private double _toTime;
        private bool _insertTrack;
        private bool _forcescrubbing;
        private bool _replace;
        private bool _checkSelection;
        /// <summary>
        /// These three initializers run before any constructor body, so each constructor that does
        /// not assign one of them leaves it true.
        /// </summary>
        private bool _useMagnetic = true;
        private bool _isKeepSpeed = true;
        private bool _requireSeek = true;
        

        /// <summary>
        /// The shortest overload keeps all three default-true flags and leaves CheckSelection
        /// false.
        /// </summary>
        /// <summary>
        /// Inserts at the time without a new track, forced scrubbing or replacing.
        /// </summary>
        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime)
            : this(toTrackIndex, data, toTime, false, false, false)
        {
        }

        /// <summary>
        /// Sets the target, data and three flags. UseMagnetic, IsKeepSpeed and RequireSeek keep
        /// their initial value true, and CheckSelection stays false.
        /// </summary>
        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime, bool insertTrack, bool forcescrubbing, bool replace )
        {
            _toTime = toTime;
            _data = data;
            _toTrackIndex = toTrackIndex;
            _insertTrack = insertTrack;
            _forcescrubbing = forcescrubbing;
            _replace = replace;
        }

        /// <summary>
        /// Same as the six-argument overload, but also sets UseMagnetic. IsKeepSpeed and
        /// RequireSeek stay true.
        /// </summary>
        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime, bool insertTrack, bool forcescrubbing, bool replace, bool useMagnetic)
        {
            _toTime = toTime;
            _data = data;
            _toTrackIndex = toTrackIndex;
            _insertTrack = insertTrack;
            _forcescrubbing = forcescrubbing;
            _replace = replace;
            _useMagnetic = useMagnetic;
        }

        /// <summary>
        /// The leading bool gives this overload a distinct signature, so RequireSeek can be set
        /// without disturbing the other overloads. It assigns its fields directly instead of
        /// chaining, and leaves IsKeepSpeed true and CheckSelection false.
        /// </summary>
        public EditActionParameterClipInsert(bool requireSeek, uint toTrackIndex, object data, double toTime, bool insertTrack, bool forcescrubbing, bool replace, bool useMagnetic)
        {
            _toTime = toTime;
            _data = data;
            _toTrackIndex = toTrackIndex;
            _insertTrack = insertTrack;
            _forcescrubbing = forcescrubbing;
            _replace = replace;
            _useMagnetic = useMagnetic;
            _requireSeek = requireSeek;
        }

        /// <summary>
        /// Runs the seven-argument constructor first, then sets the last two values. isKeepSpeed
        /// defaults to false here, unlike the true initial value. For example, (0, d, 1.5, false,
        /// false, false, true, true) gives IsKeepSpeed false, while the seven-argument call with
        /// the same first seven arguments gives true.
        /// </summary>
        public EditActionParameterClipInsert(uint toTrackIndex, object data, double toTime, bool insertTrack, bool forcescrubbing, bool replace, bool useMagnetic, bool checkSelection, bool isKeepSpeed = false)
            : this(toTrackIndex, data, toTime, insertTrack, forcescrubbing, replace, useMagnetic)
        {
            _checkSelection = checkSelection;
            _isKeepSpeed = isKeepSpeed;
        }
        public bool RequireSeek
        {
            get { return _requireSeek; }
        }
        public bool IsKeepSpeed
        {
            get { return _isKeepSpeed; }
        }
        public object Data
        {
            get { return _data; }
        }
        public uint ToTrackIndex
        {
            get { return _toTrackIndex; }
            // ToTrackIndex is the only constructor-set value with a setter, so the target track
            // can be redirected after the object is built.
            set { _toTrackIndex = value; }
        }
        public double ToTime
        {
            get { return _toTime; }

        }
        public bool InsertTrack
        {
            get { return _insertTrack; }

        }
        public bool ForceScrubbing
        {
            get { return _forcescrubbing; }

        }
        public bool Replace
        {
            get { return _replace; }

        }
        public bool UseMagnetic
        {
            get { return _useMagnetic;}
        }
        public bool CheckSelection
        {
            get { return _checkSelection; }
        }
        /// <summary>
        /// No constructor assigns this property, so it is false until a caller sets it.
        /// </summary>
        public bool IsGraphStuff { get; set; }
        
    }

    /// <summary>
    /// All four values are auto-properties with public setters, so they can be changed after
    /// construction. RollingType is a plain int, and this class attaches no meaning to its values.
    /// </summary>
    public class EditActionParameterRolling : EditActionParameterBase
    {
        public EditActionParameterRolling(uint trackIndex, uint clipIndex, int rollingType, double tShift)
        {
            TrackIndex = trackIndex;
            ClipIndex = clipIndex;
            RollingType = rollingType;
            Shift = tShift;
        }

        //for rolling edit
        public uint TrackIndex { get; set; }
        public uint ClipIndex { get; set; }
        public int RollingType { get; set; }
        public double Shift {get; set;}
       
    }

    /// <summary>
    /// Records a move from one track and time to another. NoMove is carried alongside the
    /// destination as a separate flag.
    /// </summary>
    public class EditActionParameterClipMove : EditActionParameterBase
    {
        private double _toTime;
        private double _fromTime;
        private uint _fromTrackIndex;
        private uint _toTrackIndex;
        private bool _noMove;
        private bool _useMagnetic;

        /// <summary>
        /// Leaves UseMagnetic false. This differs from EditActionParameterClipInsert, where
        /// magnetic behaviour starts true.
        /// </summary>
        public EditActionParameterClipMove(uint fromTrackIndex, uint toTrackIndex, double fromTime, double toTime, bool noMove)
        {
            _toTime = toTime;
            _fromTime = fromTime;
            _fromTrackIndex = fromTrackIndex;
            _toTrackIndex = toTrackIndex;
            _noMove = noMove;
        }
        /// <summary>
        /// The chained constructor runs first and sets the five shared values. Only useMagnetic is
        /// assigned here.
        /// </summary>
        public EditActionParameterClipMove(uint fromTrackIndex, uint toTrackIndex, double fromTime, double toTime, bool noMove, bool useMagnetic)
            : this(fromTrackIndex, toTrackIndex, fromTime, toTime, noMove)
        {
            _useMagnetic = useMagnetic;
        }
        public double FromTime
        {
            get { return _fromTime; }

        }
        public uint FromTrackIndex
        {
            get { return _fromTrackIndex; }

        }

        public uint ToTrackIndex
        {
            get { return _toTrackIndex; }

        }

        public double ToTime
        {
            get { return _toTime; }

        }
        public bool NoMove
        {
            get { return _noMove; }

        }
        public bool UseMagnetic
        {
            get { return _useMagnetic; }
        }

    }


    /// <summary>
    /// Base for the track-scoped parameters below. Every constructor except the four-argument one
    /// sets TrackVirtual to false. TrackName stays null unless a name overload is used. IsExpanded
    /// is set only by the two-argument overload. IsEffectTrack is never set by a constructor, so it
    /// starts false and can only be changed through its setter.
    /// </summary>
    public class EditActionParameterTrackIndex : EditActionParameterBase
    {
        private uint _trackIndex;
        private string _trackName;
        private bool _trackVirtual;
        private bool _isExpanded;
        private bool _isEffectTrack;

        public EditActionParameterTrackIndex(uint trackIndex)
        {
            _trackIndex = trackIndex;
            _trackVirtual = false;
        }

        /// <summary>
        /// Leaves TrackName null, so callers cannot combine a name with the expanded flag through
        /// any constructor.
        /// </summary>
        public EditActionParameterTrackIndex(uint trackIndex, bool expanded)
        {
            _trackIndex = trackIndex;
            _trackVirtual = false;
            _isExpanded = expanded;
        }

        public EditActionParameterTrackIndex(uint trackIndex, string trackName)
        {
            _trackIndex = trackIndex;
            _trackName = trackName;
            _trackVirtual = false;
        }

        /// <summary>
        /// This is the only overload that lets TrackVirtual be true.
        /// </summary>
        public EditActionParameterTrackIndex(uint trackIndex, string trackName, bool trackVirtual)
        {
            _trackIndex = trackIndex;
            _trackName = trackName;
            _trackVirtual = trackVirtual;
        }

        public uint TrackIndex
        {
            get { return _trackIndex; }
        }

        public string TrackName
        {
            get { return _trackName; }
        }

        public bool TrackVirtual
        {
            get { return _trackVirtual; }
        }
        public bool IsExpanded
        {
            get {return _isExpanded; }
        }

        public bool IsEffectTrack
        {
            get { return _isEffectTrack; }
            // Settable so a caller can mark an effect track after construction. Derived classes
            // inherit the setter.
            set { _isEffectTrack = value; }
        }
    }


    /// <summary>
    /// The constructor takes clipIndex before trackIndex. Derived classes whose own constructors
    /// take the track first swap the two when calling base. The single-argument base constructor is
    /// used, so TrackName is null and IsExpanded is false for every subclass.
    /// </summary>
    public class EditActionParameterTrackClipIndex : EditActionParameterTrackIndex
    {
        private uint _clipIndex;

        public EditActionParameterTrackClipIndex(uint clipIndex, uint trackIndex)
            : base (trackIndex)
        {
            _clipIndex = clipIndex;
        }

        public uint ClipIndex
        {
            get { return _clipIndex; }
        }

    }

    /// <summary>
    /// Accepts the track first and passes (clipIndex, trackIndex) to the base, which is why the
    /// arguments appear swapped in the base call.
    /// </summary>
    public class EditActionParameterSelectIndex : EditActionParameterTrackClipIndex
    {
        private PinnacleServices.SelectionType _selectionType;
        public EditActionParameterSelectIndex(uint trackIndex,uint clipIndex,PinnacleServices.SelectionType selectionType)
            : base(clipIndex, trackIndex)
        {
            _selectionType = selectionType;
        }
        public PinnacleServices.SelectionType SelectionType
        {
            get { return _selectionType; }
        }
    }

    /// <summary>
    /// Describes a selection spanning startTrack to endTrack and startTime to endTime, with the
    /// mouse-button flag. Values are stored as given, without reordering, so the start may be
    /// greater than the end if the caller passes them that way.
    /// </summary>
    public class EditActionParameterSelect : EditActionParameterBase
    {
        private uint  _startTrack;
        private uint _endTrack;
        private double _startTime;
        private double _endTime;
        private PinnacleServices.SelectionType _selectionType;
        private bool _isMouseLeft;

        public EditActionParameterSelect(uint startTrack, uint endTrack, double startTime, double endTime, PinnacleServices.SelectionType selectionType, bool isMouseLeft)
        {
            _endTime = endTime;
            _startTime = startTime;
            _endTrack = endTrack;
            _startTrack = startTrack;
            _selectionType = selectionType;
            _isMouseLeft = isMouseLeft;
        }

        public double StartTime
        {
            get { return _startTime; }
        }

        public double EndTime
        {
            get { return _endTime; }
        }

        public uint StartTrack
        {
            get { return _startTrack; }
        }

        public uint EndTrack
        {
            get { return _endTrack; }
        }

        public PinnacleServices.SelectionType SelectionType
        {
            get { return _selectionType; }
        }

        public bool IsMouseLeft
        {
            get { return _isMouseLeft; }
        }
    }

    /// <summary>
    /// Uses int track indices where most classes here use uint, so negative values can be
    /// represented. Copy is stored alongside the two indices.
    /// </summary>
    public class EditActionParameterTrackMove : EditActionParameterBase
    {
        private int _fromTrackIndex;
        private int _toTrackIndex;
        private bool _copy;

        public EditActionParameterTrackMove(int fromTrackIndex, int toTrackIndex, bool copy)
        {
            _fromTrackIndex = fromTrackIndex;
            _toTrackIndex = toTrackIndex;
            _copy = copy;
        }

        public int FromTrackIndex
        {
            get { return _fromTrackIndex; }

        }

        public int ToTrackIndex
        {
            get { return _toTrackIndex; }

        }
        public bool Copy
        {
            get { return _copy; }
        }
    }

    /// <summary>
    /// Keeps its own copy of the list, so later changes to the caller's list do not affect this
    /// instance. The copy is shallow, so the PipInfo elements themselves are shared. Passing null
    /// to the constructor or the setter makes the List constructor throw ArgumentNullException.
    /// </summary>
    public class EditActionParameterPip : EditActionParameterBase
    {
        private List<PipInfo> _list;
        private bool _bEditInPreview;

        /// <summary>
        /// The getter returns the internal copy itself, so changes made through it alter this
        /// instance.
        /// </summary>
        public List<PipInfo> List
        {
            get { return _list; }
            // Copies the assigned list instead of keeping the caller's reference, matching the
            // constructor.
            set { _list = new List<PipInfo>(value); }
        }

        public bool BEditInPreview
        {
            get { return _bEditInPreview; }
            // Unlike most flags in this file, this one stays writable after construction.
            set { _bEditInPreview = value; }
        }



        public EditActionParameterPip(List<PipInfo> list, bool bEditInPreview)
        {
            _list = new List<PipInfo>(list);
            _bEditInPreview = bEditInPreview;
        }

    }

    /// <summary>
    /// Stores both lists by reference without copying, unlike EditActionParameterPip. Any later
    /// change the caller makes to them shows through ClipIndices and TrackIndices. The constructor
    /// takes trackIndices first.
    /// </summary>
    public class EditActionParameterTrackClipIndexList : EditActionParameterBase
    {
        private IList<uint> _clipIndices;
        private IList<uint> _trackIndices;

        public EditActionParameterTrackClipIndexList(IList<uint> trackIndices, IList<uint> clipIndices)
        {
            _trackIndices = trackIndices;
            _clipIndices = clipIndices;
        }

        public IList<uint> ClipIndices
        {
            get { return _clipIndices; }
        }
        public IList<uint> TrackIndices
        {
            get { return _trackIndices; }
        }
    }

    /// <summary>
    /// Combines one track and clip pair, held in the base, with two lists stored by reference as
    /// given. The constructor takes the track first and swaps the order for the base call.
    /// </summary>
    public class EditActionParameterExternEffectClipList : EditActionParameterTrackClipIndex
    {
        private IList<uint> _clipIndices;//in track
        private IList<uint> _trackIndices;//in track list

        public EditActionParameterExternEffectClipList(uint trackIndex, uint clipIndex, IList<uint> trackIndices, IList<uint> clipIndices)
            :base(clipIndex, trackIndex)
        {
            _trackIndices = trackIndices;
            _clipIndices = clipIndices;
        }

        public IList<uint> ClipIndices
        {
            get { return _clipIndices; }
        }

        public IList<uint> TrackIndices
        {
            get { return _trackIndices; }
        }
    }

    /// <summary>
    /// Pairs an MTime time with a track. The constructor takes the time before the track index.
    /// </summary>
    public class EditActionParameterTrackTime : EditActionParameterTrackIndex
    {
        private PinnacleServices.MTime _time;

        public EditActionParameterTrackTime(PinnacleServices.MTime time, uint trackIndex)
            : base(trackIndex)
        {
            _time = time;
        }

        public PinnacleServices.MTime Time
        {
            get { return _time; }
        }
    }
    /// <summary>
    /// Name is held in its own field. The inherited TrackName stays null, because the
    /// single-argument base constructor is used.
    /// </summary>
    public class EditActionParameterName : EditActionParameterTrackIndex
    {
        private string _name;

        public EditActionParameterName(string name, uint trackIndex)
            : base(trackIndex)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

    }

    /// <summary>
    /// Toggle is false when the two-argument constructor is used.
    /// </summary>
    public class EditActionParameterTrackSourceSet : EditActionParameterTrackIndex
    {
        private PinnacleServices.SourceCategories _categories;
        private bool _toggle;

        public EditActionParameterTrackSourceSet(PinnacleServices.SourceCategories categories, uint trackIndex)
            : base(trackIndex)
        {
            _categories = categories;
        }
        public EditActionParameterTrackSourceSet(PinnacleServices.SourceCategories categories, uint trackIndex, bool toggle)
            : base(trackIndex)
        {
            _categories = categories;
            _toggle = toggle;
        }

        public PinnacleServices.SourceCategories Categories
        {
            get { return _categories; }
        }
        public bool Toggle
        {
            get { return _toggle; }
        }

    }

    /// <summary>
    /// Keeps the base ordering, with clipIndex before trackIndex, unlike most subclasses that take
    /// the track first.
    /// </summary>
    public class EditActionParameterClipRouting : EditActionParameterTrackClipIndex
    {
        private PinnacleServices.SourceCategories _categories;

        public EditActionParameterClipRouting(PinnacleServices.SourceCategories categories, uint clipIndex, uint trackIndex)
            : base(clipIndex, trackIndex)
        {
            _categories = categories;
        }

        public PinnacleServices.SourceCategories Categories
        {
            get { return _categories; }
        }

    }

    /// <summary>
    /// Describes a trim point on a track. SelectType is nullable so a reader can tell whether a
    /// selection type was given.
    /// </summary>
    public class EditActionParameterSetTrimPoint : EditActionParameterTrackIndex
    {
        private double _time;
        private bool _fadeArea;
        private bool _both;
        private PinnacleServices.TrimSelectType? _selectType;

        /// <summary>
        /// Runs the four-argument constructor first, which sets _selectType to null, and then
        /// overwrites it. The result is that SelectType is null only when the four-argument
        /// overload is used.
        /// </summary>
        public EditActionParameterSetTrimPoint(double time, uint trackIndex, bool fadeArea, bool both, PinnacleServices.TrimSelectType selectType)
            : this(time, trackIndex, fadeArea, both)
        {
            _selectType = selectType;
        }
        public EditActionParameterSetTrimPoint(double time, uint trackIndex, bool fadeArea, bool both)
            : base(trackIndex)
        {
            _time = time;
            _fadeArea = fadeArea;
            _both = both;
            _selectType = null;
        }

        public double Time
        {
            get { return _time; }

        }
        public bool FadeArea
        {
            get { return _fadeArea; }
        }
        public bool Both
        {
            get { return _both; }
        }
        public PinnacleServices.TrimSelectType? SelectType
        {
            get { return _selectType; }
        }
    }

    /// <summary>
    /// Carries a level for one track. The value is stored as given, without range checks.
    /// </summary>
    public class EditActionParameterTrackLevel : EditActionParameterTrackIndex
    {
        private double _level;

        public EditActionParameterTrackLevel(uint toTrackIndex, double level)
            : base(toTrackIndex)
        {
            _level = level;
        }
        public double Level
        {
            get { return _level; }

        }
    }

    /// <summary>
    /// Holds a metadata string for a track, stored as passed.
    /// </summary>
    public class EditActionParameterTrackMetadataStore : EditActionParameterTrackIndex
    {
        private string _metadata;

        public EditActionParameterTrackMetadataStore(uint trackIndex, string metadata)
            : base(trackIndex)
        {
            _metadata = metadata;
        }
        public string Metadata
        {
            get { return _metadata; }

        }
    }

    /// <summary>
    /// ToTime is nullable: the two-argument constructor leaves it null, and the longer one sets it.
    /// When omitted, EnablePosition is false and Position is 0.
    /// </summary>
    public class EditActionParameterEffectAdd : EditActionParameterTrackIndex
    {
        private double? _toTime;
        private System.Windows.IDataObject _data;
        private bool _enablePosition;
        private int _position;
        public EditActionParameterEffectAdd(uint toTrackIndex, System.Windows.IDataObject data)
            : base(toTrackIndex)
        {
            _data = data;
        }

        /// <summary>
        /// Chains to the two-argument constructor, which sets the track and data, then adds the
        /// time and position values.
        /// </summary>
        public EditActionParameterEffectAdd(uint toTrackIndex,double toTime, System.Windows.IDataObject data, bool enablePosition = false, int position = 0)
            : this(toTrackIndex, data)
        {
            _toTime = toTime;
            _enablePosition = enablePosition;
            _position = position;
        }


        public double? ToTime
        {
            get { return _toTime; }
        }

        public System.Windows.IDataObject Data
        {
            get { return _data; }
        }
        public bool EnablePosition
        {
            get { return _enablePosition; }
        }
        public int Position
        {
            get { return _position; }
        }
    }
    /// <summary>
    /// The field initializers run first, and the constructor then overwrites both fields. The
    /// double time becomes an MTime through MTime's explicit conversion.
    /// </summary>
    public class EditActionParameterPanoramaEffectAdd : EditActionParameterTrackIndex
    {
        private PinnacleServices.OperatorId _effectId = default(PinnacleServices.OperatorId);
        private PinnacleServices.MTime _position = PinnacleServices.MTime.Zero;

        public EditActionParameterPanoramaEffectAdd(uint trackIndex,double time, PinnacleServices.OperatorId id)
            : base(trackIndex)
        {
            _effectId = id;
            _position = (PinnacleServices.MTime)time;
        }

        public PinnacleServices.OperatorId EffectID
        {
            get { return _effectId; }
        }
        public PinnacleServices.MTime Position
        {
            get { return _position; }
        }
    }

    /// <summary>
    /// ClipIndex is null when the two-argument constructor is used. It has a value only through the
    /// three-argument overload.
    /// </summary>
    public class EditActionParameterEffectDelete : EditActionParameterTrackIndex
    {
        private int _pos;
        private uint? _clipIndex;//only used for volume and pan effect types

        public EditActionParameterEffectDelete(uint trackIndex, int pos)
            : base(trackIndex)
        {
            _pos = pos;
        }
        /// <summary>
        /// Chains to the two-argument constructor, so the track and position are set there before
        /// clipIndex is stored.
        /// </summary>
        public EditActionParameterEffectDelete(uint trackIndex, uint clipIndex, int pos)
            : this(trackIndex, pos)
        {
            _pos = pos;
            _clipIndex = clipIndex;
        }

        public int Pos
        {
            get { return _pos; }
        }
        public uint? ClipIndex
        {
            get { return _clipIndex; }
        }
    }    

    /// <summary>
    /// Derives from EditActionParameterTrackIndex rather than EditActionParameterTrackClipIndex, so
    /// it declares its own non-nullable ClipIndex.
    /// </summary>
    public class EditActionParameterPanoramaEffectDelete : EditActionParameterTrackIndex
    {
        private uint _clipIndex;

        public EditActionParameterPanoramaEffectDelete(uint trackIndex, uint clipIndex)
            : base(trackIndex)
        {
            _clipIndex = clipIndex;
        }
        public uint ClipIndex
        {
            get { return _clipIndex; }
        }

    }

    /// <summary>
    /// Names a preset and an effect by Guid for one clip. The constructor takes the track first and
    /// swaps the order for the base call.
    /// </summary>
    public class EditActionParameterEffectApplyPreset : EditActionParameterTrackClipIndex
    {
        private string _preset;
        private Guid _effectGuid;

        public string Preset
        {
            get { return _preset; }
        }
        public Guid EffectGuid
        {
            get { return _effectGuid; }
        }

        public EditActionParameterEffectApplyPreset(string preset, Guid guid, uint trackIndex, uint clipIndex)
            : base(clipIndex, trackIndex)
        {
            _preset = preset;
            _effectGuid = guid;
        }
    }
    /// <summary>
    /// The constructor takes shift first, then position. Both is passed in alongside them as a
    /// flag.
    /// </summary>
    public class EditActionParameterClipAdjust : EditActionParameterTrackIndex
    {
        private double _positon;
        private double _shift;
        private bool _both;
        public EditActionParameterClipAdjust(double shift, double position, uint trackIndex, bool both)
            : base(trackIndex)
        {
            _positon = position;
            _shift = shift;
            _both = both;
        }

        public double Position
        {
            get { return _positon; }
        }
        public double Shift
        {
            get { return _shift; }
        }
        public bool Both
        {
            get { return _both; }
        }

    }

    /// <summary>
    /// Holds a start and an end value, stored as given without ordering.
    /// </summary>
    public class EditActionParameterRangeSet : EditActionParameterBase
    {
        private double _start;
        private double _end;
        public EditActionParameterRangeSet(double start, double end)
        {
            _start =  start;
            _end = end;
        }
        public double Start
        {
            get { return _start; }
        }
        public double End
        {
            get { return _end; }
        }
    }
    /// <summary>
    /// Inside the constructor, the parameters TrackIndex and ClipIndex hide the inherited
    /// properties of the same names. The base call therefore uses the argument values. Effect has a
    /// setter and can be replaced after construction.
    /// </summary>
    public class EditActionParameterEnableKeyFrame : EditActionParameterTrackClipIndex
    {
        private PinnacleServices.IEffect _effect;
        private bool _enableKeyframe;
        public EditActionParameterEnableKeyFrame(PinnacleServices.IEffect effect, bool enableKeyframe,uint TrackIndex, uint ClipIndex)
            : base(ClipIndex, TrackIndex)
        {
            _effect = effect;
            _enableKeyframe = enableKeyframe;
        }
        public PinnacleServices.IEffect Effect
        {
            get { return _effect; }
            set { _effect = value; }
        }
        public bool EnableKeyframe
        {
            get { return _enableKeyframe; }
        }
    }

    /// <summary>
    /// Passes the effect, flag and indices through to EditActionParameterEnableKeyFrame, and adds
    /// only the property type.
    /// </summary>
    public class EditActionPropertyParameterChange : EditActionParameterEnableKeyFrame
    {
        private PinnacleServices.Commands.Sequence.PropertyType _type;

        public EditActionPropertyParameterChange(PinnacleServices.IEffect effect, bool enableKeyframe, PinnacleServices.Commands.Sequence.PropertyType type, uint TrackIndex, uint ClipIndex)
            : base(effect, enableKeyframe, TrackIndex, ClipIndex)
        {
            _type = type;
        }

        public PinnacleServices.Commands.Sequence.PropertyType PropertyType
        {
            get { return _type; }
        }
    }

    public class EditActionParameterDeleteKeyframe : EditActionParameterTrackClipIndex
    {
        /// <summary>
        /// This field has no access modifier, which makes it private in C#, like the others.
        /// </summary>
        Guid _effectID;
        private bool _isActionToEntireTrack;
        private PinnacleServices.MTime _position;
        private bool _isDeleteAllKeyframes;
        /// <summary>
        /// isToAll is stored as IsDeleteAllKeyframes. The base call takes ClipIndex before
        /// TrackIndex.
        /// </summary>
        public EditActionParameterDeleteKeyframe(Guid effectID, bool isActionToEntireTrack, PinnacleServices.MTime pos, bool isToAll,uint TrackIndex,  uint ClipIndex)
            : base(ClipIndex, TrackIndex)
        {
            _effectID = effectID;
            _isActionToEntireTrack = isActionToEntireTrack;
            _position = pos;
            _isDeleteAllKeyframes = isToAll;
        }
        public Guid EffectID
        {
            get { return _effectID;}
        }
        public bool IsActionToEntireTrack
        {
            get { return _isActionToEntireTrack; }
        }

        public PinnacleServices.MTime Position
        {
            get { return _position; }
        }

        public bool IsDeleteAllKeyframes
        {
            get { return _isDeleteAllKeyframes;}
        }
    }

    /// <summary>
    /// The constructor takes value before the indices and snapRange last. Both indices go to the
    /// base in clip-first order.
    /// </summary>
    public class EditActionParameterVolumeKeyFrame : EditActionParameterTrackClipIndex
    {
        private ViewKeyFrameListAction _action;
        private PinnacleServices.MTime _position;
        private PinnacleServices.MTime _shift;
        private PinnacleServices.MTime _snapRange;
        private double _value;
        public EditActionParameterVolumeKeyFrame(ViewKeyFrameListAction action, PinnacleServices.MTime position, PinnacleServices.MTime shift,double value, uint trackIndex, uint clipIndex, PinnacleServices.MTime snapRange)
            : base(clipIndex, trackIndex)
        {
            _action = action;
            _position = position;
            _value = value;
            _shift = shift;
            _snapRange = snapRange;
        }

        public ViewKeyFrameListAction Action
        {
            get { return _action; }
        }

        public PinnacleServices.MTime Position
        {
            get { return _position; }
        }

        public double Value
        {
            get { return _value; }
        }

        public PinnacleServices.MTime Shift
        {
            get { return _shift; }
        }
        public PinnacleServices.MTime SnapRange
        {
            get { return _snapRange;}
        }
    }

    /// <summary>
    /// Passes the seven volume keyframe values to the base and adds pan coordinates, LFE, focus and
    /// a force flag. In this constructor, snapRange comes after focus rather than last.
    /// </summary>
    public class EditActionParameterPanKeyFrame : EditActionParameterVolumeKeyFrame
    {
        private double _xPos;
        private double _yPos;
        private double _lFE;
        private uint _focus;
        private bool _bForceKeyframe;
        /// <summary>
        /// The base call reorders the arguments so that snapRange reaches the base constructor in
        /// its final position.
        /// </summary>
        public EditActionParameterPanKeyFrame(ViewKeyFrameListAction action, PinnacleServices.MTime position, PinnacleServices.MTime shift, double value, uint trackIndex, uint clipIndex, double xPos, double yPos, double lFE, uint focus, PinnacleServices.MTime snapRange, bool bForceKeyframe)
            : base(action, position, shift, value, trackIndex, clipIndex, snapRange)
        {
            _xPos = xPos;
            _yPos = yPos;
            _lFE = lFE;
            _focus = focus;
            _bForceKeyframe = bForceKeyframe;
        }

        public double XPos
        {
            get { return _xPos; }
        }
        public double YPos
        {
            get { return _yPos; }
        }
        public double LFE
        {
            get { return _lFE; }
        }
        public uint Focus
        {
            get { return _focus; }
        }
        public bool bForceKeyframe
        {
            get { return _bForceKeyframe;}
        }
    }

    /// <summary>
    /// Both index lists are stored by reference in the base, as given. bDeleteParam is false with
    /// the four-argument constructor and can be changed afterwards through its setter.
    /// </summary>
    public class EditActionParameterClipSetFormatter : EditActionParameterTrackClipIndexList
    {
        private PinnacleServices.FormatterAlphaModes _alphamodes;
        private PinnacleServices.FormatterScalerModes _scaleModes;
        private bool _bDeleteParam;
        public EditActionParameterClipSetFormatter(PinnacleServices.FormatterAlphaModes alphamodes, PinnacleServices.FormatterScalerModes scaleModes, IList<uint> trackIndices, IList<uint> clipIndices)
            : base(trackIndices, clipIndices)
        {
            _alphamodes = alphamodes;
            _scaleModes = scaleModes;
        }

        public EditActionParameterClipSetFormatter(PinnacleServices.FormatterAlphaModes alphamodes, PinnacleServices.FormatterScalerModes scaleModes, IList<uint> trackIndices, IList<uint> clipIndices, bool deleteParam)
            : base(trackIndices, clipIndices)
        {
            _alphamodes = alphamodes;
            _scaleModes = scaleModes;
            _bDeleteParam = deleteParam;
        }

        public PinnacleServices.FormatterAlphaModes AlphaModes
        {
            get { return _alphamodes; }
        }
        public PinnacleServices.FormatterScalerModes ScaleModes
        {
            get { return _scaleModes; }
        }
        public bool bDeleteParam
        {
            get { return _bDeleteParam; }
            set { _bDeleteParam = value; }
        }
    }

    // DVD related parameters

    public class EditActionParameterDropDVDButtonOnClip : EditActionParameterTrackClipIndex
    {
        /// <summary>
        /// Keeps the base ordering, with clipIndex before trackIndex. The button info is stored as
        /// passed.
        /// </summary>
        public EditActionParameterDropDVDButtonOnClip(uint clipIndex, uint trackIndex, IDVDButtonInfo buttonInfo)
            : base(clipIndex, trackIndex)
        {
            _buttonInfo = buttonInfo;
        }

        public IDVDButtonInfo DVDButtonInfo
        {
            get { return _buttonInfo; }
        }

        /// <summary>
        /// Declared after the members that use it. Field position does not affect initialization
        /// here, because only the constructor assigns it.
        /// </summary>
        private IDVDButtonInfo _buttonInfo;
    }
}
