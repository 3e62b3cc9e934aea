/*
 * Draws a row of filled triangular markers, one for each ClipMarkerItem, with each triangle's base
 * on the bottom edge and its apex on the top edge at the item's X. Changing Fill, Stroke or
 * MarkersPositions, or resizing the control, invalidates the visual, and OnRender then redraws
 * every marker from the current list. The control ignores hit testing and clips to its bounds, so
 * markers near either end are cut off rather than drawn outside the control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
   public struct ClipMarkerItem : IEquatable<ClipMarkerItem>
    {
        public double X;
        public int Color;

        /// <summary>
        /// Value equality over both fields; X is compared exactly, so positions that differ only by
        /// rounding count as different.
        /// </summary>
        public bool Equals(ClipMarkerItem other)
        {
            return X == other.X && Color == other.Color;
        }


    }
    public class ClipMarkerControl : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register("Fill", typeof(Brush), typeof(ClipMarkerControl), new UIPropertyMetadata(Brushes.Yellow, new PropertyChangedCallback(OnChanged)));

        public static readonly DependencyProperty StrokeProperty =
        DependencyProperty.Register("Stroke", typeof(Brush), typeof(ClipMarkerControl), new UIPropertyMetadata(Brushes.Black, new PropertyChangedCallback(OnStrokeChanged)));

        public static readonly DependencyProperty MarkersPositionsProperty =
        DependencyProperty.Register("MarkersPositions", typeof(IList<ClipMarkerItem>), typeof(ClipMarkerControl), new UIPropertyMetadata(null, new PropertyChangedCallback(OnChanged)));

        /// <summary>
        /// Frozen pen of width 0.6, built from Stroke in OnStrokeChanged; it stays null until that
        /// callback has run.
        /// </summary>
        private Pen _StrokePen;

        public ClipMarkerControl()
        {            
            IsHitTestVisible = false;
            ClipToBounds = true;
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Rebuilds and freezes the stroke pen before invalidating, so the next OnRender already
        /// uses the new brush.
        /// </summary>
        private static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipMarkerControl c = d as ClipMarkerControl;
            if (c != null)
            {
                var p = new Pen(c.Stroke, 0.6);
                p.Freeze();
                c._StrokePen = p;
            }
            OnChanged(d, e);
        }

        public IList<ClipMarkerItem> MarkersPositions
        {
            get { return (IList<ClipMarkerItem>)GetValue(MarkersPositionsProperty); }
            set { SetValue(MarkersPositionsProperty, value); }
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipMarkerControl uc = d as ClipMarkerControl;
            uc.InvalidateVisual();
        }
        /// <summary>
        /// Marker size is derived from ActualHeight, so any resize needs a full redraw.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (MarkersPositions == null) return;


            double h = this.ActualHeight;
            // Half the base width of each triangle: for an ActualHeight of 12, h3 is 8, so a
            // marker at X = 100 spans 92 to 108 along the bottom and peaks at (100, 0).
            double h3 = h / 1.5;

            foreach (var pos in MarkersPositions)
            {              

                // Each marker gets its own frozen geometry, and its figure is closed from the apex
                // back to the starting corner.
                StreamGeometry pathGeometry = new StreamGeometry();
                using (StreamGeometryContext sgc = pathGeometry.Open())
                {
                    sgc.BeginFigure(new Point(pos.X - h3, h), true, true);
                    sgc.LineTo(new Point(pos.X + h3, h), true, false);
                    sgc.LineTo(new Point(pos.X, 0), true, true);
                }

                pathGeometry.Freeze();
                dc.DrawGeometry(Fill, _StrokePen, pathGeometry);
            }
        }
    }
}
