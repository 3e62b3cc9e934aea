/*
 * Draws the lack-of-meat zones at the left and right edges of the element, each split into a
 * half-height part inside the transition width and a full-height part beyond it. Any width change
 * or resize invalidates the visual, and OnRender redraws both sides from the four width properties
 * and the brush.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using System.Windows;
  using System.Windows.Media;

  /// <summary>
  /// Identify the lack of meat region.
  /// </summary>
  public class LackofMeatControl : FrameworkElement
  {
    /// <summary>
    /// For the lack of meat region
    /// </summary>
    public static readonly DependencyProperty LackofMeetBrushProperty = DependencyProperty.Register(
      "LackofMeatBrush", typeof(Brush), typeof(LackofMeatControl), new UIPropertyMetadata(Brushes.Red));

    /// <summary>
    /// Widths are measured inward from the element's edges. Every width property redraws the
    /// element through OnChanged.
    /// </summary>
    public static readonly DependencyProperty LeftTransitionWidthProperty = DependencyProperty.Register(
      "LeftTransitionWidth", typeof(double), typeof(LackofMeatControl),
      new UIPropertyMetadata(0.0d, OnChanged));
    public static readonly DependencyProperty LeftLackofMeatWidthProperty = DependencyProperty.Register(
      "LeftLackofMeatWidth", typeof(double), typeof(LackofMeatControl),
      new UIPropertyMetadata(0.0d, OnChanged));
    public static readonly DependencyProperty RightTransitionWidthProperty = DependencyProperty.Register(
      "RightTransitionWidth", typeof(double), typeof(LackofMeatControl),
      new UIPropertyMetadata(0.0d, OnChanged));
    public static readonly DependencyProperty RightLackofMeatWidthProperty = DependencyProperty.Register(
      "RightLackofMeatWidth", typeof(double), typeof(LackofMeatControl),
      new UIPropertyMetadata(0.0d, OnChanged));

    /// <summary>
    /// Initializes a new instance of the <see cref="LackofMeatControl"/> class.
    /// </summary>
    public LackofMeatControl()
    {
      // The element is not hit-test visible, so clicks pass through to the elements beneath it.
      IsHitTestVisible = false;
    }

    /// <summary>
    /// Gets or sets the lack of meat brush
    /// </summary>
    public Brush LackofMeatBrush
    {
      get { return (Brush)GetValue(LackofMeetBrushProperty); }
      set { SetValue(LackofMeetBrushProperty, value); }
    }

    public double LeftTransitionWidth
    {
      get { return (double)GetValue(LeftTransitionWidthProperty); }
      set { SetValue(LeftTransitionWidthProperty, value); }
    }

    public double LeftLackofMeatWidth
    {
      get { return (double)GetValue(LeftLackofMeatWidthProperty); }
      set { SetValue(LeftLackofMeatWidthProperty, value); }
    }

    public double RightTransitionWidth
    {
      get { return (double)GetValue(RightTransitionWidthProperty); }
      set { SetValue(RightTransitionWidthProperty, value); }
    }

    public double RightLackofMeatWidth
    {
      get { return (double)GetValue(RightLackofMeatWidthProperty); }
      set { SetValue(RightLackofMeatWidthProperty, value); }
    }

    /// <summary>
    /// Shared change callback for all four width properties; it only requests a redraw.
    /// </summary>
    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as LackofMeatControl).UpdateVisual();
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);
      UpdateVisual();
    }

    private void UpdateVisual()
    {
      InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);
      // LeftTransitionWidth and LeftLackofMeatWidth
      double centerHeight = ActualHeight / 2;
      double nonTransitionWidth;
      // The part of the left lack-of-meat zone that lies within the transition is drawn in the
      // lower half only. With transition 30 and lack 50, this draws 30 px at half height.
      nonTransitionWidth = System.Math.Min(this.LeftLackofMeatWidth, this.LeftTransitionWidth);
      if (nonTransitionWidth > 0)
      {
        dc.DrawRectangle(this.LackofMeatBrush, null, new Rect(0, centerHeight, nonTransitionWidth, centerHeight));
      }
      // Any lack-of-meat beyond the transition is drawn at full height, starting where the
      // transition ends. In the same example that is 20 px from x = 30.
      if (this.LeftLackofMeatWidth > this.LeftTransitionWidth)
      {
        dc.DrawRectangle(this.LackofMeatBrush, null, new Rect(this.LeftTransitionWidth, 0, this.LeftLackofMeatWidth - this.LeftTransitionWidth, ActualHeight));
      }

      // The right side mirrors the left, measured back from ActualWidth.
      nonTransitionWidth = System.Math.Min(this.RightLackofMeatWidth, this.RightTransitionWidth);
      if (nonTransitionWidth > 0)
      {
        dc.DrawRectangle(this.LackofMeatBrush, null, new Rect(ActualWidth - nonTransitionWidth, centerHeight, nonTransitionWidth, centerHeight));
      }
      if (this.RightLackofMeatWidth > this.RightTransitionWidth)
      {
        // The start x simplifies to ActualWidth - RightLackofMeatWidth, and the rectangle spans
        // the part beyond the right transition.
        dc.DrawRectangle(this.LackofMeatBrush, null, new Rect(ActualWidth - this.RightTransitionWidth - (this.RightLackofMeatWidth - this.RightTransitionWidth), 0,
          this.RightLackofMeatWidth - this.RightTransitionWidth, ActualHeight));
      }
    }
  }
}
