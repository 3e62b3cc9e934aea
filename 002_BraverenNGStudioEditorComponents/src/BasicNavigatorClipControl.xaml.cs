/*
 * Paints navigator clips as filled rounded rectangles, picking one fill brush per clip from its
 * highlight state, its selection state and its clip object type. The type brushes are looked up
 * once from the application resources at construction. RenderSimple reads selection and
 * ripple-trim state from the track for a single clip, and RenderBlock paints a grouped block of a
 * given type. GetViewDetail chooses between these two modes from the width it is given.
 */
using System.Windows;
using System.Windows.Media;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents {
    /// <summary>
    /// BasicNavigatorClipControl.xaml 的交互逻辑
    /// </summary>
    public partial class BasicNavigatorClipControl : BasicControl, ITimelineClipControl {
        /// <summary>
        /// Fills per clip type, read once in the constructor; `as Brush` leaves a field null when
        /// the resource is missing or not a Brush, and with a null pen the rectangle then draws
        /// nothing.
        /// </summary>
        private Brush _clipTypeAudioBrush;
        private Brush _clipTypeVideoBrush;
        private Brush _clipMontageBrush;
        private Brush _clipSequenceBrush;
        private Brush _clipMotienTitleBrush;
        private Brush _clipScorefitterBrush;
        private Brush _clipStillBrush;

        public BasicNavigatorClipControl() {
            InitializeComponent();
            
            _clipTypeAudioBrush = Application.Current.Resources[ "Skin02_NavAudioBGGradient_Brush"] as Brush;
            _clipTypeVideoBrush = Application.Current.Resources[ "Skin02_NavVideoBGGradient_Brush"] as Brush;
            _clipMontageBrush = Application.Current.Resources["Skin02_NavMontBGGradient_Brush"] as Brush;
            _clipSequenceBrush = Application.Current.Resources["Skin02_NavSeqBGGradient_Brush"] as Brush;
            _clipMotienTitleBrush = Application.Current.Resources["Skin02_NavTitleBGGradient_Brush"] as Brush;
            _clipScorefitterBrush = Application.Current.Resources["Skin02_NavScoreBGGradient_Brush"] as Brush;
            _clipStillBrush = Application.Current.Resources["Skin02_NavImageBGGradient_Brush"] as Brush;
        }

        /// <summary>
        /// Priority is highlight, then selection, then type: a highlighted clip gets ClipForeGround
        /// even when it is selected, and only an unhighlighted, unselected clip gets a type brush.
        /// </summary>
        private Brush GetBrush(ObjectType objectType, bool isSelected, bool isHighlighted) {
            if (isHighlighted) {
                return ClipForeGround;
            } else {
                if (isSelected) {
                    return ClipSelectionBrush;
                } else {
                    switch (objectType) {
                        case ObjectType.Audio:
                            return _clipTypeAudioBrush;

                        case ObjectType.Sequence:
                            return _clipSequenceBrush;

                        case ObjectType.Montage:
                            return _clipMontageBrush;

                        case ObjectType.Scorefitter:
                            return _clipScorefitterBrush;

                        case ObjectType.Title:
                            return _clipMotienTitleBrush;

                        case ObjectType.Photo:
                            return _clipStillBrush;

                        // Video and every object type not listed above share the video brush.
                        default: 
                            return _clipTypeVideoBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is drawn when the track is null or not Valid. Otherwise the isSelected argument
        /// is replaced by the track's own selection state, and the ripple-trim state serves as the
        /// highlight flag.
        /// </summary>
        public override void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected) {

            Rect drawingRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);

            if (track != null && track.Valid) {
                isSelected = track.IsSelected(clipIndex);
                bool isRippleTrim = track.IsRippleTrim(clipIndex);
                dc.DrawRoundedRectangle(GetBrush(track.GetClip(clipIndex).ObjectType, isSelected, isRippleTrim), null, drawingRect,1.0,1.0);
            }
        }

        /// <summary>
        /// Blocks are never highlighted, so only selection and the block type choose the brush;
        /// corner radii are 1 in both directions.
        /// </summary>
        public override void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected) {
            Rect drawingRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
            dc.DrawRoundedRectangle(GetBrush(blockType, isSelected, false), null, drawingRect,1.0,1.0);
        }

        /// <summary>
        /// Widths below 2 use block rendering: 1.5 gives block, while 2.0 gives simple.
        /// </summary>
        public override ViewDetail GetViewDetail(double w) {
            if (w < 2.0)
                return ViewDetail.block;
            return ViewDetail.simple;
        }

    }
}
