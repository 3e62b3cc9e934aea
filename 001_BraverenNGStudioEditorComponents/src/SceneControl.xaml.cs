/*
 * Lays out a scene item as a row inside a border: a square left picture, a square right picture
 * and a middle element between them, with back, front and floating layers stretched over the whole
 * area. Measuring fits the parts in the order left, right, middle. Any part that does not fit is
 * hidden together with every part after it. The chosen sizes are kept in fields for
 * ArrangeOverride. A click on the visibility button toggles the hidden state of the bound
 * ScenesListItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using System;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
  public partial class SceneControl : SceneControlBase
  {
    /// <summary>
    /// Inset on every side, so 2 takes 4 off each dimension when measuring.
    /// </summary>
    private double dBorder = 2;
    private Size _ucLeftSize;
    private Size _ucRightSize;
    private Size _ucMiddleSize;
    /// <summary>
    /// Extra left offset: it is subtracted from the measured width and added to the left picture's
    /// X.
    /// </summary>
    private double dOffsetWidth;

    public SceneControl()
    {
      InitializeComponent();
    }


    private void visStateButton_Click(object sender, RoutedEventArgs e)
    {
      if ((DataContext != null) && (DataContext is ScenesListItem))
      {
          ScenesListItem lScene = (DataContext as ScenesListItem);
          // Passing the negation makes each click flip the scene between hidden and shown.
          lScene.SetNewIsHidden(!lScene.IsHidden);
      }
    }

    protected override Size MeasureOverride(Size _availableSize)
    {

      _ucLeftSize = new Size(0, 0);
      _ucRightSize = new Size(0, 0);
      _ucMiddleSize = new Size(0, 0);

      // All three parts start hidden at zero size and are shown only once they fit, so a part that
      // fails keeps a zero width.
      ucLeft.Visibility = Visibility.Hidden;
      ucRight.Visibility = Visibility.Hidden;
      ucMiddle.Visibility = Visibility.Hidden;

      // Example: available 200 x 40 with offset 0 gives 196 x 36; Math.Max keeps tiny sizes from
      // going negative.
      Size constrSize = new Size(
        Math.Max(0, _availableSize.Width - ((dBorder * 2) + dOffsetWidth)),
        Math.Max(0, _availableSize.Height - (dBorder * 2))
        );

      ucLeft.Measure(new Size(constrSize.Height, constrSize.Height));    // Left Picture itself is square (so width=height)
      // A zero desired size falls back to the constraint height, so an empty picture still
      // reserves a square slot.
      Size lSizeLeft = new Size(
          ucLeft.DesiredSize.Width == 0 ? constrSize.Height : ucLeft.DesiredSize.Width,
          ucLeft.DesiredSize.Height == 0 ? constrSize.Height : ucLeft.DesiredSize.Height
        );

      // An infinite width, as in an unbounded panel, always counts as fitting.
      if (double.IsInfinity(constrSize.Width) || (lSizeLeft.Width <= constrSize.Width))
      {
        _ucLeftSize = lSizeLeft;
        ucLeft.Visibility = Visibility.Visible;

        ucRight.Measure(new Size(constrSize.Height, constrSize.Height));   // Right Picture itself is square (so width=height)
        Size lSizeRight = new Size(
          ucRight.DesiredSize.Width == 0 ? constrSize.Height : ucRight.DesiredSize.Width,
          ucRight.DesiredSize.Height == 0 ? constrSize.Height : ucRight.DesiredSize.Height
        );

        // The right picture must fit in what the left one leaves: 196 wide minus a 36 left picture
        // allows up to 160.
        if (double.IsInfinity(constrSize.Width) || (lSizeRight.Width <= (constrSize.Width - _ucLeftSize.Width)))
        {
          _ucRightSize = lSizeRight;
          ucRight.Visibility = Visibility.Visible;

          // Measure the Middle element with infinite width so its size is the size it wants so we can trim it to be only what it's wanted
          //   (instead of just getting all the left over space)
          ucMiddle.Measure(new Size(double.PositiveInfinity, constrSize.Height));
          // Continuing the example, 196 - (36 + 36) = 124; a middle wanting 150 stays hidden,
          // while one wanting 80 is given all 124.
          double lWidth = constrSize.Width - (_ucLeftSize.Width + _ucRightSize.Width);
          if (double.IsInfinity(lWidth) || (ucMiddle.DesiredSize.Width <= lWidth))
          {
            // With a finite width, the middle takes the whole remainder rather than its desired
            // width, so it fills the gap up to the right picture.
            _ucMiddleSize = new Size(double.IsInfinity(lWidth) ? ucMiddle.DesiredSize.Width : lWidth, constrSize.Height);
            ucMiddle.Visibility = Visibility.Visible;
          }
        }
      }

      // The overlay layers are measured against the full size, not the inset, and add nothing to
      // the returned width.
      ucBack.Measure(_availableSize);
      ucFront.Measure(_availableSize);
      ucFloating.Measure(_availableSize);

      // The desired width sums only the visible parts, because hidden ones stay at 0, and it
      // leaves out the border and offset.
      return new Size(_ucLeftSize.Width + _ucRightSize.Width + _ucMiddleSize.Width, _availableSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      // The left picture starts after the border and offset. The right picture is pinned to
      // finalSize's right edge, so any extra width opens between the middle and right parts.
      Rect rLeft = new Rect(dBorder + dOffsetWidth, dBorder, _ucLeftSize.Width, _ucLeftSize.Height);
      ucLeft.Arrange(rLeft);
      Rect rRight = new Rect(
          finalSize.Width - dBorder - _ucRightSize.Width,
          dBorder,
          _ucRightSize.Width, _ucRightSize.Height
        );
      ucRight.Arrange(rRight);

      Rect rMid = new Rect(
          rLeft.X + rLeft.Width,
          dBorder,
          _ucMiddleSize.Width, _ucMiddleSize.Height
        );
      ucMiddle.Arrange(rMid);

      // The overlays cover the whole final rectangle and ignore the border.
      ucBack.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
      ucFront.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
      ucFloating.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

      return finalSize;
    }


  }
}
