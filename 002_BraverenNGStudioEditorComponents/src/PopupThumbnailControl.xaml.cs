/*
 * A user control whose state lives in six dependency properties, so XAML can bind it to an aspect
 * ratio, a reload trigger, track and clip indices, a time position and an IImageSource. The static
 * constructor registers each property once for the type. The CLR properties wrap GetValue and
 * SetValue on those fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for PopupThumbnailControl.xaml
    /// </summary>
    public partial class PopupThumbnailControl : UserControl
    {
        public static readonly DependencyProperty AspectRatioProperty;
        public static readonly DependencyProperty PopupReloadTriggerProperty;
        public static readonly DependencyProperty PopupTrackIndexProperty;
        public static readonly DependencyProperty PopupClipIndexProperty;
        public static readonly DependencyProperty PopupPositionProperty;
        public static readonly DependencyProperty PopupSourceProperty;

        /// <summary>
        /// No metadata is passed to Register, so no change callbacks run in this class, and the
        /// numeric properties start at 0.
        /// </summary>
        static PopupThumbnailControl()
        {
            AspectRatioProperty =
                DependencyProperty.Register("AspectRatio",
                    typeof(Double), typeof(PopupThumbnailControl));

            // An Int32 with no callback, so changing it runs no code here.
            PopupReloadTriggerProperty =
                DependencyProperty.Register("PopupReloadTrigger",
                    typeof(Int32), typeof(PopupThumbnailControl));

            // UInt32 means any value set here must already be a uint: SetValue rejects an int such
            // as 3.
            PopupTrackIndexProperty =
                DependencyProperty.Register("PopupTrackIndex",
                    typeof(UInt32), typeof(PopupThumbnailControl));

            PopupClipIndexProperty =
                DependencyProperty.Register("PopupClipIndex",
                    typeof(UInt32), typeof(PopupThumbnailControl));

            PopupPositionProperty =
                DependencyProperty.Register("PopupPosition",
                    typeof(MTime), typeof(PopupThumbnailControl));

            PopupSourceProperty =
                DependencyProperty.Register("PopupSource",
                    typeof(IImageSource), typeof(PopupThumbnailControl));
        }

        public double AspectRatio
        {
            // The unboxing cast needs exactly a Double, and it gets one because SetValue refuses
            // other types.
            get { return (Double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        public int PopupReloadTrigger
        {
            get { return (Int32)GetValue(PopupReloadTriggerProperty); }
            set { SetValue(PopupReloadTriggerProperty, value); }
        }

        public uint PopupTrackIndex
        {
            // With nothing set, this returns the default 0.
            get { return (UInt32)GetValue(PopupTrackIndexProperty); }
            set { SetValue(PopupTrackIndexProperty, value); }
        }

        public uint PopupClipIndex
        {
            get { return (UInt32)GetValue(PopupClipIndexProperty); }
            set { SetValue(PopupClipIndexProperty, value); }
        }

        public MTime PopupPosition
        {
            // The cast matches the MTime type registered for this property.
            get { return (MTime)GetValue(PopupPositionProperty); }
            set { SetValue(PopupPositionProperty, value); }
        }

        public IImageSource PopupSource
        {
            // This returns null until a source is set or bound.
            get { return (IImageSource)GetValue(PopupSourceProperty); }
            set { SetValue(PopupSourceProperty, value); }
        }

        public PopupThumbnailControl()
        {
            InitializeComponent();
        }
    }
}
