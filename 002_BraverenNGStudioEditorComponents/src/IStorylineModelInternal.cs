/*
 * Internal contract between storyline views and the storyline model they drive, on top of the
 * public IStorylineModel and IEditActions. It works in storyline indices, which IsGap, GetStart
 * and GetDuration take, and converts them to and from clip indices. Views push scrolling, keyboard
 * modifier and drag mode state into it, and it answers drop and drag queries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.NGStudio.Api;
using System.Windows.Threading;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface IStorylineModelInternal : IStorylineModel, IEditActions
    {
        /// <summary>
        /// Raised with the storyline indices whose items should be redrawn.
        /// </summary>
        event Action<IList<uint> /* storylineIndices */> RefreshItems;

        /// <summary>
        /// Set-only: the model receives the UI Dispatcher but exposes no getter for it.
        /// </summary>
        Dispatcher UIDispatcher
        {
            set;

        }
        TrackViewStructure TrackStructure
        {
            get;
        }
        ITrack Track
        {
            get;
        }

        uint ClipsCount
        {
            get;
        }
        
        StorylineChangeInfo ChangeData
        {
            get;
        }
        bool IsContextMenuDisabled
        {
            get;
        }
        bool IsProtected
        {
            get;
        }
        bool IsMediaPresent
        {
            get;
        }
        bool IsStaticTrimMode
        {
            get;
        }

        

        uint VisibleStartIndex
        {
            get;
            set;
        }
        uint VisibleCenterIndex
        {
            get;
            set;
        }
        uint VisibleEndIndex
        {
            get;
            set;
        }
        MTime VisibleStartTime
        {
            get;
            set;
        }
        MTime VisibleEndTime
        {
            get;
            set;
        }
        bool KeyboardModeAlt
        {
            get;
            set;
        }
        bool KeyboardModeControl
        {
            get;
            set;
        }
        bool KeyboardModeShift
        {
            get;
            set;
        }
        bool KeyboardModeIns
        {
            get;
            set;
        }
        uint FocusedIndex
        {
            get;
        }

        /// <summary>
        /// These take storyline indices; convert with StorylineIndexToClipIndex before using a clip
        /// index.
        /// </summary>
        bool IsGap(uint storylineIndex);
        bool IsSelected(uint storylineIndex);
        MTime GetStart(uint storylineIndex);
        MTime GetDuration(uint storylineIndex);

        /// <summary>
        /// Maps a time position to the storyline index nearest to it.
        /// </summary>
        uint GetClosestStorylineIndex(MTime position);

        uint StorylineIndexToClipIndex(uint storylineIndex);
        uint ClipIndexToStorylineIndex(uint clipIndex);

        bool IsLogicalDragMode
        {
            get; 
            set;
        }

		bool IsAnimated
		{
			get;
		}
        
		bool IsInsertAllowed
        {
            get;
        }
        uint InsertStorylineIndex
        {
            get;
        }

        bool IsReplaceMode
        {
            get;
        }

        /// <summary>
        /// Returns whether the data can be dropped; the chosen drop action comes back in action,
        /// and bSwitchDragDropMode passes a mode toggle.
        /// </summary>
        bool CanDoDrop(IDataObject dataObject, bool bSwitchDragDropMode, out StorylineDragDropAction action);
        bool CanDoDrag(StorylineDropZoneInfo dragInfo);
        /// <summary>
        /// Runs the drop itself; CanDoDrop only answers the query.
        /// </summary>
        void DoDragDrop(IDataObject dataObject, EditActionType actionType, StorylineDropZoneInfo dropInfo);
    }
}
