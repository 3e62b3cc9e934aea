/*
 * Shows and edits an on-canvas frame for a mask panel asset's size, position and rotation at one
 * time position. RefreshPipInfo stores the sequence, source, operator properties and position,
 * then RefreshPipRectParam turns interpolated property values into a canvas-space rectangle
 * (_PipRectParam), and RefreshPoint places eight resize handles and a rotate handle around it for
 * Draw. The mouse handlers share _Handle, _MouseDownPoint and _isMouseDown. A press picks a handle
 * and captures the mouse, each move reshapes a fresh copy of _PipRectParam through MoveHandleTo,
 * and the release converts the last valid copy back into property percentages through the parent
 * canvas. _isValid gates drawing and all mouse handling.
 */
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Owned by a MaskPanelAssetPipCanvas, which supplies the canvas size, link mode, mouse capture
    /// and cursor, and receives the edited values.
    /// </summary>
    public class MaskPanelAssetPipItem
    {
        /// <summary>
        /// Pen thickness for the frame, the rotate stem and the handle outlines.
        /// </summary>
        private const int LineWidth = 2;
        /// <summary>
        /// Radius of each drawn handle circle and half the side of its square hit area in
        /// GetHandle.
        /// </summary>
        private const double PointRadius = 5.0;
        /// <summary>
        /// Distance the rotate handle sits beyond the top edge, measured in the frame's own
        /// unrotated axes so it turns with the frame.
        /// </summary>
        private const double RotateHandleLength = 20.0;
        
        private MaskPanelAssetPipCanvas _parentCanvas;
        private ISequence _sequence;
        private IMaskPanelSource _source;
        private IOperatorProperty _assetIOP;
        private IOperatorProperty _linkGroupIOP;
        private IOperatorProperty _linkShapeIOP;
        /// <summary>
        /// Time position passed to every InterpolatePositions call; replaced on each RefreshPipInfo
        /// call with arguments.
        /// </summary>
        private double _position = Double.MinValue;
        
        /// <summary>
        /// Result of hit testing: None means nothing was hit, Move means the pointer is inside the
        /// frame but on no handle.
        /// </summary>
        private enum PipItemHandle
        {
            None,
            Rotate,
            TopLeft,
            TopCenter,
            TopRight,
            RightCenter,
            BottomRight,
            BottomCenter,
            BottomLeft,
            LeftCenter,
            Move
        }
        
        /// <summary>
        /// Opaque blue, used both as the stroke brush and as the fill of the handle circles.
        /// </summary>
        private readonly SolidColorBrush LineColorBrush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));

        /// <summary>
        /// True only after both refresh steps succeed; cleared at the start of every refresh so a
        /// failed refresh hides the frame and disables editing.
        /// </summary>
        private bool _isValid;
        
        /// <summary>
        /// Adds a rotation in degrees to the base rectangle data. OrigionWidth and OrigionHeight
        /// hold the on-canvas size of the clip area at 100 percent, and they are the reference for
        /// size percentages and validity.
        /// </summary>
        private class MaskPanelAssetPipRectParam : PipRectParam
        {
            public double RotateDegree;

            public MaskPanelAssetPipRectParam()
                : base()
            {
            }

            /// <summary>
            /// Builds the scratch copy that a drag edits, so the baseline _PipRectParam is never
            /// changed while the mouse moves.
            /// </summary>
            public MaskPanelAssetPipRectParam(MaskPanelAssetPipRectParam other)
                : base(other)
            {
                RotateDegree = other.RotateDegree;
            }

            /// <summary>
            /// Used to reject drag results. A candidate that fails is dropped and the last valid
            /// shape stays in place.
            /// </summary>
            public bool IsValid()
            {
                if (Width <= 0 || Height <= 0 || OrigionWidth <= 0 || OrigionHeight <= 0 || CenterPoint == null)
                {
                    return false;
                }

                // Size must stay between 0.1 and 200 percent of the reference. For example, with
                // OrigionWidth 400, a Width of 900 gives 225 and is rejected.
                double widthPercent = Width / OrigionWidth * 100;
                double heightPercent = Height / OrigionHeight * 100;
                if (widthPercent < 0.1 || heightPercent < 0.1 || widthPercent > 200 || heightPercent > 200)
                {
                    return false;
                }

                // Distance of the center from the point (OrigionWidth / 2, OrigionHeight / 2), as
                // a multiple of the reference size rather than a percent. With OrigionWidth 400
                // and CenterPoint.X 1100, (1100 - 200) / 400 = 2.25, which exceeds 2 and is
                // rejected.
                double centerXPercent = Math.Abs((CenterPoint.X - OrigionWidth / 2) / OrigionWidth);
                double centerYPercent = Math.Abs((CenterPoint.Y - OrigionHeight / 2) / OrigionHeight);
                if (centerXPercent > 2 || centerYPercent > 2)
                {
                    return false;
                }

                return true;
            }
        }
        
        /// <summary>
        /// Baseline rectangle computed from the properties; every drag step starts again from a
        /// copy of it.
        /// </summary>
        private MaskPanelAssetPipRectParam _PipRectParam;
        /// <summary>
        /// Last valid candidate of the current drag. It is null from mouse down until a move or
        /// release yields a valid shape, and only a non-null value is written back on release.
        /// </summary>
        private MaskPanelAssetPipRectParam _ModifiedPipRectParam;
        /// <summary>
        /// Canvas positions of the handles, recomputed by RefreshPoint from the baseline or, during
        /// a drag, from the latest valid candidate.
        /// </summary>
        private Point _LeftTopPt;
        private Point _CenterTopPt;
        private Point _RightTopPt;
        private Point _RightCenterPt;
        private Point _RightBottomPt;
        private Point _CenterBottomPt;
        private Point _LeftBottomPt;
        private Point _LeftCenterPt;
        private Point _RotatePt;
        /// <summary>
        /// Five values: reference width, reference height, X offset, Y offset and link rotation in
        /// degrees. RefreshPipRectParam rebuilds it and OnMouseUp reads it to invert the mapping;
        /// it is empty after a failed refresh.
        /// </summary>
        private List<double> _linkData = new List<double>();
        /// <summary>
        /// Handle chosen at mouse down and used for every move and for the release of that drag.
        /// </summary>
        private PipItemHandle _Handle;

        /// <summary>
        /// Canvas point of the press; a Move drag shifts the center by the total distance from
        /// here.
        /// </summary>
        protected Point _MouseDownPoint = new Point();
        /// <summary>
        /// True between a press that hit a handle and the matching left-button release.
        /// </summary>
        private bool _isMouseDown;
        
        public MaskPanelAssetPipItem(MaskPanelAssetPipCanvas canvas)
        {
            _parentCanvas = canvas;
        }

        /// <summary>
        /// Draws the four edges and the stem up to the rotate handle, then a filled circle on each
        /// of the nine handle points, using whatever RefreshPoint last stored.
        /// </summary>
        public void Draw(DrawingContext dc)
        {
            if (!_isValid || dc == null)
            {
                return;
            }

            Pen pen = new Pen(LineColorBrush, LineWidth);
            dc.DrawLine(pen, _LeftTopPt, _RightTopPt);
            dc.DrawLine(pen, _LeftTopPt, _LeftBottomPt);
            dc.DrawLine(pen, _LeftBottomPt, _RightBottomPt);
            dc.DrawLine(pen, _RightBottomPt, _RightTopPt);
            dc.DrawLine(pen, _CenterTopPt, _RotatePt);

            dc.DrawEllipse(LineColorBrush, pen, _LeftTopPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _CenterTopPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _RightTopPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _RightCenterPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _RightBottomPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _CenterBottomPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _LeftBottomPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _LeftCenterPt, PointRadius, PointRadius);
            dc.DrawEllipse(LineColorBrush, pen, _RotatePt, PointRadius, PointRadius);
        }

        /// <summary>
        /// Rebuilds _PipRectParam and _linkData from the clip and sequence resolutions, the canvas
        /// size and the interpolated asset and link properties. Returns false on any missing input,
        /// zero resolution or unsupported link mode, and _PipRectParam is not replaced in those
        /// cases.
        /// </summary>
        private bool RefreshPipRectParam()
        {
            // Cleared first so that no link data from an earlier refresh survives a failure below.
            _linkData.Clear();
            if (_sequence == null || _source == null || _assetIOP == null)
            {
                return false;
            }

            IBaseClip clip = _source.GetClip();
            if (clip == null)
            {
                return false;
            }
            

            if (_parentCanvas == null)
            {
                return false;
            }

            double clipWidth = 0;
            double clipHeight = 0;
            if (!SequenceHelper.GetResolutionWidthAndHeight(clip.As<IResolution>(), ref clipWidth, ref clipHeight))
            {
                return false;
            }

            if (clipWidth == 0 || clipHeight == 0)
            {
                return false;
            }

            double sequenceWidth = 0;
            double sequenceHeight = 0;
            if (!SequenceHelper.GetResolutionWidthAndHeight(_sequence.As<IResolution>(), ref sequenceWidth, ref sequenceHeight))
            {
                return false;
            }

            if (sequenceWidth == 0 || sequenceHeight == 0)
            {
                return false;
            }

            // A sequence height of 480 is taken as 486 in the fit that follows.
            if (sequenceHeight == 480)
            {
                sequenceHeight = 486;
            }

            // Fits the clip into the sequence with the smaller of the two ratios, keeping its
            // aspect ratio. A 720x480 clip in a 1920x1080 sequence gives 2.667 and 2.25, so both
            // become 2.25.
            double ratioWidth = sequenceWidth / clipWidth;
            double ratioHeight = sequenceHeight / clipHeight;
            if (ratioWidth > ratioHeight)
            {
                ratioWidth = ratioHeight;
            }
            else
            {
                ratioHeight = ratioWidth;
            }

            // Rounds the fitted pixel size to an even number and turns it back into a ratio. For
            // example, 720 * 2.25 = 1620 stays 1620, while a fitted 1621.4 would become
            // floor(1622.4 / 2) * 2 = 1622.
            ratioWidth = Math.Floor((ratioWidth * clipWidth + 1) / 2) * 2 / clipWidth;
            ratioHeight = Math.Floor((ratioHeight * clipHeight + 1) / 2) * 2 / clipHeight;

            // Fraction of the sequence frame that the fitted clip covers; in the 720x480 example
            // this is 1620 / 1920 = 0.84375 wide and 1 high.
            double widthScale = ratioWidth * clipWidth / sequenceWidth;
            double heightScale = ratioHeight * clipHeight / sequenceHeight;

            double cWidth = _parentCanvas.Width;
            double cHeight = _parentCanvas.Height;
            // On-canvas size of the clip area at 100 percent, which sizeX and sizeY scale below.
            double mWidth = _parentCanvas.Width * widthScale;
            double mHeight = _parentCanvas.Height * heightScale;
            double sizeX = _assetIOP.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_SizeX, _position, 100);
            double sizeY = _assetIOP.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_sizeY, _position, 100);
            double posX = _assetIOP.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PositionX, _position, 0);
            // Y is negated because canvas Y grows downward; the same flip is undone in OnMouseUp.
            double posY = -_assetIOP.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PositionY, _position, 0);
            double rotate = _assetIOP.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_Rotate, _position, 0);

            int linkMode = _parentCanvas.GetLinkMode();
            _PipRectParam = new MaskPanelAssetPipRectParam();
            _PipRectParam.OrigionWidth = mWidth;
            _PipRectParam.OrigionHeight = mHeight;
            _PipRectParam.Width = mWidth * sizeX / 100;
            _PipRectParam.Height = mHeight * sizeY / 100;

            // Link mode -1 uses the whole canvas as reference, with no offset and no rotation.
            if (linkMode == -1)
            {//no link
                _linkData.Add(cWidth);
                _linkData.Add(cHeight);
                _linkData.Add(0);
                _linkData.Add(0);
                _linkData.Add(0);
            }
            else if (linkMode == 0 && _linkGroupIOP != null)
            {//link to mask
                // Link mode 0 keeps the canvas as reference but shifts the origin by the group
                // position, given as a percent of the canvas size.
                double gposX = _linkGroupIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, _position, 0);
                double gposY = -_linkGroupIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, _position, 0);
                double offsetX = 0;
                double offsetY = 0;
                offsetX += cWidth * gposX / 100;
                offsetY += cHeight * gposY / 100;
                _linkData.Add(cWidth);
                _linkData.Add(cHeight);
                _linkData.Add(offsetX);
                _linkData.Add(offsetY);
                _linkData.Add(0);
            }
            else if (linkMode > 0 && _linkGroupIOP != null && _linkShapeIOP != null)
            {//link to shape
                // A positive link mode adds the group and shape positions as offsets, uses the
                // shape size as reference dimensions and inherits the shape rotation.
                double offsetX = 0;
                double offsetY = 0;
                double gposX = _linkGroupIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, _position, 0) / 100;
                double gposY = -_linkGroupIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, _position, 0) / 100;
                offsetX += cWidth * gposX;
                offsetY += cHeight * gposY;
                double sposX = _linkShapeIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, _position, 0) / 100;
                double sposY = -_linkShapeIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, _position, 0) / 100;
                offsetX += cWidth * sposX;
                offsetY += cHeight * sposY;
                double linkWidth = cWidth * _linkShapeIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_SizeXID, _position, 100) / 100;
                double linkHeight = cHeight * _linkShapeIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_SizeYID, _position, 100) / 100;
                double linkRotate = _linkShapeIOP.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_RotateID, _position, 0);
                _linkData.Add(linkWidth);
                _linkData.Add(linkHeight);
                _linkData.Add(offsetX);
                _linkData.Add(offsetY);
                _linkData.Add(linkRotate);
            }
            else
            {
                // Any other combination, such as mode 0 without a group property or a positive
                // mode without a shape property, leaves the item invalid.
                return false;
            }

            // Position percentages are applied to the reference size and turned by the link
            // rotation. With no link, a canvas of 800x450, a posX of 10 and a property Y of 20,
            // this gives (80, -90), so the center lands at (480, 135).
            Point posPoint = new Point(_linkData[0] * posX / 100, _linkData[1] * posY / 100);
            double linkRotateRad = _linkData[4] / 180 * Math.PI;
            posPoint = SequenceHelper.RotationPoint(posPoint, -linkRotateRad);
            posX = posPoint.X;
            posY = posPoint.Y;
            // Width and Height above use mWidth and mHeight, not the link reference size; only
            // position and rotation follow the link.
            _PipRectParam.CenterPoint = new Point(cWidth / 2 + posX + _linkData[2], cHeight / 2 + posY + _linkData[3]);
            _PipRectParam.RotateDegree = rotate + _linkData[4];

            return true;            
        }

        /// <summary>
        /// Places the nine handles from a rectangle's size, center and rotation; returns false only
        /// for a null rectangle.
        /// </summary>
        private bool RefreshPoint(MaskPanelAssetPipRectParam pipRectParam)
        {
            if (pipRectParam == null)
            {
                return false;
            }

            // Each handle is defined in the frame's unrotated axes with the origin at its center,
            // then rotated and moved onto the canvas by ConvertPoint.
            _LeftTopPt = ConvertPoint(new Point(-pipRectParam.Width / 2, -pipRectParam.Height / 2), pipRectParam);
            _CenterTopPt = ConvertPoint(new Point(0, -pipRectParam.Height / 2), pipRectParam);
            _RightTopPt = ConvertPoint(new Point(pipRectParam.Width / 2, -pipRectParam.Height / 2), pipRectParam);
            _RightCenterPt = ConvertPoint(new Point(pipRectParam.Width / 2, 0), pipRectParam);
            _RightBottomPt = ConvertPoint(new Point(pipRectParam.Width / 2, pipRectParam.Height / 2), pipRectParam);
            _CenterBottomPt = ConvertPoint(new Point(0, pipRectParam.Height / 2), pipRectParam);
            _LeftBottomPt = ConvertPoint(new Point(-pipRectParam.Width / 2, pipRectParam.Height / 2), pipRectParam);
            _LeftCenterPt = ConvertPoint(new Point(-pipRectParam.Width / 2, 0), pipRectParam);
            // The rotate handle sits above the top center, so it lies on the stem that Draw draws
            // from _CenterTopPt.
            _RotatePt = ConvertPoint(new Point(0, -pipRectParam.Height / 2 - RotateHandleLength), pipRectParam);

            return true;
        }

        /// <summary>
        /// Stores the full editing context, then recomputes the frame; the stored values are reused
        /// by the parameterless overload.
        /// </summary>
        public void RefreshPipInfo(ISequence sequence, IMaskPanelSource source, IOperatorProperty assetIOP, IOperatorProperty linkGroupIOP, IOperatorProperty linkShapeIOP, double position)
        {
            _sequence = sequence;
            _source = source;
            _assetIOP = assetIOP;
            _linkGroupIOP = linkGroupIOP;
            _linkShapeIOP = linkShapeIOP;
            _position = position;
            RefreshPipInfo();
        }

        public void RefreshPipInfo()
        {
            // Reset before recomputing so that Draw and the mouse handlers ignore the item unless
            // both steps below succeed.
            _isValid = false;
            
            if (!RefreshPipRectParam())
            {
                return;
            }

            if (!RefreshPoint(_PipRectParam))
            {
                return;
            }
            
            _isValid = true;
        }

        #region Mouse
        /// <summary>
        /// Starts a drag only for an unhandled press on a hit handle while no drag is running and
        /// the frame is valid.
        /// </summary>
        public void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (_isMouseDown)
            {
                return;
            }
            
            if (!_isValid)
            {
                return;
            }

            Point point = e.GetPosition(_parentCanvas);
            _Handle = GetHandle(point);
            // A miss leaves the event unhandled, so the canvas or other items can still react to
            // it.
            if (_Handle == PipItemHandle.None)
            {
                return;
            }
            
            _MouseDownPoint = point;
            // Cleared so that a release with no valid intermediate shape writes nothing back.
            _ModifiedPipRectParam = null;
            // Capture keeps move and up events arriving at the canvas while the pointer leaves it
            // during the drag.
            _parentCanvas.CaptureMouse();
            _isMouseDown = true;
            e.Handled = true;
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (!_isValid)
            {
                return;
            }

            Point point = e.GetPosition(_parentCanvas);
            // Without a drag and with the button up, only the cursor changes to match the handle
            // under the pointer.
            if (!_isMouseDown && e.LeftButton == MouseButtonState.Released)
            {
                PipItemHandle handle = GetHandle(point);
                _parentCanvas.Cursor = GetCursor(handle);
            }
            else if (_isMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                // Each move starts from a new copy of the baseline, not from the previous
                // candidate, so handle edits are measured from the state at drag start and a Move
                // delta is not applied twice.
                MaskPanelAssetPipRectParam tempPipRectParam = new MaskPanelAssetPipRectParam(_PipRectParam);
                MoveHandleTo(_Handle, point, tempPipRectParam);
                // An invalid shape is skipped, and the handles keep showing the last valid one.
                if (tempPipRectParam.IsValid())
                {
                    _ModifiedPipRectParam = tempPipRectParam;
                    RefreshPoint(_ModifiedPipRectParam);
                }
            }
            else
            {
                // Other button and drag combinations are left unhandled, for example a drag whose
                // left button is already released, which OnMouseUp finishes.
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Ends a drag: applies the release point once more, writes the resulting shape back
        /// through the canvas when one is valid, then releases capture.
        /// </summary>
        public void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (!_isValid)
            {
                return;
            }

            // A release while the left button still reads as pressed, such as another button going
            // up, does not end the drag.
            if (!_isMouseDown || e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            Point point = e.GetPosition(_parentCanvas);
            MaskPanelAssetPipRectParam tempPipRectParam = new MaskPanelAssetPipRectParam(_PipRectParam);
            MoveHandleTo(_Handle, point, tempPipRectParam);
            if (tempPipRectParam.IsValid())
            {
                _ModifiedPipRectParam = tempPipRectParam;
            }

            // _ModifiedPipRectParam holds the last valid rect of this drag, or null when this
            // drag produced nothing valid.
            if (_ModifiedPipRectParam != null)
            {
                double canvasWidth = _parentCanvas.Width;
                double canvasHeight = _parentCanvas.Height;

                // Size goes back to a percent of the 100-percent clip area; a Width of 300 over an
                // OrigionWidth of 400 gives 75.
                double sizeX = _ModifiedPipRectParam.Width / _ModifiedPipRectParam.OrigionWidth * 100;
                double sizeY = _ModifiedPipRectParam.Height / _ModifiedPipRectParam.OrigionHeight * 100;

                // Reverses RefreshPipRectParam step by step: it removes the canvas center and link
                // offset, flips Y back, applies the link rotation, and then divides by the
                // reference size to get percentages.
                double posX = _ModifiedPipRectParam.CenterPoint.X - canvasWidth / 2 - _linkData[2];
                double posY = -(_ModifiedPipRectParam.CenterPoint.Y - canvasHeight / 2 - _linkData[3]);
                Point posPoint = new Point(posX, posY);
                double linkRotateRad = _linkData[4] / 180 * Math.PI;
                posPoint = SequenceHelper.RotationPoint(posPoint, -linkRotateRad);
                posX = posPoint.X / _linkData[0] * 100;
                posY = posPoint.Y / _linkData[1] * 100;

                // Only the asset's own rotation is stored, so the inherited link rotation is
                // subtracted.
                double rotate = _ModifiedPipRectParam.RotateDegree - _linkData[4];
                _parentCanvas.SetPanelAssetProperty(sizeX, sizeY, posX, posY, rotate);
            }

            // Runs even when nothing valid was produced, so the drag always ends and capture is
            // always released.
            _parentCanvas.ReleaseMouseCapture();
            _isMouseDown = false;
            e.Handled = true;
        }
        #endregion

        #region Private
        /// <summary>
        /// Square hit area of side 2 * PointRadius centered on a handle, aligned to the canvas axes
        /// even when the frame is rotated.
        /// </summary>
        private Rect GetHandleRectangle(Point handlePoint)
        {
            return new Rect(handlePoint.X - PointRadius, handlePoint.Y - PointRadius, PointRadius * 2, PointRadius * 2);
        }

        /// <summary>
        /// The first match wins, in the order of corners and edge midpoints, then the rotate
        /// handle, then the frame body. Handles therefore take priority over Move where they
        /// overlap the frame.
        /// </summary>
        private PipItemHandle GetHandle(Point point)
        {
            Rect rc;

            rc = GetHandleRectangle(_LeftTopPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.TopLeft;
            }

            rc = GetHandleRectangle(_CenterTopPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.TopCenter;
            }

            rc = GetHandleRectangle(_RightTopPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.TopRight;
            }
            
            rc = GetHandleRectangle(_RightCenterPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.RightCenter;
            }

            rc = GetHandleRectangle(_RightBottomPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.BottomRight;
            }

            rc = GetHandleRectangle(_CenterBottomPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.BottomCenter;
            }

            rc = GetHandleRectangle(_LeftBottomPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.BottomLeft;
            }

            rc = GetHandleRectangle(_LeftCenterPt);
            if (rc.Contains(point))
            {
                return PipItemHandle.LeftCenter;
            }

            rc = GetHandleRectangle(_RotatePt);
            if (rc.Contains(point))
            {
                return PipItemHandle.Rotate;
            }

            // Corners are listed in order around the frame, so the tested area is the rotated
            // rectangle and not its axis-aligned bounds.
            List<Point> list = new List<Point>()
            {
                _LeftTopPt,
                _RightTopPt,
                _RightBottomPt,
                _LeftBottomPt
            };
            if (GraphicsHelper.Containsfunc(list, point))
            {
                return PipItemHandle.Move;
            }
            
            return PipItemHandle.None;
        }

        /// <summary>
        /// Picks the hover cursor. Opposite handles share a base angle (0 for horizontal, 90 for
        /// vertical, 45 and 135 for the diagonals), which is then turned by the frame rotation.
        /// </summary>
        private Cursor GetCursor(PipItemHandle handle)
        {
            double baseDegree = 0;
            switch (handle)
            {
                case PipItemHandle.TopLeft:
                    baseDegree = 45;
                    break;
                case PipItemHandle.TopCenter:
                    baseDegree = 90;
                    break;
                case PipItemHandle.TopRight:
                    baseDegree = 135;
                    break;
                case PipItemHandle.RightCenter:
                    baseDegree = 0;
                    break;
                case PipItemHandle.BottomRight:
                    baseDegree = 45;
                    break;
                case PipItemHandle.BottomCenter:
                    baseDegree = 90;
                    break;
                case PipItemHandle.BottomLeft:
                    baseDegree = 135;
                    break;
                case PipItemHandle.LeftCenter:
                    baseDegree = 0;
                    break;
                case PipItemHandle.Move:
                    return Cursors.SizeAll;
                case PipItemHandle.Rotate:
                    // The rotate cursor comes from an application resource named
                    // TitlePlayerRotateCursor.
                    return (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor;
                default:
                    return Cursors.Arrow;
            }

            // Uses the baseline rotation; the cursor is only updated while no drag is running,
            // when the baseline matches what is drawn.
            return SequenceHelper.GetResizeCursor(baseDegree - _PipRectParam.RotateDegree);
        }

        /// <summary>
        /// Applies a drag of the given handle to pipRectParam, which is a fresh copy of
        /// _PipRectParam. Sizes keep the baseline aspect ratio, so a shape past the opposite edge
        /// gets a negative size and IsValid rejects it.
        /// </summary>
        private void MoveHandleTo(PipItemHandle handle, Point point, MaskPanelAssetPipRectParam pipRectParam)
        {
            if (handle == PipItemHandle.None)
            {
                return;
            }

            // Center of the frame now shown, taken from the current corner handles; the rotate
            // branch measures angles around it.
            Point currentCenter = new Point(((_LeftTopPt.X + _RightBottomPt.X) / 2), ((_LeftTopPt.Y + _RightBottomPt.Y) / 2));
            if (handle == PipItemHandle.TopLeft)
            {
                // Corner drag: the mouse point and the opposite corner move into the frame's
                // unrotated axes, and only the horizontal distance sets the new size.
                point = ConvertBackPoint(point, pipRectParam);
                Point bottomRight = ConvertBackPoint(_RightBottomPt, pipRectParam);
                double width = bottomRight.X - point.X;
                // Height follows the baseline aspect ratio, so vertical pointer motion is ignored.
                // For a baseline of 200x100 with the opposite corner at local (100, 50) and the
                // pointer at local x -150, the new size is 250x125 and the dragged corner goes to
                // (-150, -75).
                double height = _PipRectParam.Height / _PipRectParam.Width * width;
                point.Y = bottomRight.Y - height;
                point = ConvertPoint(point, _PipRectParam);
                bottomRight = ConvertPoint(bottomRight, _PipRectParam);
                pipRectParam.Width = width;
                pipRectParam.Height = height;
                // The new center is the midpoint of the dragged corner and the fixed opposite
                // corner, so the opposite corner stays put; in the example it moves to local (-25,
                // -12.5).
                pipRectParam.CenterPoint = new Point((point.X + bottomRight.X) / 2, (point.Y + bottomRight.Y) / 2);
            }
            else if (handle == PipItemHandle.TopCenter)
            {
                // Edge drags resize around the unchanged center, so the size is twice the
                // pointer's distance from the center along that axis.
                point = ConvertBackPoint(point, pipRectParam);
                // The top edge lies at negative local Y; dragging it to -80 gives a height of 160,
                // and with a 200x100 baseline a width of 320.
                double height = -point.Y * 2;
                double width = height * _PipRectParam.Width / _PipRectParam.Height;
                pipRectParam.Width = width;
                pipRectParam.Height = height;
            }
            else if (handle == PipItemHandle.TopRight)
            {
                point = ConvertBackPoint(point, pipRectParam);
                Point leftBottom = ConvertBackPoint(_LeftBottomPt, pipRectParam);
                double width = point.X - leftBottom.X;
                double height = _PipRectParam.Height / _PipRectParam.Width * width;
                point.Y = leftBottom.Y - height;
                point = ConvertPoint(point, _PipRectParam);
                leftBottom = ConvertPoint(leftBottom, _PipRectParam);
                pipRectParam.Width = width;
                pipRectParam.Height = height;
                pipRectParam.CenterPoint = new Point((point.X + leftBottom.X) / 2, (point.Y + leftBottom.Y) / 2);
            }
            else if (handle == PipItemHandle.RightCenter)
            {
                point = ConvertBackPoint(point, pipRectParam);
                double width = point.X * 2;
                double height = _PipRectParam.Height / _PipRectParam.Width * width;
                pipRectParam.Width = width;
                pipRectParam.Height = height;
            }
            else if (handle == PipItemHandle.BottomRight)
            {
                point = ConvertBackPoint(point, pipRectParam);
                Point topLeft = ConvertBackPoint(_LeftTopPt, pipRectParam);
                double width = point.X - topLeft.X;
                double height = _PipRectParam.Height / _PipRectParam.Width * width;
                point.Y = topLeft.Y + height;
                point = ConvertPoint(point, _PipRectParam);
                topLeft = ConvertPoint(topLeft, _PipRectParam);
                pipRectParam.Width = width;
                pipRectParam.Height = height;
                pipRectParam.CenterPoint = new Point((point.X + topLeft.X) / 2, (point.Y + topLeft.Y) / 2);
            }
            else if (handle == PipItemHandle.BottomCenter)
            {
                point = ConvertBackPoint(point, pipRectParam);
                double height = point.Y * 2;
                double width = height * _PipRectParam.Width / _PipRectParam.Height;
                pipRectParam.Width = width;
                pipRectParam.Height = height;
            }
            else if (handle == PipItemHandle.BottomLeft)
            {
                point = ConvertBackPoint(point, pipRectParam);
                Point rightTop = ConvertBackPoint(_RightTopPt, pipRectParam);
                double width = rightTop.X - point.X;
                double height = _PipRectParam.Height / _PipRectParam.Width * width;
                point.Y = rightTop.Y + height;
                point = ConvertPoint(point, _PipRectParam);
                rightTop = ConvertPoint(rightTop, _PipRectParam);
                pipRectParam.Width = width;
                pipRectParam.Height = height;
                pipRectParam.CenterPoint = new Point((point.X + rightTop.X) / 2, (point.Y + rightTop.Y) / 2);
            }
            else if (handle == PipItemHandle.LeftCenter)
            {
                point = ConvertBackPoint(point, pipRectParam);
                double width = -point.X * 2;
                double height = _PipRectParam.Height / _PipRectParam.Width * width;
                pipRectParam.Width = width;
                pipRectParam.Height = height;
            }
            else if (handle == PipItemHandle.Move)
            {
                // The total offset since the press is added to the baseline center, which is
                // copied fresh on every move.
                pipRectParam.CenterPoint.X += point.X - _MouseDownPoint.X;
                pipRectParam.CenterPoint.Y += point.Y - _MouseDownPoint.Y;
            }
            else if (handle == PipItemHandle.Rotate)
            {
                // Signed angle in degrees from the center-to-pointer vector to the upward vector,
                // compared with the current rotation.
                Vector v1 = point - currentCenter;
                double value = Vector.AngleBetween(v1, new Vector(0, -1)) - pipRectParam.RotateDegree;
                // The change is wrapped into [-180, 180] so the frame turns the short way. With a
                // rotation of 170 and a pointer angle of -175, the change -345 becomes 15 and the
                // result is 185, not -175.
                while (value > 180)
                {
                    value -= 360;
                }
                while (value < -180)
                {
                    value += 360;
                }
                double newValue = pipRectParam.RotateDegree + value;
                // The total rotation is kept within [-720, 720] by steps of 1440 degrees.
                while (newValue < -720)
                {
                    newValue += 1440;
                }
                while (newValue > 720)
                {
                    newValue -= 1440;
                }
                pipRectParam.RotateDegree = newValue;
            }
        }

        /// <summary>
        /// Maps a point from the frame's unrotated axes to the canvas: it rotates by minus
        /// RotateDegree, then adds the center of the given rectangle.
        /// </summary>
        private Point ConvertPoint(Point point, MaskPanelAssetPipRectParam pipRectParam)
        {
            double rotateRad = -pipRectParam.RotateDegree / 180 * Math.PI;
            Point rotatePoint = SequenceHelper.RotationPoint(point, rotateRad);
            Point convertPoint = new Point(pipRectParam.CenterPoint.X + rotatePoint.X, pipRectParam.CenterPoint.Y + rotatePoint.Y);
            return convertPoint;
        }

        /// <summary>
        /// Inverse mapping into the frame's axes, using the rotation of the given rectangle.
        /// </summary>
        private Point ConvertBackPoint(Point point, MaskPanelAssetPipRectParam pipRectParam)
        {
            double rotateRad = pipRectParam.RotateDegree / 180 * Math.PI;
            // The center always comes from _PipRectParam, whatever rectangle is passed; in
            // MoveHandleTo the passed copy still has that center when this is called.
            Point convertPoint = new Point(point.X - _PipRectParam.CenterPoint.X, point.Y - _PipRectParam.CenterPoint.Y);
            convertPoint = SequenceHelper.RotationPoint(convertPoint, rotateRad);
            return convertPoint;
        }

        #endregion
    }
}
