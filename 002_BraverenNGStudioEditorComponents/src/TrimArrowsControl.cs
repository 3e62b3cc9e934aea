/*
 * Places trim, gap and fade handles over one timeline track for that track's trim selection, and
 * exposes their x positions, visibilities and brushes as notifying properties. Changes of start
 * time, time span, render size, visibility, sequence model, track structure or model property all
 * call Update, and so does a refresh whose change list names this sequence. Update reads the
 * selection from Track, turns clip times into x values with GetXFromTime, and sets the position
 * and visibility properties. Last, it announces the six brush properties, which are recomputed on
 * each read from the edit mode, the trim focus and two flags that Update writes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Braveren.PinnacleServices;
using Braveren.AFFExtend;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AFFExtend.Utility;
using DL = Braveren.NGStudio.EditorComponents.MovieEditorComponents.DL;
using RD = Braveren.NGStudio.EditorComponents.MovieEditorComponents.RD;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TrimArrowsControl : BasicScrollControl, IBasicControlInfo
    {
        /// <summary>
        /// The eight brushes are looked up once in the constructor. A missing resource key, or a
        /// resource that is not a Brush, leaves the field null, and the matching getter then
        /// returns null.
        /// </summary>
        private Brush _trimHandleTrimBrushRight;
        private Brush _trimHandleTrimFocusBrushRight;
        private Brush _trimHandleAdjustBrushRight;
        private Brush _trimHandleTrimBrushLeft;
        private Brush _trimHandleTrimFocusBrushLeft;
        private Brush _trimHandleAdjustBrushLeft;
        private Brush _trimHandleIgnoreAdjustBrushLeft;
        private Brush _trimHandleIgnoreAdjustBrushRight;
        /// <summary>
        /// Update writes this flag only when the left selection index is in view with a gap or trim
        /// flag; otherwise the previous value stays. GetRightBrush reads it in Segment mode.
        /// </summary>
        private bool _ignoreTrimIn;
        /// <summary>
        /// Update writes this flag from the right selection index under the same rule. GetLeftBrush
        /// reads it in Segment mode.
        /// </summary>
        private bool _ignoreTrimOut;
        /// <summary>
        /// Backing fields for the bound x positions. They hold pixel offsets from GetXFromTime, not
        /// times.
        /// </summary>
        private double _arrowLeftX;
        private double _arrowRightX;
        /// <summary>
        /// All handles start Hidden until the first Update. From then on Update switches them
        /// between Visible and Collapsed.
        /// </summary>
        private Visibility _arrowLeftGapVisible = Visibility.Hidden;
        private Visibility _arrowLeftVisible = Visibility.Hidden;
        private Visibility _arrowRightVisible = Visibility.Hidden;
        private Visibility _arrowRightGapVisible = Visibility.Hidden;
        private Visibility _leftFadeVisible = Visibility.Hidden;
        private double _leftFadeX;
        private Visibility _rightFadeVisible = Visibility.Hidden;
        private double _rightFadeX;


        public TrimArrowsControl()
        {
            // This is set before InitializeComponent, so it is in place before the XAML part of
            // the partial class loads.
            IsWantRefreshHandler = true;

            InitializeComponent();

            // The lookups go through Application.Current, so an application with these skin
            // resources must exist when the control is built.
            _trimHandleTrimBrushRight = Application.Current.Resources["Skin02_TLTrimhandleRight_Brush"] as Brush;
            _trimHandleTrimFocusBrushRight = Application.Current.Resources["Skin02_TLTrimhandleFocusRight_Brush"] as Brush;
            _trimHandleTrimBrushLeft = Application.Current.Resources["Skin02_TLTrimhandleLeft_Brush"] as Brush;
            _trimHandleTrimFocusBrushLeft = Application.Current.Resources["Skin02_TLTrimhandleFocusLeft_Brush"] as Brush;
            _trimHandleAdjustBrushRight = Application.Current.Resources["Skin02_TLAdjusthandleRight_Brush"] as Brush;
            _trimHandleAdjustBrushLeft = Application.Current.Resources["Skin02_TLAdjusthandleLeft_Brush"] as Brush;
            _trimHandleIgnoreAdjustBrushLeft = Application.Current.Resources["Skin02_TLIgnoreAdjusthandleLeft_Brush"] as Brush;
            _trimHandleIgnoreAdjustBrushRight = Application.Current.Resources["Skin02_TLIgnoreAdjusthandleRight_Brush"] as Brush;
            _ignoreTrimOut = _ignoreTrimIn = false;
        }
        /// <summary>
        /// Arrow x values depend on the visible start time, the time span and the render size, so
        /// each of these changes recomputes everything.
        /// </summary>
        protected override void OnTimeSpanChanged()
        {
            this.Update();
        }
        protected override void OnStartTimeChanged()
        {
            this.Update();
        }
        protected override void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Nothing is recomputed while the control is hidden. Becoming visible catches up on
            // any changes missed in the meantime.
            if (this.IsVisible)
            {
                this.Update();
            }
        }
        protected override void OnSequenceModelChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnSequenceModelChanged(e);
            this.Update();
        }
        protected override void OnTrackStructureChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnTrackStructureChanged(e);
            this.Update();
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.Update();
        }
        /// <summary>
        /// Only the IsTrimMode and TimelineEditModes changes are handled here, because they switch
        /// the brushes between trim and adjust colouring.
        /// </summary>
        protected override void OnSequenceModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnSequenceModelPropertyChanged(sender, e);
            if (e.PropertyName == "IsTrimMode" || e.PropertyName == "TimelineEditModes")
            {
                this.Update();
            }
        }
        /// <summary>
        /// The change list and the force flag only decide whether Update runs. Update itself
        /// rereads all state from Track.
        /// </summary>
        public override void Refresh(System.Collections.Generic.IList<Braveren.PinnacleServices.ObjectChangedInfo> changeInfos, Braveren.NGStudio.Api.ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // All three references are needed later: Sequence for the change match and the trim
            // focus, TrackStructure for the active check and the track index, and SequenceModel
            // for the brushes.
            if (this.Sequence == null || this.TrackStructure == null || this.SequenceModel == null)
            {
                return;
            }

            // Inactive tracks skip recomputation even when their sequence changed.
            if (TrackStructure.IsActive == false)
            {
                return;
            }

            // The update runs only when this control's sequence appears among the changed objects.
            if (RefreshDetection.IsSequenceInChangedInfos(this.Sequence, changeInfos))
            {
                this.Update();
            }
        }

        /// <summary>
        /// Brush for the handles on the left side. In trim mode it gets the focus colour only when
        /// the focus is on this track, at TrimPositionLeft, and shares a bit with the given type. Otherwise
        /// the colour follows the edit mode.
        /// </summary>
        private Brush GetLeftBrush(Braveren.PinnacleServices.TrimType typ)
        {
            // Without a model, the brush falls back to adjust colouring.
            if (this.SequenceModel == null)
                return _trimHandleAdjustBrushLeft;

            // SequenceModel must implement ITimelineModel here; otherwise the as cast yields null
            // before IsTrimMode is read.
            if ((this.SequenceModel as ITimelineModel).IsTrimMode)
            {
                uint seqIndex, trkIndex;
                Braveren.PinnacleServices.TrimType trimType;
                Braveren.PinnacleServices.TrimPosition trimPosition;
                // The focus is read fresh on every brush read, so the brush is only current after
                // the brush change notifications that Update raises.
                this.Sequence.GetTrimFocus(out trkIndex, out seqIndex, out trimType, out trimPosition);
                // The types are bit flags, so a combined focus such as TrimTypeTrim|TrimTypeFade highlights both
                // the trim handle and the fade handle.
                if ((trkIndex == this.TrackStructure.TrackIndex) && (trimPosition == Braveren.PinnacleServices.TrimPosition.TrimPositionLeft) && (((int)trimType & (int)typ) > 0))
                {
                    return _trimHandleTrimFocusBrushLeft;
                }
                else
                {
                    return _trimHandleTrimBrushLeft;
                }
            }

            // Roll always uses the adjust brush. Trimming, and any mode value not listed, falls
            // through to the trim brush.
            switch ((this.SequenceModel as ITimelineModel).TimelineEditModes)
            {
                case TimelineEditModes.Segment:
                    // _ignoreTrimOut comes from Update's right selection index, which is the same
                    // clip that places the ArrowRight handles.
                    if (_ignoreTrimOut)
                    {
                        return _trimHandleIgnoreAdjustBrushLeft;
                    }
                    return _trimHandleAdjustBrushLeft;

                case TimelineEditModes.Roll:
                    return _trimHandleAdjustBrushLeft;

                case TimelineEditModes.Trimming:
                default:
                    {
                        return _trimHandleTrimBrushLeft;
                    }
            }
        }

        /// <summary>
        /// Mirror of GetLeftBrush for the right side. The focus is matched at TrimPositionRight, and Segment
        /// mode reads _ignoreTrimIn.
        /// </summary>
        private Brush GetRightBrush(Braveren.PinnacleServices.TrimType typ)
        {
            if (this.SequenceModel == null)
                return _trimHandleAdjustBrushRight;

            if ((this.SequenceModel as ITimelineModel).IsTrimMode)
            {
                uint seqIndex, trkIndex;
                Braveren.PinnacleServices.TrimType trimType;
                Braveren.PinnacleServices.TrimPosition trimPosition;
                this.Sequence.GetTrimFocus(out trkIndex, out seqIndex, out trimType, out trimPosition);
                if ((trkIndex == this.TrackStructure.TrackIndex) && (trimPosition == Braveren.PinnacleServices.TrimPosition.TrimPositionRight) && (((int)trimType & (int)typ) > 0))
                {
                    return _trimHandleTrimFocusBrushRight;
                }
                else
                {
                    return _trimHandleTrimBrushRight;
                }
            }

            switch ((this.SequenceModel as ITimelineModel).TimelineEditModes)
            {
                case TimelineEditModes.Segment:
                    // _ignoreTrimIn comes from Update's left selection index, which is the same
                    // clip that places the ArrowLeft handles.
                    if (_ignoreTrimIn)
                    {
                        return _trimHandleIgnoreAdjustBrushRight;
                    }
                    return _trimHandleAdjustBrushRight;

                case TimelineEditModes.Roll:
                    return _trimHandleAdjustBrushRight;

                case TimelineEditModes.Trimming:
                default:
                    {
                        return _trimHandleTrimBrushRight;
                    }
            }
        }

        /// <summary>
        /// The six brush properties have no backing fields and raise no change of their own.
        /// Bindings see new values only because Update raises their names at its end.
        /// </summary>
        public Brush TrimhandleBrushLeft
        {
            get { return this.GetLeftBrush(TrimType.TrimTypeTrim); }
        }

        public Brush TrimhandleFadeBrushLeft
        {
            get { return this.GetLeftBrush(TrimType.TrimTypeFade); }
        }

        public Brush TrimhandleGapBrushLeft
        {
            get { return this.GetLeftBrush(TrimType.TrimTypeGap); }
        }

        public Brush TrimhandleBrushRight
        {
            get { return this.GetRightBrush(TrimType.TrimTypeTrim); }
        }

        public Brush TrimhandleFadeBrushRight
        {
            get { return this.GetRightBrush(TrimType.TrimTypeFade); }
        }
        public Brush TrimhandleGapBrushRight
        {
            get { return this.GetRightBrush(TrimType.TrimTypeGap); }
        }

        private void Update()
        {
            // With no track, or a visible range that is empty or inverted, all properties keep
            // their last values.
            if (Track == null || VisibleStartTime >= VisibleEndTime)
            {
                return;
            }

            // The locals are named for the handle they drive, not for the selection side. The left
            // selection index fills rightArrow, rightGap, rightArrowValid and leftFade. The right
            // selection index fills leftArrow, leftArrowValid, leftFadeValid and rightFade.
            bool rightArrowValid = false;
            double rightArrow = 0;
            bool rightGap = false;
            double leftArrow = 0;
            bool leftArrowValid = false;
            bool leftFadeValid = false;
            double leftFade = 0;
            bool longFadeLeft = false;
            double rightFade = 0;
            bool longFadeRight = false;
            

            uint beginIndex, endIndex;
            // The clip range is half open, as the checks below treat it. For example, beginIndex 3
            // and endIndex 7 accept indices 3 to 6 and reject 7.
            Track.GetRange(VisibleStartTime, VisibleEndTime, out beginIndex, out endIndex);
            uint leftIndex, rightIndex;
            Braveren.PinnacleServices.TrimType leftTrimType, rightTrimType;
            // These variables are passed by ref to both the transition-in and the transition-out
            // call, so the right side's call receives whatever the left side's call left in them.
            double leftPrevFade = 0;
            double leftNextFade = 0;
            double rightNextFade = 0;
            bool left3PointTransition = false;

            // If there is no selection, every valid flag stays false and every handle below is
            // collapsed.
            if (Track.Trim_GetSelection(out leftIndex, out leftTrimType,
                                        out rightIndex, out rightTrimType))
            {
                if ((beginIndex <= leftIndex) && (leftIndex < endIndex))
                {
                    // between first and last, check if we got something out of our boundaries
                    if (((int)leftTrimType & (int)Braveren.PinnacleServices.TrimType.TrimTypeFade) > 0)
                    {
                        longFadeLeft = true;
                        // When a transition exists, only leftPrevFade and leftNextFade are added
                        // to the fade time. For example, 10.0 + 0.5 + 0.25 gives a handle at
                        // 10.75.
                        double posInFade = Track.GetRecFadeIn(leftIndex);
                        if (Track.GetClipTransitionIn(leftIndex, ref leftPrevFade, ref leftNextFade, ref rightNextFade, ref left3PointTransition))
                        {
                            leftFade = posInFade + leftPrevFade + leftNextFade;
                        }
                        else
                        {
                            leftFade = posInFade;
                        }
                    }
                    // TrimTypeGap is tested before TrimTypeTrim, so a selection carrying both flags shows only the
                    // gap handle.
                    if (((int)leftTrimType & (int)Braveren.PinnacleServices.TrimType.TrimTypeGap) > 0)
                    {
                        rightGap = true;
                        // The gap handle sits at the end of the left selected clip. For example,
                        // rec in 4.0 with duration 2.5 gives 6.5, while a trim handle would sit at
                        // 4.0.
                        rightArrow = Track.GetRecIn(leftIndex) + Track.GetDuration(leftIndex);
                        // The gap branch and the trim branch read opposite ignore flags of the
                        // clip into the same field.
                        _ignoreTrimIn = Track.IsIgnoreTrimOut(leftIndex);
                    }
                    else if (((int)leftTrimType & (int)Braveren.PinnacleServices.TrimType.TrimTypeTrim) > 0)
                    {
                        rightArrowValid = true;
                        rightArrow = Track.GetRecIn(leftIndex);
                        _ignoreTrimIn = Track.IsIgnoreTrimIn(leftIndex);
                    }
                }
                if ((beginIndex <= rightIndex) && (rightIndex < endIndex))
                {
                    // between first and last, check if we got something out of our boundaries
                    if (((int)rightTrimType & (int)Braveren.PinnacleServices.TrimType.TrimTypeFade) > 0)
                    {
                        longFadeRight = true;
                        // The right side mirrors the left, with the fade out and the transition
                        // out.
                        double posInFade = (double)Track.GetRecFadeOut(rightIndex);
                        if (Track.GetClipTransitionOut(rightIndex, ref leftPrevFade, ref leftNextFade, ref rightNextFade, ref left3PointTransition))
                        {
                            rightFade = posInFade + leftPrevFade + leftNextFade;
                        }
                        else
                        {
                            rightFade = Track.GetRecFadeOut(rightIndex);
                        }
                    }
                    if (((int)rightTrimType & (int)Braveren.PinnacleServices.TrimType.TrimTypeGap) > 0)
                    {
                        // Despite its name, leftFadeValid marks a gap on the right selection and
                        // drives the ArrowRightGap handle.
                        leftFadeValid = true;
                        // On this side the positions are swapped: a gap handle sits at the clip
                        // start and a trim handle at the clip end. For example, rec in 8.0 with
                        // duration 3.0 puts a gap handle at 8.0 and a trim handle at 11.0.
                        leftArrow = Track.GetRecIn(rightIndex);
                        _ignoreTrimOut = Track.IsIgnoreTrimIn(rightIndex);
                    }
                    else if (((int)rightTrimType & (int)Braveren.PinnacleServices.TrimType.TrimTypeTrim) > 0)
                    {
                        leftArrowValid = true;
                        leftArrow = Track.GetRecIn(rightIndex) + Track.GetDuration(rightIndex);
                        _ignoreTrimOut = Track.IsIgnoreTrimOut(rightIndex);
                    }
                }
            }

            // The handle names are crossed: the arrow computed from the right selection shows as
            // the ArrowRight handle.
            if (leftArrowValid)
            {
                this.ArrowRightVisible = Visibility.Visible;
                this.ArrowRightX = this.GetXFromTime(leftArrow);
            }
            else
            {
                this.ArrowRightVisible = Visibility.Collapsed;
            }

            // Both this block and the one above write ArrowRightX from leftArrow. The gap and trim
            // branches exclude each other, so at most one of the two visibilities is Visible.
            if (leftFadeValid)
            {
                this.ArrowRightGapVisible = Visibility.Visible;
                this.ArrowRightX = this.GetXFromTime(leftArrow);
            }
            else
            {
                this.ArrowRightGapVisible = Visibility.Collapsed;
            }

            if (rightArrowValid)
            {
                this.ArrowLeftVisible = Visibility.Visible;
                this.ArrowLeftX = this.GetXFromTime(rightArrow);
            }
            else
            {
                this.ArrowLeftVisible = Visibility.Collapsed;
            }

            // ArrowLeftX is shared in the same way by the left trim handle and the left gap
            // handle.
            if (rightGap)
            {
                this.ArrowLeftGapVisible = Visibility.Visible;
                this.ArrowLeftX = this.GetXFromTime(rightArrow);
            }
            else
            {
                this.ArrowLeftGapVisible = Visibility.Collapsed;
            }

            // The fade handles are independent of the arrows, because the fade flag is tested on
            // its own rather than in the gap or trim chain.
            if (longFadeLeft)
            {
                this.LeftFadeVisible = Visibility.Visible;
                this.LeftFadeX = this.GetXFromTime(leftFade);
            }
            else
            {
                this.LeftFadeVisible = Visibility.Collapsed;
            }

            if (longFadeRight)
            {
                this.RightFadeVisible = Visibility.Visible;
                this.RightFadeX = this.GetXFromTime(rightFade);
            }
            else
            {
                this.RightFadeVisible = Visibility.Collapsed;
            }



            // These notifications come last, after the ignore flags have been written, so bindings
            // re-reading the brushes see this pass's flags. They fire on every Update whether or
            // not a brush changed.
            this.OnPropertyChanged("TrimhandleBrushRight");
            this.OnPropertyChanged("TrimhandleFadeBrushRight");
            this.OnPropertyChanged("TrimhandleGapBrushRight");

            this.OnPropertyChanged("TrimhandleBrushLeft");
            this.OnPropertyChanged("TrimhandleFadeBrushLeft");
            this.OnPropertyChanged("TrimhandleGapBrushLeft");
        }

        /// <summary>
        /// This setter, like each one below, notifies only on a real change, with an exact double
        /// or enum comparison. An Update that produces the same values raises nothing for these
        /// properties.
        /// </summary>
        public double ArrowLeftX
        {
            get { return _arrowLeftX; }
            set
            {
                if (_arrowLeftX != value)
                {
                    _arrowLeftX = value;
                    this.OnPropertyChanged("ArrowLeftX");
                }
            }
        }

        public double ArrowRightX
        {
            get { return _arrowRightX; }
            set
            {
                if (_arrowRightX != value)
                {
                    _arrowRightX = value;
                    this.OnPropertyChanged("ArrowRightX");
                }
            }
        }

        public Visibility ArrowLeftGapVisible
        {
            get { return _arrowLeftGapVisible; }
            set
            {
                if (_arrowLeftGapVisible != value)
                {
                    _arrowLeftGapVisible = value;
                    this.OnPropertyChanged("ArrowLeftGapVisible");
                }
            }
        }

        public Visibility ArrowLeftVisible
        {
            get { return _arrowLeftVisible; }
            set
            {
                if (_arrowLeftVisible != value)
                {
                    _arrowLeftVisible = value;
                    this.OnPropertyChanged("ArrowLeftVisible");
                }
            }
        }

        public Visibility ArrowRightVisible
        {
            get { return _arrowRightVisible; }
            set
            {
                if (_arrowRightVisible != value)
                {
                    _arrowRightVisible = value;
                    this.OnPropertyChanged("ArrowRightVisible");
                }
            }
        }

        public Visibility ArrowRightGapVisible
        {
            get { return _arrowRightGapVisible; }
            set
            {
                if (_arrowRightGapVisible != value)
                {
                    _arrowRightGapVisible = value;
                    this.OnPropertyChanged("ArrowRightGapVisible");
                }
            }
        }

        public Visibility LeftFadeVisible
        {
            get { return _leftFadeVisible; }
            set
            {
                if (_leftFadeVisible != value)
                {
                    _leftFadeVisible = value;
                    this.OnPropertyChanged("LeftFadeVisible");
                }
            }
        }

        public double LeftFadeX
        {
            get { return _leftFadeX; }
            set
            {
                if (_leftFadeX != value)
                {
                    _leftFadeX = value;
                    this.OnPropertyChanged("LeftFadeX");
                }
            }
        }

        public double RightFadeX
        {
            get { return _rightFadeX; }
            set
            {
                if (_rightFadeX != value)
                {
                    _rightFadeX = value;
                    this.OnPropertyChanged("RightFadeX");
                }
            }
        }

        public Visibility RightFadeVisible
        {
            get { return _rightFadeVisible; }
            set
            {
                if (_rightFadeVisible != value)
                {
                    _rightFadeVisible = value;
                    this.OnPropertyChanged("RightFadeVisible");
                }
            }
        }
    }
}
