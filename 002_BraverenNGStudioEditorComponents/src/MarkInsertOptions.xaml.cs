/*
 * A modal WPF dialog that lets the user pick how a mark insert is aligned (AlignOption) and which
 * follow-up behaviour applies (SubOption). The caller first runs InitialLongSource or
 * InitialLongTl, which look at which of the four marks are Points and set the defaults, the masks
 * of enabled choices, the label texts and a suffix for the settings keys. ShowWindow then loads
 * any saved choice under those keys, falling back to the computed defaults, and shows the dialog.
 * OK saves the choice back under the same keys. The AlignOption and SubOption setters keep the two
 * values consistent, and the Tab, arrow-key and ignore-button handlers change them only within the
 * enabled masks.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.NGStudio.Api;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.AppFramework.Base;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MarkInsertOptions : BraverenWindow, INotifyPropertyChanged
    {
        #region notify property changed
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot make the call hit null.
            PropertyChangedEventHandler temp = PropertyChanged;
            // Compare the value to null.
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion

        public MarkInsertOptions()
        {
            // The labels are loaded before InitializeComponent so bindings see them on first read.
            // FindResource throws if the key is absent, and "as string" gives null if the resource
            // is not a string.
            _alignSourceInString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceIn") as string;
            _alignSourceOutString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceOut") as string;
            InitializeComponent();
        }

        /// <summary>
        /// Selects which pair of sub-options the arrow keys move between. False, as set by
        /// InitialLongSource, means trim/overwrite. True, as set by InitialLongTl, means ignore
        /// in/out.
        /// </summary>
        bool _isShortSource = false;
        public bool IsShortSource
        {
            get { return _isShortSource; }
            set
            {
                if (_isShortSource != value)
                {
                    _isShortSource = value;
                    OnPropertyChanged("IsShortSource");
                }
            }
        }

        /// <summary>
        /// These are base setting keys, and the initializers append a suffix such as "_LS_4Hard"
        /// (giving "AlignOption_LS_4Hard"), so each mark layout keeps its own saved choice. A
        /// second initializer call on the same instance would append a second suffix.
        /// </summary>
        string _alignOptionTagName = "AlignOption";
        string _subOptionTagName = "SubOption";
        #region get / set

        /// <summary>
        /// This is the settings section name shared by ShowWindow (read) and OkButton_Click
        /// (write).
        /// </summary>
        public string CurTag
        {
            get
            {
                return "MarkInsertOptions";
            }
        }

        /// <summary>
        /// The initializers may overwrite this field directly with the AlignSourceStart text. The
        /// change is announced later by ShowWindow, not here.
        /// </summary>
        string _alignSourceInString = string.Empty;
        public string AlignSourceInString
        {
            get { return _alignSourceInString; }
            set
            {
                if (_alignSourceInString != value)
                {
                    _alignSourceInString = value;
                    OnPropertyChanged("AlignSourceInString");
                }
            }
        }

        string _alignSourceOutString = string.Empty;
        public string AlignSourceOutString
        {
            get { return _alignSourceOutString; }
            set
            {
                if (_alignSourceOutString != value)
                {
                    _alignSourceOutString = value;
                    OnPropertyChanged("AlignSourceOutString");
                }
            }
        }

        /// <summary>
        /// Changing the alignment resets the sub-option to that side's default. AlignIn with a long
        /// source gives SourceInTrimSourceClip, and AlignOut gives SourceOutTrimSourceClip.
        /// Anything else, including every alignment when IsShortSource is true, gives None. The
        /// field is written directly instead of through SubOption, whose setter would in turn
        /// rewrite the alignment. The SubOption change is then raised by hand.
        /// </summary>
        MarkInsertOptionsEnum _alignOption;
        public MarkInsertOptionsEnum AlignOption
        {
            get { return _alignOption; }
            set
            {
                if (_alignOption != value)
                {
                    _alignOption = value;
                    OnPropertyChanged("AlignOption");

                    if (_alignOption == MarkInsertOptionsEnum.AlignIn && _isShortSource == false)
                    {
                        _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                    }
                    else if (_alignOption == MarkInsertOptionsEnum.AlignOut && _isShortSource == false)
                    {
                        _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                    }
                    else
                    {
                        _subOption = MarkInsertOptionsAlignSubOptionsEnum.None;
                    }
                    OnPropertyChanged("SubOption");
                }
            }
        }

        /// <summary>
        /// This is a mask of the alignments the user may pick, built with |= by the initializers
        /// and never cleared in this class. Tab toggles the alignment only when both the AlignIn
        /// and AlignOut bits are set.
        /// </summary>
        MarkInsertOptionsEnum _enabledAlignOption;
        public MarkInsertOptionsEnum EnalbedAlignOption
        {
            get { return _enabledAlignOption; }
            set
            {
                if (_enabledAlignOption != value)
                {
                    _enabledAlignOption = value;
                    OnPropertyChanged("EnalbedAlignOption");
                }
            }
        }

        /// <summary>
        /// Picking a sub-option also fixes the alignment. The three in-side values force AlignIn,
        /// the three out-side values force AlignOut, and None or any other value leaves it
        /// unchanged. _alignOption is written directly so the AlignOption setter does not reset the
        /// sub-option just chosen. AlignOption change is raised even when the value stayed the
        /// same.
        /// </summary>
        MarkInsertOptionsAlignSubOptionsEnum _subOption;
        public MarkInsertOptionsAlignSubOptionsEnum SubOption
        {
            get { return _subOption; }
            set
            {
                if (_subOption != value)
                {
                    _subOption = value;
                    OnPropertyChanged("SubOption");
                    switch (_subOption)
                    {
                        case MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip:
                        case MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut:
                        case MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline:
                            _alignOption = MarkInsertOptionsEnum.AlignIn;
                            break;
                        case MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip:
                        case MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn:
                        case MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline:
                            _alignOption = MarkInsertOptionsEnum.AlignOut;
                            break;
                        default:
                            break;
                    }
                    OnPropertyChanged("AlignOption");
                }
            }
        }

        /// <summary>
        /// This is a mask of the sub-options that may be chosen. The arrow-key handlers test it
        /// with bitwise AND, and only the initializers add bits to it.
        /// </summary>
        MarkInsertOptionsAlignSubOptionsEnum _enabledSubOptions;
        public MarkInsertOptionsAlignSubOptionsEnum EnabledSubOptions
        {
            get { return _enabledSubOptions; }
            set
            {
                if (_enabledSubOptions != value)
                {
                    _enabledSubOptions = value;
                    OnPropertyChanged("EnabledSubOptions");
                }
            }
        }
        #endregion

        #region UI event
        /// <summary>
        /// Each ignore button toggles its option: clicking the one already selected returns to
        /// None. Because the value goes through the SubOption setter, picking IgnoreSourceOut also
        /// switches the alignment to AlignIn, and picking IgnoreSourceIn switches it to AlignOut.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == ignoreSourceOutButton)
            {
                SubOption = _subOption == MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut
                    ? MarkInsertOptionsAlignSubOptionsEnum.None
                    : MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut;
            }
            else if (sender == ignoreSourceInButton)
            {
                SubOption = _subOption == MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn
                    ? MarkInsertOptionsAlignSubOptionsEnum.None
                    : MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The choices are stored as enum member names so ShowWindow can restore them with
            // Enum.Parse.
            Braveren.AppFramework.ISettings settings = PublicInterface.Get<Braveren.AppFramework.ISettings>();

            settings.WriteSettingString(this.CurTag, _alignOptionTagName, _alignOption.ToString());
            settings.WriteSettingString(this.CurTag, _subOptionTagName, _subOption.ToString());

            // Setting DialogResult closes the modal window and makes ShowDialog in ShowWindow
            // return true.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written here, so the next ShowWindow reads the previously saved values.
            DialogResult = false;
        }

        #endregion

        #region public function
        
        /// <summary>
        /// Sets up the dialog for the case that ends with IsShortSource false, and must run before
        /// ShowWindow because it fixes the settings keys. Defaults go straight into the fields
        /// without notifications, since ShowWindow announces them later. Choices are added only to
        /// the enabled masks, using the trim/overwrite family of sub-options.
        /// </summary>
        public void InitialLongSource(EditActionParameterMarkInsert para, EditActionParameterClipInsert param)
        {
            bool bSpecialChange = false;
            string Suffix=string.Empty;

            // When speed is not kept, the alignment is simply Increase with no enabled choices. No
            // suffix is added, so the bare keys are used.
            if (param.IsKeepSpeed == false)
            {
                _alignOption = MarkInsertOptionsEnum.Increase;
                IsShortSource = false;
                return;
            }

            // Two Range source marks are treated as Points for the classification below and
            // restored at the end. For example, Range/Range source with only a timeline in point
            // lands in the "_LS_3Hard_TLInHard" branch. The caller's object stays changed while
            // this method runs.
            if (para.SourceInMarkType == MarkType.Range && para.SourceOutMarkType == MarkType.Range)
            {
                para.SourceInMarkType = MarkType.Point;
                para.SourceOutMarkType = MarkType.Point;
                bSpecialChange = true;
            }

            //4 point hard
            if (para.SourceInMarkType == MarkType.Point &&
                para.SourceOutMarkType == MarkType.Point &&
                para.TLInMarkType == MarkType.Point &&
                para.TLOutMarkType == MarkType.Point)
            {
                // With all four marks as Points, both alignments and all four trim/overwrite
                // sub-options are enabled. The default is AlignIn with SourceInTrimSourceClip.
                Suffix += "_LS_4Hard";
                _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline;
                this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline;
                _alignOption = MarkInsertOptionsEnum.AlignIn;
                this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
            }
            //3 point hard , in and out
            else if (para.SourceInMarkType == MarkType.Point &&
                para.SourceOutMarkType == MarkType.Point)
            {
                // Both source marks are Points but only one timeline mark is. The alignment is
                // limited to that timeline side, with trim and overwrite enabled for that side
                // only.
                if (para.TLInMarkType == MarkType.Point)
                {
                    Suffix += "_LS_3Hard_TLInHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                    _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip; 
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline;
                }
                else
                {
                    Suffix += "_LS_3Hard_TLOutHard";
                    _alignOption |= MarkInsertOptionsEnum.AlignOut;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
                    _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline;
                }
            }
            else if (para.TLInMarkType == MarkType.Point &&
                para.TLOutMarkType == MarkType.Point)
            {
                // Both timeline marks are Points and one source mark is. The alignment follows
                // that source mark, and no sub-option is enabled here.
                if (para.SourceInMarkType == MarkType.Point)
                {
                    Suffix += "_LS_3Hard_SInHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                }
                else if (para.SourceOutMarkType == MarkType.Point)
                {
                    Suffix += "_LS_3Hard_SOutHard";
                    _alignOption = MarkInsertOptionsEnum.AlignOut;
                    _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
                }
                else
                {
                    // Only the timeline marks are Points, so both alignments and all four
                    // sub-options are enabled. The labels switch to the
                    // AlignSourceStart/AlignSourceEnd texts.
                    Suffix += "_LS_2TLHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;

                    _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline;

                    _alignSourceInString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceStart") as string;
                    _alignSourceOutString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceEnd") as string;
                }
            }
            //2 point hard
            else
            {
                // in
                if (para.TLInMarkType == MarkType.Point)
                {
                    // Here, at most one timeline mark and at most one source mark are Points. With
                    // no timeline Point at all, neither branch runs, the defaults stay as they
                    // were and the keys get no suffix.
                    Suffix += "_LS_TLInHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                    // The in-side trim/overwrite choices and the start label are added only when
                    // the source out mark is a Point or both source marks are Range.
                    if(para.SourceOutMarkType == MarkType.Point || 
                        (para.SourceInMarkType == MarkType.Range && para.SourceOutMarkType == MarkType.Range))
                    {
                        this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                        this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline;
                        _alignSourceInString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceStart") as string;
                    }
                }
                // out
                else if (para.TLOutMarkType == MarkType.Point)
                {
                    Suffix += "_LS_TLOutHard";
                    _alignOption = MarkInsertOptionsEnum.AlignOut;
                    _subOption = MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
                    if(para.SourceInMarkType == MarkType.Point
                        || (para.SourceInMarkType == MarkType.Range && para.SourceOutMarkType == MarkType.Range))
                    {
                        this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                        this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline;
                        _alignSourceOutString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceEnd") as string;
                    }
                }
            }
            // The suffix is appended once at the end, so every branch above shares one path for
            // naming the keys.
            _alignOptionTagName += Suffix;
            _subOptionTagName += Suffix;

            // Set through the property so bindings hear the change, unlike the fields above.
            IsShortSource = false;

            if(bSpecialChange)
            {
                // Restores the caller's Range marks that were turned into Points at the start.
                para.SourceInMarkType = MarkType.Range;
                para.SourceOutMarkType = MarkType.Range;
            }
        }

        /// <summary>
        /// Mirrors InitialLongSource, but ends with IsShortSource true and enables the ignore
        /// sub-options instead of trim/overwrite. _subOption is never set here, so it keeps
        /// whatever value it already held.
        /// </summary>
        public void InitialLongTl(EditActionParameterMarkInsert para, EditActionParameterClipInsert param)
        {
            bool bSpecialChange = false;
            string Suffix=string.Empty;

            if (param.IsKeepSpeed == false)
            {
                // Without kept speed the alignment is Slow, with no suffix and nothing enabled.
                _alignOption = MarkInsertOptionsEnum.Slow;
                IsShortSource = true;
                return;
            }

            if (para.SourceInMarkType == MarkType.Range && para.SourceOutMarkType == MarkType.Range)
            {
                para.SourceInMarkType = MarkType.Point;
                para.SourceOutMarkType = MarkType.Point;
                bSpecialChange = true;
            }

            //4 point hard
            if (para.SourceInMarkType == MarkType.Point &&
                para.SourceOutMarkType == MarkType.Point &&
                para.TLInMarkType == MarkType.Point &&
                para.TLOutMarkType == MarkType.Point)
            {
                Suffix += "_LT_4Hard";
                // With all four marks as Points, both alignments and both ignore options are
                // enabled, and the default is AlignIn.
                this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut;
                this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn;
                _alignOption = MarkInsertOptionsEnum.AlignIn;
                this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
            }
            //3 point hard , in and out
            else if (para.SourceInMarkType == MarkType.Point &&
                para.SourceOutMarkType == MarkType.Point)
            {
                // With both source Points and one timeline Point, only the ignore option opposite
                // the aligned side is enabled. For example, a timeline in point gives AlignIn with
                // IgnoreSourceOut.
                if (para.TLInMarkType == MarkType.Point)
                {
                    Suffix += "_LT_3Hard_TLInHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut;
                }
                else
                {
                    Suffix += "_LT_3Hard_TLOutHard";
                    _alignOption = MarkInsertOptionsEnum.AlignOut;
                    this.EnabledSubOptions |= MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
                }
            }
            else if (para.TLInMarkType == MarkType.Point &&
                para.TLOutMarkType == MarkType.Point)
            {
                // Both timeline Points and one source Point: the alignment follows that source
                // point, with no sub-options enabled.
                if (para.SourceInMarkType == MarkType.Point)
                {
                    Suffix += "_LT_3Hard_SInHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                }
                else if (para.SourceOutMarkType == MarkType.Point)
                {
                    Suffix += "_LT_3Hard_SOutHard";
                    _alignOption = MarkInsertOptionsEnum.AlignOut;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
                }
                else
                {
                    // Only timeline Points: both alignments are enabled and the labels switch to
                    // the start/end texts.
                    Suffix += "_LT_2TLHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
                    _alignSourceInString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceStart") as string;
                    _alignSourceOutString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceEnd") as string;
                }
            }
            //2 point hard
            else
            {
                // in
                if (para.TLInMarkType == MarkType.Point)
                {
                    // One timeline Point, and at most one source Point. The start or end label is
                    // swapped only when the opposite source mark is a Point.
                    Suffix += "_LT_TLInHard";
                    _alignOption = MarkInsertOptionsEnum.AlignIn;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignIn;
                    if(para.SourceOutMarkType == MarkType.Point)
                    {
                        _alignSourceInString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceStart") as string;
                    }
                }
                // out
                else if (para.TLOutMarkType == MarkType.Point)
                {
                    Suffix += "_LT_TLOutHard";
                    _alignOption = MarkInsertOptionsEnum.AlignOut;
                    this.EnalbedAlignOption |= MarkInsertOptionsEnum.AlignOut;
                    if(para.SourceInMarkType == MarkType.Point)
                    {
                        _alignSourceOutString = Application.Current.FindResource("TimelineModel.MarkInsertOptions.AlignSourceEnd") as string;
                    }
                }
            }
            this._alignOptionTagName += Suffix;
            this._subOptionTagName += Suffix;

            // Set through the property so the bindings and the arrow-key handlers see short-source
            // mode.
            IsShortSource = true;

            if(bSpecialChange)
            {
                para.SourceInMarkType = MarkType.Range;
                para.SourceOutMarkType = MarkType.Range;
            }
        }

        /// <summary>
        /// Loads the saved choices with the computed defaults as fallback. Enum.Parse throws
        /// ArgumentException if the stored text is not a member name. Both fields are written
        /// directly so the AlignOption setter cannot reset the restored sub-option, and the
        /// notifications are raised afterwards for the bindings. Returns true only when OK was
        /// pressed.
        /// </summary>
        public bool ShowWindow()
        {
            Braveren.AppFramework.ISettings settings = PublicInterface.Get<Braveren.AppFramework.ISettings>();
            string temp1 = settings.ReadSettingString(this.CurTag, _alignOptionTagName, _alignOption.ToString());
            _alignOption = (MarkInsertOptionsEnum)Enum.Parse(typeof(MarkInsertOptionsEnum), temp1);
            OnPropertyChanged("AlignOption");

            string temp2 = settings.ReadSettingString(this.CurTag, _subOptionTagName, _subOption.ToString());
            _subOption = (MarkInsertOptionsAlignSubOptionsEnum)Enum.Parse(typeof(MarkInsertOptionsAlignSubOptionsEnum), temp2);
            OnPropertyChanged("SubOption");

            OnPropertyChanged("AlignSourceInString");
            OnPropertyChanged("AlignSourceOutString");

            IDesktop service = PublicInterface.Get<IDesktop>();

            // Setting Owner to the main window keeps the modal dialog tied to it.
            this.Owner = Application.Current.MainWindow;

            bool? showRet = ShowDialog();
            // ShowDialog returns a nullable bool, and null is reported as false, the same as
            // Cancel.
            if (showRet == null)
            {
                return false;
            }
            else
            {
                return (bool)showRet;
            }
        }
        #endregion

        #region key event
        /// <summary>
        /// In long-source mode, Up moves from overwrite back to trim on the current side. For
        /// example, AlignIn with SourceInOverwriteTimeline enabled and selected becomes
        /// SourceInTrimSourceClip. The second check reads SubOption again after the first one may
        /// have changed it.
        /// </summary>
        private void UpArrowPressCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!this.IsShortSource)
            {
                if ((this.EnabledSubOptions & MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.SubOption & MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.AlignOption & MarkInsertOptionsEnum.AlignIn) != MarkInsertOptionsEnum.None)
                {
                    this.SubOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip;
                }
                if ((this.EnabledSubOptions & MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.SubOption & MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.AlignOption & MarkInsertOptionsEnum.AlignOut) != MarkInsertOptionsEnum.None)
                {
                    this.SubOption = MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip;
                }
            }
        }
        /// <summary>
        /// In short-source mode, Down selects the enabled ignore option on the aligned side if it
        /// is not already chosen. In long-source mode it steps from trim to overwrite, for example
        /// SourceOutTrimSourceClip to SourceOutOverwriteTimeline under AlignOut. Each assignment
        /// goes through the SubOption setter, which keeps the alignment on the same side.
        /// </summary>
        private void DownArrowPressCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.IsShortSource)
            {
                if ((this.EnabledSubOptions & MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut) != MarkInsertOptionsAlignSubOptionsEnum.None
                        && (this.SubOption & MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut) == MarkInsertOptionsAlignSubOptionsEnum.None
                        && (this.AlignOption & MarkInsertOptionsEnum.AlignIn) != MarkInsertOptionsEnum.None)
                {
                    this.SubOption = MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut;
                }


                if ((this.EnabledSubOptions & MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.SubOption & MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn) == MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.AlignOption & MarkInsertOptionsEnum.AlignOut) != MarkInsertOptionsEnum.None)
                {
                    this.SubOption = MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn;
                }
            }
            else
            {
                if ((this.EnabledSubOptions & MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.SubOption & MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.AlignOption & MarkInsertOptionsEnum.AlignIn) != MarkInsertOptionsEnum.None)
                {
                    this.SubOption = MarkInsertOptionsAlignSubOptionsEnum.SourceInOverwriteTimeline;
                }

                if ((this.EnabledSubOptions & MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.SubOption & MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip) != MarkInsertOptionsAlignSubOptionsEnum.None
                    && (this.AlignOption & MarkInsertOptionsEnum.AlignOut) != MarkInsertOptionsEnum.None)
                {
                    this.SubOption = MarkInsertOptionsAlignSubOptionsEnum.SourceOutOverwriteTimeline;
                }
            }
        }
        /// <summary>
        /// Tab swaps AlignIn and AlignOut only when both are enabled. It goes through the
        /// AlignOption setter, so the sub-option returns to the new side's default.
        /// </summary>
        private void TabPressCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((this.EnalbedAlignOption & MarkInsertOptionsEnum.AlignIn) != MarkInsertOptionsEnum.None
                && (this.EnalbedAlignOption & MarkInsertOptionsEnum.AlignOut) != MarkInsertOptionsEnum.None)
            {
                if ((this.AlignOption & MarkInsertOptionsEnum.AlignIn) != MarkInsertOptionsEnum.None)
                {
                    this.AlignOption = MarkInsertOptionsEnum.AlignOut;
                }
                else if ((this.AlignOption & MarkInsertOptionsEnum.AlignOut) != MarkInsertOptionsEnum.None)
                {
                    this.AlignOption = MarkInsertOptionsEnum.AlignIn;
                }
            }
        }
        #endregion
    }
}
