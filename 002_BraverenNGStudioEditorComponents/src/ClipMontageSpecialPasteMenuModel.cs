/*
 * Builds the list of montage drop zones into which the copied input can be pasted for a montage
 * clip, and reports whether any of them accepts a paste. The drop-zone list is built lazily from
 * the video operator's editor description and cached in _dropList. Assigning a non-null ClipModel
 * clears the cache and raises change notifications, so bound UI re-reads DropList and
 * IsPasteAllowed, which rebuilds it. Each zone's paste permission is asked of the sequence model
 * as a PASTE_INPUT_TO_MONTAGE edit action for the clip's track and clip index.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipMontageSpecialPasteMenuModel : Model, IBaseClipContextMenuModel
    {
        private ISequenceClipModel _clipModel;
        /// <summary>
        /// Cached result of CreateDropList; null means either not yet built or no drop zones could
        /// be derived.
        /// </summary>
        private IList<MontageDropZoneItemModel> _dropList;

        /// <summary>
        /// The constructor does not build the list; the first DropList read does.
        /// </summary>
        public ClipMontageSpecialPasteMenuModel(ISequenceClipModel clipModel)
        {
            _clipModel = clipModel;
        }

        #region Properties

        public ISequenceClipModel ClipModel
        {
            get { return _clipModel; }
            // Refresh runs only for a non-null clip, but the ClipModel change notification is
            // raised in both cases.
            set 
            { 
                _clipModel = value; 
                if (_clipModel != null)
                    Refresh();

                OnPropertyChanged("ClipModel");
            }
        }

        /// <summary>
        /// Always false, whatever the clip.
        /// </summary>
        public bool IsVisible
        {
            get { return false; }
        }

        public bool IsPasteAllowed
        {
            // IsClipModelValid is checked first, so the drop list is only built for a montage
            // clip.
            get { return IsClipModelValid && CanPasteToMontage; }
        }

        public IList<MontageDropZoneItemModel> DropList
        {
            get
            {
                // A null cache is rebuilt on every read, so a clip that yields no zones triggers
                // CreateDropList again on each access.
                if (_dropList == null)
                    _dropList = CreateDropList();

                return _dropList;
            }
        }

        #endregion

        #region Helpers

        private void Refresh()
        {
            // Clearing the cache makes the next DropList read call CreateDropList for the current
            // clip.
            _dropList = null;

            OnPropertyChanged("DropList");
            OnPropertyChanged("IsPasteToDropZoneVisible");
            OnPropertyChanged("IsVisible");
            OnPropertyChanged("IsPasteAllowed");
        }

        private bool IsClipModelValid
        {
            get
            {
                // Valid only when a base clip exists and its object type is Montage.
                return _clipModel != null && ClipModel.BaseClip != null && ClipModel.BaseClip.ObjectType == ObjectType.Montage;
            }
        }

        private bool CanPasteToMontage
        {
            get
            {
                if (DropList == null) 
                    return false;

                // True as soon as one zone reports CanDrop; an empty list gives false.
                foreach (MontageDropZoneItemModel dropZone in DropList)
                {
                    if (dropZone.CanDrop)
                        return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Returns null when the clip is not a montage, has no inputs, lacks a video operator
        /// property, no effect manager is registered, or no editor description is found; otherwise
        /// returns a list, possibly empty.
        /// </summary>
        private IList<MontageDropZoneItemModel> CreateDropList()
        {
            if (!IsClipModelValid)
                return null;

            IInputList inputList = ClipModel.BaseClip.As<IInputList>();
            if (inputList == null || inputList.InputCount == 0)
                return null;

            IAccessProperty accessProperty = ClipModel.BaseClip.As<IAccessProperty>();
            IOperatorProperty operatorProperty = accessProperty != null ? accessProperty.GetProperty(SourceCategories.Video) : null;

            IEffectManager effectManager  =  PublicInterface.Get<IEffectManager>();
            if (operatorProperty == null || effectManager == null)
                return null;

            // The effect manager's description for the operator ID takes precedence; the clip's
            // own video description is used only when that lookup gives null.
            IOperatorEditorDescription editorDesc = effectManager.GetEditorDescription(operatorProperty.ID);
            if (editorDesc == null)
                editorDesc = accessProperty.GetEditorDescription(SourceCategories.Video);
            if (editorDesc == null)
                return null;

            List<MontageDropZoneItemModel> dropZones = new List<MontageDropZoneItemModel>();
            FillDropList(dropZones, editorDesc.Elements, ClipModel.BaseClip, inputList.InputCount);

            return dropZones;
        }

        /// <summary>
        /// Walks the editor element tree depth-first, descending into groups and turning qualifying
        /// montage controls into drop zones in tree order.
        /// </summary>
        private void FillDropList(List<MontageDropZoneItemModel> dropList, IList<IOperatorEditorElement> uiList, IBaseClip iEWP, UInt32 maxindex)
        {
            foreach (IOperatorEditorElement elem in uiList)
            {
                //The description of a Group
                if (elem is IOperatorEditorGroupDescription)
                {
                    FillDropList(dropList, ((IOperatorEditorGroupDescription)elem).Elements, iEWP, maxindex);
                }
                //The description of a Control
                else if (elem is IOperatorEditorControlDescription)
                {
                    IOperatorEditorControlDescription controlDescription = (IOperatorEditorControlDescription)elem;
                    // A control qualifies when it is a video-wall montage control whose first
                    // parameter ID does not exceed maxindex; with an input count of 4, a first ID
                    // of 3 qualifies and 5 does not.
                    if ((controlDescription.Type == ControlType.TP_VIDEOWALL_MONTAGE) &&
                        controlDescription.ParameterIDs.Count > 0 &&
                        controlDescription.ParameterIDs[0] <= maxindex)
                    {
                        // Asks the sequence model whether pasting into this montage slot is
                        // possible now; the answer is stored on the zone, not used to filter it
                        // out.
                        bool canPasteCurrentMonInb = _clipModel.SequenceModel.CanDoEditAction(EditActions.PASTE_INPUT_TO_MONTAGE, EditActionType.DoIt,
                           new EditActionParameterPasteInputToMontage(_clipModel.ClipIndex, _clipModel.TrackIndex, (UInt32)controlDescription.ParameterIDs[0])).CanDo;
                        dropList.Add(new MontageDropZoneItemModel(_clipModel, (UInt32)controlDescription.ParameterIDs[0], canPasteCurrentMonInb));
                    }
                }
            }
        }

        #endregion




    }
}
