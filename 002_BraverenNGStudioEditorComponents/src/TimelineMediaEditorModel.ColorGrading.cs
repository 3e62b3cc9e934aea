/*
 * Holds the color-grading state of the timeline media editor. This covers a preview flag with two
 * mirrored views, the brush/eraser tool that switches the vector color canvas, the clip's brush
 * mask read from the sequence track, and the working image size. ColorCommand passes a string to
 * ExecuteColor, which maps it to one of four color effects and calls ToggleColor. ToggleColor adds
 * a missing effect at a position given by GetColorInsertIndex. If the effect already exists, it
 * switches CurEditColor and rebuilds the color and effect editors. Each change of CurEditColor is
 * also recorded against the current edit ID in _clipEditColorDictionary.
 */
using System;
using System.Drawing;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.Commands;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using PRCFixedPoint = System.Double;
using PRCTimeInt = System.Int64;
using PRCTime = System.Double;
using PRCVideoFrame = System.Int64;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Starts true, so a new model begins in the "based on source" mode that ColorBasedOnSource
        /// reports.
        /// </summary>
        private bool _isShowColorGradingPreview = true;

        public bool IsShowColorGradingPreview
        {
            get { return _isShowColorGradingPreview; }
            set
            {
                // Only a real change raises notifications. Both mirrored views and the scope
                // warning visibility read this same field, so all of them are raised together.
                if (_isShowColorGradingPreview != value)
                {
                    _isShowColorGradingPreview = value;
                    OnPropertyChanged("ColorBasedOnSource");
                    OnPropertyChanged("ColorBasedOnTimeline");
                    OnPropertyChanged("IsShowColorGradingPreview");
                    OnPropertyChanged("VectorScopeWarningTextVis");
                }
            }
        }

        /// <summary>
        /// Current brush-mask tool. The setter shows the canvas for any value other than None and
        /// hides it for None.
        /// </summary>
        private VectorColorToolType _toolSelector;
        public VectorColorToolType ToolSelector
        {
            get
            {
                return _toolSelector;
            }
            set
            {
                if (_toolSelector != value)
                {
                    _toolSelector = value;
                    // The brush-mask canvas takes the mouse while a brush or eraser is chosen.
                    ExcuteShowVectorColorCanvas(value != VectorColorToolType.None);
                    OnPropertyChanged("ToolSelector");
                }
            }
        }

        /// <summary>
        /// Occurs when [show vector color canvas].
        /// </summary>
        public event ShowVectorColorCanvasEventHandler ShowVectorColorCanvas;

        /// <summary>
        /// execute show vector color canvas.
        /// </summary>
        /// <param name="isShow">if set to <c>true</c> [is show].</param>
        private void ExcuteShowVectorColorCanvas(bool isShow)
        {
            // The field is updated before the event fires, so a handler that reads
            // IsVectorColorCanvas already sees the new state.
            _isVectorColorCanvas = isShow;
            if (ShowVectorColorCanvas != null)
            {
                ShowVectorColorCanvas(isShow);
            }
        }

        /// <summary>
        /// Gets a value indicating whether is vector color canvas.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is vector color canvas; otherwise, <c>false</c>.
        /// </value>
        public bool IsVectorColorCanvas
        {
            get { return _isVectorColorCanvas; }
        }

        /// <summary>
        /// Gets color grading brush mask from logic.
        /// </summary>
        /// <value>
        /// The color grading brush mask.
        /// </value>
        public byte[] VectorColorBrushMask
        {
            get
            {
                // UInt32.MaxValue means no track is bound. In that case the getter returns null
                // instead of querying the sequence.
                if (TrackIndex == UInt32.MaxValue)
                {
                    return null;
                }

                var track = Sequence.GetTrack(TrackIndex);
                if (track == null)
                {
                    return null;
                }

                // The mask belongs to the clip at ClipIndex on that track. A missing track also
                // yields null, so callers must handle null.
                return track.GetVectorColorBrushMask(ClipIndex);
            }
        }

        /// <summary>
        /// Plain state flag with no change notification, so bindings do not refresh when it
        /// changes.
        /// </summary>
        private bool _isDrawing;
        public bool IsDrawing
        {
            get
            {
                return _isDrawing;
            }
            set
            {
                if (_isDrawing != value)
                {
                    _isDrawing = value;
                }
            }
        }

        private bool _hasArea;
        public bool HasArea
        {
            get
            {
                return _hasArea;
            }
            set
            {
                if (_hasArea != value)
                {
                    _hasArea = value;
                    // The vector scope warning text depends on this flag, so its visibility is
                    // re-raised on each change.
                    OnPropertyChanged("VectorScopeWarningTextVis");
                }
            }
        }

        /// <summary>
        /// Stored size of the image being worked on. Like CurImageHeight, it raises no
        /// notification.
        /// </summary>
        private int _curImageWidth;
        public int CurImageWidth
        {
            get { return _curImageWidth; }
            set
            {
                if (_curImageWidth != value)
                {
                    _curImageWidth = value;
                }
            }
        }

        private int _curImageHeight;
        public int CurImageHeight
        {
            get { return _curImageHeight; }
            set
            {
                if (_curImageHeight != value)
                {
                    _curImageHeight = value;
                }
            }
        }

        /// <summary>
        /// Alias of IsShowColorGradingPreview. Its setter goes through that property so that all
        /// four notifications fire.
        /// </summary>
        public bool ColorBasedOnSource
        {
            set
            {
                IsShowColorGradingPreview = value;
            }

            get { return _isShowColorGradingPreview; }
        }

        /// <summary>
        /// Inverse view of the same flag. Setting this to true stores false in the preview flag,
        /// and reading it then returns true.
        /// </summary>
        public bool ColorBasedOnTimeline
        {
            set
            {
                IsShowColorGradingPreview = !value;
            }

            get { return !_isShowColorGradingPreview; }
        }

        private TimelineMediaEditorModel.ColorType _curEditColor = TimelineMediaEditorModel.ColorType.None;
        public TimelineMediaEditorModel.ColorType CurEditColor
        {
            get { return _curEditColor; }
            set
            {
                if (_curEditColor != value)
                {
                    _curEditColor = value;

                    // The choice is remembered per edit ID. When _curEditID is null, nothing is
                    // recorded, but the property still changes and notifies.
                    if (_curEditID != null)
                    {
                        if (_clipEditColorDictionary.ContainsKey(_curEditID))
                        {
                            _clipEditColorDictionary[_curEditID] = value;
                        }
                        else
                        {
                            _clipEditColorDictionary.Add(_curEditID, value);
                        }
                    }

                    OnPropertyChanged("CurEditColor");
                }
            }
        }

        public ICommand ColorCommand { get { return _colorCommand; } }

        /// <summary>
        /// Does nothing unless the parameter is a string and the editor is in Color mode. Strings
        /// other than the four known keys fall through the switch with no action.
        /// </summary>
        private void ExecuteColor(object parameter)
        {
            ResDebug.wPrintf(822, 0, "ExecuteColor\r\n");
            if (!(parameter is String))
            {
                ResDebug.wPrintf(822, 0, "ExecuteColor return by error parameter\r\n");
                return;
            }

            if (CurEditEffect != CurEditEffectType.Color)
            {
                ResDebug.wPrintf(822, 0, "ExecuteColor return by CurEditEffect != Color\r\n");
                return;
            }

            string strValue = parameter as String;
            switch (strValue)
            {
                case "Basic_Video":
                    ResDebug.wPrintf(822, 0, "ExecuteColor Basic_Video\r\n");
                    ToggleColor(enhanceID, SourceCategories.Video, ColorType.Basic_Video);
                    break;

                case "ToneCurve_Video":
                    ResDebug.wPrintf(822, 0, "ExecuteColor ToneCurve_Video\r\n");
                    ToggleColor(ToneCurveID, SourceCategories.Video, ColorType.ToneCurve_Video);
                    break;

                case "HSLTuning":
                    ResDebug.wPrintf(822, 0, "ExecuteColor HSLTuning\r\n");
                    ToggleColor(HSLTuningID, SourceCategories.Video, ColorType.HSLTuning);
                    break;

                case "ColorWheel":
                    ResDebug.wPrintf(822, 0, "ExecuteColor ColorWheel\r\n");
                    ToggleColor(ColorWheelID, SourceCategories.Video, ColorType.ColorWheel);
                    break;
            }
            ResDebug.wPrintf(822, 0, "ExecuteColor End\r\n");
        }

        /// <summary>
        /// Color effects are kept in a fixed order: enhance, ToneCurve, HSLTuning, ColorWheel. The
        /// insert index is the count of earlier effects already present in _effectCategories. For
        /// example, ColorWheel with enhance and HSLTuning present but no ToneCurve gives 1 + 0 + 1
        /// = 2. An ID outside these four returns -1.
        /// </summary>
        private int GetColorInsertIndex(OperatorId EffId)
        {
            int iIndex = 0;
            int iValue = 0;

            if (EffId == enhanceID)
            {
                return 0;
            }

            if (EffId == ToneCurveID)
            {
                iIndex = _effects.GetIndex_Colors( _effectCategories, enhanceID);
                if (iIndex >= 0)
                    iValue++;

                return iValue;
            }

            if (EffId == HSLTuningID)
            {
                iIndex = _effects.GetIndex_Colors( _effectCategories, enhanceID);
                if (iIndex >= 0)
                    iValue++;

                iIndex = _effects.GetIndex_Colors( _effectCategories, ToneCurveID);
                if (iIndex >= 0)
                    iValue++;

                return iValue;
            }

            if (EffId == ColorWheelID)
            {
                iIndex = _effects.GetIndex_Colors( _effectCategories, enhanceID);
                if (iIndex >= 0)
                    iValue++;

                iIndex = _effects.GetIndex_Colors( _effectCategories, ToneCurveID);
                if (iIndex >= 0)
                    iValue++;
                
                iIndex = _effects.GetIndex_Colors( _effectCategories, HSLTuningID);
                if (iIndex >= 0)
                    iValue++;

                return iValue;
            }

            return -1;
        }

        /// <summary>
        /// Looks the effect up in the given category. When the effect is absent, it is added and
        /// becomes the edited color. When it is present, only the edited color switches. An
        /// existing effect is never removed here.
        /// </summary>
        protected void ToggleColor(OperatorId EffId, SourceCategories category, ColorType type)
        {
            ResDebug.wPrintf(822, 0, "ToggleColor\r\n");
            int iIndex = _effects.GetIndex_Colors( category, EffId);

            if (iIndex < 0)
            {
                ResDebug.wPrintf(822, 0, "ToggleColor Add color\r\n");
                int insertIndex = GetColorInsertIndex(EffId);

                // A -1 index means the ID is not one of the four ordered color effects, so nothing
                // is added.
                if (insertIndex == -1)
                    return;

                // CurEditColor is set before Add_Color, so the per-edit-ID record already holds
                // the new type while the effect is being added.
                CurEditColor = type;
                _effects.Add_Color(EffId, insertIndex, 1, true, null);
            }
            else
            {
                ResDebug.wPrintf(822, 0, "ToggleColor switch color\r\n");
                // Pressing the color that is already being edited is a no-op and skips the
                // rebuilds.
                if (type == CurEditColor)
                {
                    ResDebug.wPrintf(822, 0, "ToggleColor return by type = cureditcolor\r\n");
                    return;
                }

                CurEditColor = type;
                // The color state is rebuilt before the effect editor, so the editor is filled
                // from the newly selected color.
                RebuildColor();
                RebuildEffectEditor();
            }
            ResDebug.wPrintf(822, 0, "ToggleColor end\r\n");
        }
    }
}
