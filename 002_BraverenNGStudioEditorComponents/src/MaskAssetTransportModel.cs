/*
 * Keeps a transport's mark in and mark out in step with a mask editor model. RefreshMarkInOut
 * reads the mask object's marks from the editor into the transport. Each overridden set or reset
 * command first lets the base command change the marks, then calls ExecuteSetMarkInOutCommand to
 * write them back. Unassigned marks are written as the player's start or end, so the editor
 * receives a complete range.
 */
using System;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Braveren.AppFramework.Commanding;
using Api.Client.RWAMT;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MaskAssetTransportModel : TransportModel
    {
        private MaskEditorModel _maskEditorModel = null;
        public MaskAssetTransportModel(MaskEditorModel maskEdiotrModel)
        {
            if (maskEdiotrModel == null)
            {
                throw new System.ArgumentException();
            }
            _maskEditorModel = maskEdiotrModel;
        }

        public void RefreshMarkInOut()
        {
            // Without a player there is no start or end to compare against, so the marks keep
            // their current values.
            if (_maskEditorModel == null || this.Player == null)
                return;

            // Both marks start unassigned, so a mark the editor does not fill stays unassigned.
            MTime markIn = MTime.Unassigned;
            MTime markOut = MTime.Unassigned;
            _maskEditorModel.GetMaskObjectMarkInOut(ref markIn, ref markOut);
            MarkIn = markIn;
            MarkOut = markOut;
            // A mark counts as set only when it is assigned and not at the player's edge; for
            // example, a mark in equal to Player.Start leaves MarkInState false.
            MarkInState = MarkIn.IsAssigned && MarkIn != Player.Start;
            MarkOutState = MarkOut.IsAssigned && MarkOut != Player.End;
        }
        /// <summary>
        /// 执行设置mark in and mark out
        /// </summary>
        public void ExecuteSetMarkInOutCommand()
        {
           if (_maskEditorModel != null)
           {
               MTime tempIn = MarkIn;
               MTime tempOut = MarkOut;
               // With both marks unassigned, the editor is sent the range from Player.Start to
               // Player.End.
               if (!MarkIn.IsAssigned)
               {
                   tempIn = Player.Start;
               }
               if (!tempOut.IsAssigned)
               {
                   tempOut = Player.End;
               }
               _maskEditorModel.SetAssetMarkInOut(tempIn, tempOut);

           }
        }
        protected override void ExecuteSetMarkInCommand(object parameter)
        {
            // The base call runs first so the editor receives the marks as the base command leaves
            // them.
            base.ExecuteSetMarkInCommand(parameter);
            ExecuteSetMarkInOutCommand();
        }
        protected override void ExecuteSetMarkOutCommand(object parameter)
        {
            base.ExecuteSetMarkOutCommand(parameter);
            ExecuteSetMarkInOutCommand();

        }
        protected override void ExecuteResetMarkInOutCommand(object parameter)
        {
            base.ExecuteResetMarkInOutCommand(parameter);
            ExecuteSetMarkInOutCommand();
        }
        protected override void ExecuteResetMarkInCommand(object parameter)
        {
            base.ExecuteResetMarkInCommand(parameter);
            ExecuteSetMarkInOutCommand();
        }
        protected override void ExecuteResetMarkOutCommand(object parameter)
        {
            base.ExecuteResetMarkOutCommand(parameter);
            ExecuteSetMarkInOutCommand();
        }
    }
}
