using System;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Basic control information and commands
    /// </summary>
    public interface IBasicControlInfo
    {
        /// <summary>
        /// zero-based index of this control in its owner
        /// </summary>
        uint ClipIndex
        {
            // Zero-based, so the first clip in the owner is index 0.
            get;
            set;
        }

        /// <summary>
        /// The ID of the object. Eg.: Rolling Editing also use this ID to identify the control
        /// </summary>
        ID ObjectId
        {
            get;
            set;
        }
       /// <summary>
       /// The parent track structure.
       /// </summary>        
        ITrackViewStructure TrackStructure
        {
            get;
            set;
        }

        /// <summary>
        /// Track that owns the control; set along with TrackStructure.
        /// </summary>
        Braveren.PinnacleServices.ITrack Track
        {
            get;
            set;
        }

        /// <summary>
        /// Marks whether a pooled control is in use, so free ones can be reused.
        /// </summary>
        Boolean IsUsed
        {
            get;
            set;
        }

        /// <summary>
        /// Should hold one of the ClipViewGuids names to match the control to its view.
        /// </summary>
        String GenericViewID
        {
            get;
            set;
        }

        SequenceModel SequenceModel
        {
            get;
            set;
        }

        /// <summary>
        /// Copy of the parent's visible window, used to place the control.
        /// </summary>
        Double ParentVisibleStartTime
        {
            get;
            set;
        }

        Double ParentVisibleTimespan
        {
            get;
            set;
        }

        /// <summary>
        /// bForceRefresh requests a refresh even when the change list alone would not call for one.
        /// </summary>
        void Refresh(System.Collections.Generic.IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh);
    }
}
