// Stand-in for the host's editor-components utility assembly (X_EditorComponentsUtil): the time
// panel and its items that the timeline media editor and the morphing-transition editor name,
// with only the members they call.
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public enum DurationTypeEnum { Time, MediaFrames }

    public delegate void DurationChangedEventHandler(TimelineItem Element, double TimeChange, double NewDuration, bool SimulateOn);
    public delegate void StartAndDurationChangedEventHandler(TimelineItem Element, double TimeChange, double NewStart, double NewDuration, bool SimulateOn);

    /// <summary>Lays out its items along a time span; tells when one is retimed.</summary>
    public class TimelinePanel : Panel
    {
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.RegisterAttached("StartTime", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        public static readonly DependencyProperty DurationProperty = DependencyProperty.RegisterAttached("Duration", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange));
        public static readonly DependencyProperty DurationTypeProperty = DependencyProperty.RegisterAttached("DurationType", typeof(DurationTypeEnum), typeof(TimelinePanel), new FrameworkPropertyMetadata(DurationTypeEnum.Time, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty VisibleTimespanProperty = DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>The time span shown, from VisibleStartTime on.</summary>
        public double VisibleStartTime { get { return (double)GetValue(VisibleStartTimeProperty); } set { SetValue(VisibleStartTimeProperty, value); } }
        public double VisibleTimespan { get { return (double)GetValue(VisibleTimespanProperty); } set { SetValue(VisibleTimespanProperty, value); } }

        public event DurationChangedEventHandler DurationChangedEvent;
        public event StartAndDurationChangedEventHandler StartAndDurationChangedEvent;

        /// <summary>The time at x on a panel of the given width.</summary>
        public double GetTimeFromX(double x, double width)
        {
            return VisibleStartTime + x / width * VisibleTimespan;
        }

        /// <summary>An item's place: it starts at StartTime and lasts Duration; a MediaFrames item is Duration pixels wide, centred on StartTime.</summary>
        public static void SetStartTime(UIElement element, double value) { element.SetValue(StartTimeProperty, value); }
        public static void SetDuration(UIElement element, double value) { element.SetValue(DurationProperty, value); }
        public static void SetDurationType(UIElement element, DurationTypeEnum value) { element.SetValue(DurationTypeProperty, value); }

        /// <summary>Measures each item; the panel asks for room only when it has no visible span, as its items then fill it.</summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size fill = new Size();
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                fill = new Size(System.Math.Max(fill.Width, child.DesiredSize.Width), System.Math.Max(fill.Height, child.DesiredSize.Height));
            }
            return VisibleTimespan > 0 ? new Size() : fill;
        }

        /// <summary>Places each item by its StartTime and Duration on the visible span; without a span each item fills the panel.</summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double pixelsPerTime = VisibleTimespan > 0 ? finalSize.Width / VisibleTimespan : 0;
            foreach (UIElement child in InternalChildren)
            {
                if (pixelsPerTime == 0)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                double x = ((double)child.GetValue(StartTimeProperty) - VisibleStartTime) * pixelsPerTime;
                double width = (double)child.GetValue(DurationProperty);
                if ((DurationTypeEnum)child.GetValue(DurationTypeProperty) == DurationTypeEnum.MediaFrames)
                    x -= width / 2;
                else
                    width *= pixelsPerTime;
                child.Arrange(new Rect(x, 0, System.Math.Max(0, width), finalSize.Height));
            }
            return finalSize;
        }
    }

    public class TimelineItem : ContentControl
    {
        public bool IsLeftThumbVisible { get; set; }
        public bool IsRightThumbVisible { get; set; }
        public bool AllowMove { get; set; }
        public bool IsHighlighted { get; set; }
    }
}

namespace Braveren.NGStudio.EditorComponents.Util.DrawCanvas
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.Windows.Media;

    public enum ShapeToolType { SelectGraph }

    /// <summary>A tool of the drawing canvas, handed the canvas's mouse events.</summary>
    public class DrawTool
    {
        public virtual void OnMouseUp(DrawingCanvas canvas, MouseButtonEventArgs e) { }
    }

    /// <summary>A shape drawn on the canvas, with numbered handles (1 to HandleCount).</summary>
    public abstract class GraphicsBase
    {
        public bool IsSelected { get; set; }
        public abstract int HandleCount { get; }
        public abstract Point GetHandle(int handleNumber);

        /// <summary>The number of the handle at the point; 0 for none.</summary>
        public abstract int MakeHitTest(Point point);

        public void RefreshDrawing() { }
    }

    /// <summary>A polyline whose points are its handles.</summary>
    public class GraphicsMultiLine : GraphicsBase
    {
        public GraphicsMultiLine(List<Point> points, double width, double height, double lineWidth, Color objectColor, double actualScale)
        {
            PointList = points;
        }

        public List<Point> PointList { get; private set; }

        public override int HandleCount { get { return PointList.Count; } }

        public override Point GetHandle(int handleNumber)
        {
            return PointList[handleNumber - 1];
        }

        public override int MakeHitTest(Point point)
        {
            return PointList.FindIndex(p => (p - point).Length <= 4) + 1;
        }
    }

    /// <summary>A canvas drawing one shape with the chosen tool.</summary>
    public class DrawingCanvas : Canvas
    {
        protected DrawTool[] tools = new DrawTool[] { new DrawTool() };

        public DrawingCanvas()
        {
            MouseUp += DrawingCanvas_MouseUp;
        }

        public ShapeToolType Tool { get; set; }
        public GraphicsBase GraphicsObject { get; set; }
        public double LineWidth { get; set; }
        public Color ObjectColor { get; set; }
        public double ActualScale { get; set; }

        public void Clear()
        {
            GraphicsObject = null;
        }

        protected virtual void DrawingCanvas_MouseUp(object sender, MouseButtonEventArgs e) { }
    }
}
