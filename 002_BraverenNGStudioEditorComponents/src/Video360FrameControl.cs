/*
 * Overlay for one eye of a 360-degree frame that draws the eye's centre and radius from the
 * model's Describe and lets the user drag them. Normalised values map to pixels through the
 * content rectangle of the parent's pan-and-zoom calculator: x is left + width * CenterPoint.X, y
 * likewise, and the radius is height * Radius. Two invisible thumbs sit on the centre and the
 * circle's right edge and write changes back through SetParameters. A model PropertyChanged named
 * Update redraws.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using System;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media;
  using Braveren.NGStudio.EditorComponents.Util;

  public class Video360FrameControl : UserControl
  {
    /// <summary>
    /// Defaults to the first eye; no callback or render flag is registered, so changing it does not
    /// redraw by itself.
    /// </summary>
    public static readonly DependencyProperty EyeIndexProperty =
            DependencyProperty.Register("EyeIndex", typeof(int), typeof(Video360FrameControl), new PropertyMetadata(0));

    public int EyeIndex
    {
      get { return (int)GetValue(EyeIndexProperty); }
      set { SetValue(EyeIndexProperty, value); }
    }

    /// <summary>
    /// Keeps _model in step with Model so the handler can be detached from the old model; a value
    /// of another type leaves _model null with nothing subscribed.
    /// </summary>
    private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Microsoft says we must make sure the new value is valid.  I assume that if it can't
      // bind the new value then the property value won't be set, but can't be sure, so just
      // make sure to check that the new value is of our desired type.
      Video360FrameControl control = d as Video360FrameControl;
      if (control == null)
      {
        return;
      }

      if (control._model != null)
      {
        // clean up listener from previous model
        control._model.PropertyChanged -= control.OnModelPropertyChanged;
      }

      control._model = e.NewValue as Video360FrameModel;

      if (control._model != null)
      {
        control._model.PropertyChanged += control.OnModelPropertyChanged;
      }
    }

    private Video360FrameModel _model;

    public Video360FrameModel Model
    {
      get { return (Video360FrameModel)GetValue(ModelProperty); }
      set { SetValue(ModelProperty, value); }
    }

    public static readonly DependencyProperty ModelProperty =
        DependencyProperty.Register("Model", typeof(Video360FrameModel), typeof(Video360FrameControl), new UIPropertyMetadata(OnModelChanged));

    /// <summary>
    /// InvalidateVisual also forces a new layout pass, so the thumbs move with the redrawn circle.
    /// </summary>
    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Update")
      {
        this.InvalidateVisual();
      }
    }

    /// <summary>
    /// The two thumbs are the only visual children, held in vc and exposed through the overrides
    /// below; Opacity 0 hides them while they still take the mouse. FindResource throws if the
    /// style key is not reachable from here at construction.
    /// </summary>
    public Video360FrameControl()
    {
      vc = new VisualCollection(this);

      sizeT = new Thumb();
      sizeT.Cursor = Cursors.SizeWE;
      sizeT.Opacity = 0;
      sizeT.DragStarted += this.DragStarted;
      sizeT.DragDelta += this.SizeThubnailDrag;
      sizeT.DragCompleted += this.DragCompleted;
      sizeT.Style = this.FindResource("Skin_02_360Thumb_Style") as Style;
      vc.Add(sizeT);

      dragT = new Thumb();
      dragT.Cursor = Cursors.SizeAll;
      dragT.Opacity = 0;
      dragT.DragStarted += this.DragStarted;
      dragT.DragDelta += this.DragThubnailDrag;
      dragT.DragCompleted += this.DragCompleted;
      dragT.Style = this.FindResource("Skin_02_360Thumb_Style") as Style;
      vc.Add(dragT);
      
      this.Unloaded += OnUnloaded;
    }

    public void OnUnloaded(object sender, RoutedEventArgs e)
    {
    }

    #region Visual Children

    VisualCollection vc;

    private Thumb dragT;
    private Thumb sizeT;

    protected override int VisualChildrenCount
    {
      get { return vc.Count; }
    }

    protected override Visual GetVisualChild(int index)
    {
      return vc[index];
    }

    #endregion

    #region Drag and Drop thubnails
    /// <summary>
    /// Each thumb is an 8 by 8 square centred on its point.
    /// </summary>
    private double halfSizeWidth = 4;
    /// <summary>
    /// PLast holds the previous drag step's mouse position, so each step adds only the newest
    /// movement.
    /// </summary>
    private Point PStart, PLast;
    private void DragThubnailDrag(object sender, DragDeltaEventArgs e)
    {
      if (Model == null || Model.Describe.EyeCount <= EyeIndex)
      {
        return;
      }
      PanAndZoomCalculator calculator = Model.ParentModel.M_PanZoomModel.PnZCal as PanAndZoomCalculator;
      if (null == calculator) return;

      double w, h;
      w = calculator.ContentRect.Width;
      h = calculator.ContentRect.Height;

      Point p = Mouse.GetPosition(this);
      double x, y;
      // The step is measured from PLast, then divided by the content size: with width 800, 40 px
      // to the right adds 0.05 to X. Each coordinate is clamped to 0..1.
      x = p.X - PLast.X;
      y = p.Y - PLast.Y;

      FrameControlDescribe_360 des = Model.Describe;
      des.CenterPoint[EyeIndex] = new Point(des.CenterPoint[EyeIndex].X + x / w, des.CenterPoint[EyeIndex].Y + y / h);
      if (des.CenterPoint[EyeIndex].X < 0)
        des.CenterPoint[EyeIndex].X = 0;
      else if (des.CenterPoint[EyeIndex].X > 1)
        des.CenterPoint[EyeIndex].X = 1;
      if (des.CenterPoint[EyeIndex].Y < 0)
        des.CenterPoint[EyeIndex].Y = 0;
      else if (des.CenterPoint[EyeIndex].Y > 1)
        des.CenterPoint[EyeIndex].Y = 1;
      Model.SetParameters(des, true);
      PLast = p;
    }

    private void SizeThubnailDrag(object sender, DragDeltaEventArgs e)
    {
      if (Model == null || Model.Describe.EyeCount <= EyeIndex)
      {
        return;
      }
      PanAndZoomCalculator calculator = Model.ParentModel.M_PanZoomModel.PnZCal as PanAndZoomCalculator;
      if (null == calculator) return;
      Point p = Mouse.GetPosition(this);
      FrameControlDescribe_360 des = Model.Describe;
      double top, left, width, height;
      top = calculator.ContentRect.Top;
      left = calculator.ContentRect.Left;
      width = calculator.ContentRect.Width;
      height = calculator.ContentRect.Height;
      Point PT = new Point(left + width * Model.Describe.CenterPoint[EyeIndex].X, top + height * Model.Describe.CenterPoint[EyeIndex].Y);
      // The radius is the mouse's distance from the centre over the content height, at least one
      // pixel's worth and at most 1. Example: height 400 and 100 px away give 0.25; on the centre
      // it is 1/400.
      double dis = Math.Pow((p.X - PT.X), 2) + Math.Pow((p.Y - PT.Y), 2);
      double rY = Math.Sqrt(dis);
      des.Radius = Math.Max(rY / height, 1.0 / height);
      if (des.Radius > 1)
        des.Radius = 1;
      else if (des.Radius < 0)
        des.Radius = 0;
      Model.SetParameters(des, true);
    }
    /// <summary>
    /// Both positions restart at the press point, and Dragging stays true until DragCompleted, for
    /// either thumb.
    /// </summary>
    private void DragStarted(object sender, DragStartedEventArgs e)
    {
      PStart = Mouse.GetPosition(this);
      PLast = PStart;
      if (null != _model)
      {
        _model.Dragging = true;
      }
    }

    private void DragCompleted(object sender, DragCompletedEventArgs e)
    {
      if (null != _model)
      {
        _model.Dragging = false;
      }
    }

    #endregion

    #region Arrange and draw center point, radius

    protected override Size ArrangeOverride(Size finalSize)
    {
      if (Model == null || Model.Describe.EyeCount <= EyeIndex)
      {
        return finalSize;
      }
      PanAndZoomCalculator calculator = Model.ParentModel.M_PanZoomModel.PnZCal as PanAndZoomCalculator;
      if (null == calculator) return finalSize;
      double top, left, width, height;
      top = calculator.ContentRect.Top;
      left = calculator.ContentRect.Left;
      width = calculator.ContentRect.Width;
      height = calculator.ContentRect.Height;
      // Thumbs are not arranged when the content is smaller than a thumb or the radius is under 4
      // px.
      if (width < 2 * halfSizeWidth || height < 2 * halfSizeWidth)
      {
        return finalSize;
      }
      Point PT = new Point(left + width * Model.Describe.CenterPoint[EyeIndex].X,
                           top + height * Model.Describe.CenterPoint[EyeIndex].Y);
      double r = height * Model.Describe.Radius;
      if (r - halfSizeWidth < 0 || r + halfSizeWidth < 0)
      {
        return finalSize;
      }
      dragT.Arrange(new Rect(PT.X - halfSizeWidth,
                              PT.Y - halfSizeWidth,
                              halfSizeWidth * 2.0,
                              halfSizeWidth * 2.0));
      // The size thumb sits where OnRender ends the dotted radius line.
      sizeT.Arrange(new Rect(PT.X + r - halfSizeWidth,
                              PT.Y - halfSizeWidth,
                              halfSizeWidth * 2.0,
                              halfSizeWidth * 2.0));

      return finalSize;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      if (Model == null || Model.Describe.EyeCount <= EyeIndex)
      {
        return;
      }
      PanAndZoomCalculator calculator = Model.ParentModel.M_PanZoomModel.PnZCal as PanAndZoomCalculator;
      if (null == calculator) return;
      double top, left, width, height;
      top = calculator.ContentRect.Top;
      left = calculator.ContentRect.Left;
      width = calculator.ContentRect.Width;
      height = calculator.ContentRect.Height;
      Point PT = new Point(left + width * Model.Describe.CenterPoint[EyeIndex].X,
                           top + height * Model.Describe.CenterPoint[EyeIndex].Y);

      // Unlike ArrangeOverride, this draws even for a tiny content rectangle or radius, all in
      // Foreground.
      double r = height * Model.Describe.Radius;
      Brush fc = this.Foreground;
      Pen centerPen = new Pen(fc, 1);
      Pen R_Pen = new Pen(fc, 1);
      centerPen.DashStyle = DashStyles.Dash;
      R_Pen.DashStyle = DashStyles.Dot;
      Point R_PT = new Point(PT.X + r, PT.Y);
      drawingContext.DrawEllipse(fc, null, PT, 2, 2);
      drawingContext.DrawEllipse(fc, null, R_PT, 2, 2);
      drawingContext.DrawLine(R_Pen, PT, R_PT);
      drawingContext.DrawEllipse(null, centerPen, PT, r, r);
    }

    #endregion

    #region Mouse Events

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
    }



    #endregion
  }
}
