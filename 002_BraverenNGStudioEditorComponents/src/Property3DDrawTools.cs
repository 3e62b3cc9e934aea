/*
 * Drives the mask editor's 3D manipulation with two tools. Index 0 is the pointer, used to drag
 * the rotation pivot. Index 1 is the rotate/move pointer, used to change 3D rotation or position.
 * Model property-change notifications choose the tool and its mode. Mouse events from the draw
 * target turn drags into keyframes on the model's 3D operator property at the current effect
 * position. The result is written back through Set3DProperty, with commit true only on mouse up.
 * The right button leaves rotate/move mode and returns to the pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.PinnacleServices;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class Property3DDrawTools : DrawingToolsBase
	{
		public Property3DDrawTools()
		{
			// The handlers below rely on this order: the pointer must sit at index 0 and the
			// rotate/move tool at index 1.
			_tools.Add( new MaskDrawToolPointer() );
			_tools.Add( new MaskDrawToolRotatePointer() );

			_curToolIndex = 0;
		}

		/// <summary>
		/// Has an empty body. It is still subscribed to the model's refresh event and is called
		/// whenever DrawTarget is set.
		/// </summary>
		public void OnRefreshShapes()
		{
		}

		
        /// <summary>
        /// Pushes the model's effect duration and position to the mask canvas. Does nothing if
        /// either the model or the canvas is missing.
        /// </summary>
        private void SyncTime()
        {
            MaskEditorModel model = DataContext as MaskEditorModel;
            if (model == null) return;
            MaskDrawingCanvas DrawingCanvas = this.DrawCanvas as MaskDrawingCanvas;
            if (DrawingCanvas == null) return;

            DrawingCanvas.SetEffectTime(model.EffectDuration, model.EffectPosition);
        }

        public void OnMaskModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Property names act as commands here. "EffectTime" syncs the time. "3DOrientation"
            // and "3DPosition" switch to the rotate/move tool in rotate or move mode. "StateFalse"
            // goes back to the pointer. Any other name is ignored.
            if (e.PropertyName == "EffectTime")
            {
                SyncTime();
            }
            else if (e.PropertyName == "3DOrientation")
            {//3DOrientation 
                // Index 1 makes the rotate/move tool current, and IsRotateOrTrans true selects
                // rotate. The model's position button is turned off so only one mode shows as
                // active.
                this._curToolIndex = 1;
                (this.CurTool as MaskDrawToolRotatePointer).IsRotateOrTrans = true;

                MaskEditorModel model = DataContext as MaskEditorModel;
                if (model != null)
                    model.Set3DToolState(Braveren.PinnacleServices.OperatorIDs.Mask3DParameterID_PositionButton, false);
                    
            }
            else if (e.PropertyName == "3DPosition")
            {
                // Same as above in move mode, so the model's orientation button is turned off
                // instead.
                this._curToolIndex = 1;
                (this.CurTool as MaskDrawToolRotatePointer).IsRotateOrTrans = false;

                MaskEditorModel model = DataContext as MaskEditorModel;
                if (model != null)
                    model.Set3DToolState(Braveren.PinnacleServices.OperatorIDs.Mask3DParameterID_OrientationButton, false); 
            }
            else if (e.PropertyName == "StateFalse")
            {
                  // Back to the pointer, and its cursor is applied to the canvas.
                  this._curToolIndex = 0;
                  _tools[_curToolIndex].SetCursor(this.DrawCanvas);
            }
        }

        public override void OnTargetMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnTargetMouseDown(sender, e);

            // The right button cancels rotate/move mode by turning off the model button for the
            // current mode and restoring the pointer tool. Nothing happens when the pointer is
            // already current or no model is set.
            if (e.ChangedButton == MouseButton.Right)
            {//取消按钮
                if (this.CurTool is MaskDrawToolRotatePointer)
                {
                    MaskEditorModel model = DataContext as MaskEditorModel;
                    if (model != null)
                    {
                        if ((CurTool as MaskDrawToolRotatePointer).IsRotateOrTrans)
                            model.Set3DToolState(Braveren.PinnacleServices.OperatorIDs.Mask3DParameterID_OrientationButton, false);
                        else
                            model.Set3DToolState(Braveren.PinnacleServices.OperatorIDs.Mask3DParameterID_PositionButton, false);
                        _curToolIndex = 0;
                        _tools[_curToolIndex].SetCursor(this.DrawCanvas); 
                    }
                }
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                // A left press only tests whether the click hits the pivot handle, without
                // committing.
                Point point = e.GetPosition(sender as IInputElement);
                this.ModifyProperty(false, point);
            }
        }

        public override void OnTargetMouseMove(object sender, MouseEventArgs e)
        {
            base.OnTargetMouseMove(sender, e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Both overloads are called. Each returns at once unless its own tool is current,
                // so either the rotate/move values or the pivot change, never both.
                this.ModifyProperty(false);

                Point point = e.GetPosition(sender as IInputElement); ModifyProperty(false, point);
            }
        }

        public override void OnTargetMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnTargetMouseUp(sender, e);

            if (e.ChangedButton == MouseButton.Left)
            {
                // The same pair runs with commit true, so the final value is committed and a
                // grabbed pivot is released.
                this.ModifyProperty(true);

                Point point = e.GetPosition(sender as IInputElement); ModifyProperty(true, point);
            }
        }

        /// <summary>
        /// 将旋转值转换到+-360度之间
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        double LimitRotateAngle(double r)
        {
            // Wraps by whole turns into the open range (-360, 360). For example, 370 becomes 10,
            // -725 becomes -5 and 360 becomes 0, while 359.5 stays as it is.
            while (r >= 360)
                r -= 360; 
            while (r <= -360)
                r += 360; 

            return r;
        }

        //绘制旋转轴心
        bool _selectedPivot = false; 

		/// <summary>
		/// Pointer-tool path. A mouse point within range pixels of the on-screen pivot marks the
		/// pivot as grabbed. While it is grabbed, the point is turned back into pivot X/Y
		/// percentages and keyed at the current effect position. The grab persists across calls in
		/// _selectedPivot until a call with commit true clears it.
		/// </summary>
		private void ModifyProperty(bool commit, Point MouseP)
		{
			MaskEditorModel model = DataContext as MaskEditorModel;
			if (model == null) return;
			if (DrawingCanvas == null) return;
            if (this.CurTool is MaskDrawToolPointer)
            {
                IOperatorProperty prop = model.Get3DProeprty();
         
				//形变中心 偏移 -50~50 -->0~1
                IOperatorProperty areaProp = model.GetCurAreaProperty();
                // Dividing by 100 gives a fraction of the preview size, e.g. 25 becomes 0.25. Y is
                // negated to match screen Y, which grows downward.
                double x0 = areaProp.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, model.EffectPosition, 0) / 100.0;
                double y0 = - areaProp.InterpolatePositions<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, model.EffectPosition, 0) / 100.0;

				double width = DrawingCanvas.PreviewView.PreviewContentWidth;
				double height = DrawingCanvas.PreviewView.PreviewContentHeight;
              
                //旋转中心偏移  -50~50 -->0~1
                double px = prop.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PivotX, model.EffectPosition, 0);
                double py = prop.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PivotY, model.EffectPosition, 0);
                double pz = prop.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PivotZ, model.EffectPosition, 0);

                // Left and top of the preview content on the canvas: centred in the canvas, then
                // shifted against the area offset. For example, a canvas 800 wide with content 640
                // wide and x0 0.25 gives left = 80 - 160 = -80.
                double left = (this.DrawCanvas.ActualWidth - width)/ 2 - x0 * this.DrawingCanvas.PreviewView.PreviewContentWidth;
                double top = (this.DrawCanvas.ActualHeight - height)/ 2 - y0 * this.DrawingCanvas.PreviewView.PreviewContentHeight;


                // Converts pivot percent to canvas pixels. For example, px 10 with width 640 and
                // left -80 gives (0.1 + 0.5) * 640 - 80 = 304. py is negated in the same way as
                // y0.
                double ppx = ((px) * 0.01 + 0.5) * width + left;
                double ppy = ((-py) * 0.01 + 0.5) * height + top; 

                //点击中坐标发发生变化
                double range = -pz * 0.01f + 9;
				// The hit box half-size is 9 pixels minus pz/100. For example, pz 100 gives 8 and
				// pz -200 gives 11. A pz of 900 or more leaves no hit area at all.
				if( System.Math.Abs(ppx - MouseP.X) < range && System.Math.Abs(ppy - MouseP.Y) < range)
				{
                     _selectedPivot = true; 	
				}

                if (_selectedPivot)
                {//是否选中旋转轴心
                    // Reverses the pivot placement above: the point's position within the content,
                    // minus the centre, in percent. The content centre gives 0 and its right edge
                    // gives 50.
                    double ax = ((MouseP.X - left) / width - 0.5) * 100;
                    double ay = -( (MouseP.Y - top) / height - 0.5) * 100;

                    // Pivot X and Y are keyed together at the current effect position and applied
                    // in one call to the operator helper.
                    List<OperatorInterpolationAction> actList = new List<OperatorInterpolationAction>();
					OperatorInterpolationAction action = new OperatorInterpolationAction();
					action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
                    action.ParameterID = OperatorIDs.Mask3DParameterID_PivotX;
					action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, ax), model.EffectPosition), null);
					actList.Add(action);

                    action.ParameterID = OperatorIDs.Mask3DParameterID_PivotY;
                    action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, ay), model.EffectPosition), null);                   
					actList.Add(action);

					IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();

					prop = helper.ModifyOperator(prop, actList.ToArray(), (MTime)0.0);

                    // The model receives every intermediate value with commit false and the final
                    // one with commit true.
                    model.Set3DProperty(prop, commit);
                    if (commit)
                    {
                        _selectedPivot = false; 
                    }
                }

            }
           
		}

        /// <summary>
        /// Rotate/move path. It reads two current values at the effect position, adds the tool's DX
        /// and DY and keys both back. In rotate mode, horizontal drag changes rotate X and vertical
        /// drag changes rotate Y, or Z with Ctrl held. In move mode the same drags change X and Y,
        /// or Z with Ctrl held.
        /// </summary>
        private void ModifyProperty(bool commit)
        {
            MaskEditorModel model = DataContext as MaskEditorModel;
            if (model == null) return;
            if (this.CurTool is MaskDrawToolRotatePointer)
            {
                MaskDrawToolRotatePointer rotateTool = this.CurTool as MaskDrawToolRotatePointer;
                IOperatorProperty prop = model.Get3DProeprty();

                bool ctrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                int idX = 0;
                int idY = 0;
                if (rotateTool.IsRotateOrTrans)
                {
                    idX = OperatorIDs.Mask3DParameterID_RotateX;
                    idY = ctrlDown ? OperatorIDs.Mask3DParameterID_RotateZ : OperatorIDs.Mask3DParameterID_RotateY;
                }
                else
                {
                    idX = OperatorIDs.Mask3DParameterID_X;
                    idY = ctrlDown ? OperatorIDs.Mask3DParameterID_Z : OperatorIDs.Mask3DParameterID_Y;
                }

                double valueX = prop.InterpolatePositions<double>(idX, model.EffectPosition, 0);
                double valueY = prop.InterpolatePositions<double>(idY, model.EffectPosition, 0);

                if (rotateTool.IsRotateOrTrans)
                {
                    // Rotation adds one unit per pixel and then wraps. For example, 350 plus a DX
                    // of 15 gives 365, which is kept as 5.
                    valueX = LimitRotateAngle(valueX + rotateTool.DX);
                    valueY = LimitRotateAngle(valueY + rotateTool.DY);
                }
                else
                {
                    // Move scales pixels by 0.3 and subtracts DY because screen Y grows downward.
                    // For example, a DY of 10 lowers the value by 3.
                    valueX += rotateTool.DX * 0.3;
                    valueY -= rotateTool.DY * 0.3;
                }

                List<OperatorInterpolationAction> actList = new List<OperatorInterpolationAction>();
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
                action.ParameterID = idX;
                // Key times are marked as relative to the operator position.
                action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, valueX), model.EffectPosition) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null);
                actList.Add(action);

                action.ParameterID = idY;
                action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, valueY), model.EffectPosition) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null);
                actList.Add(action);

                IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();

                prop = helper.ModifyOperator(prop, actList.ToArray(), (MTime)0.0);

                model.Set3DProperty(prop, commit);
            }
        }

        public override IDrawSource DrawTarget
        {
            get
            {
                return base.DrawTarget;
            }
            set
            {
                // The base stores the new target first, and then OnRefreshShapes runs.
                base.DrawTarget = value;
                OnRefreshShapes();
            }
        }

        /////////////////////////////////////
		protected MaskDrawingCanvas DrawingCanvas
		{
			get {
                // Returns null when the draw canvas is not a MaskDrawingCanvas, and the
                // pointer-tool path then returns early.
                return this.DrawCanvas as MaskDrawingCanvas; 
            }
		}

		/////////////////////////////////////
      
    }

}
