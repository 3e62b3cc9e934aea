using System.ComponentModel;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// StorylineConnectorModel
	/// </summary>
	/// 
	/// Component responsible for the state of connectors that can appear above and below a storyline. The state responds
	/// to changes in the storyline and to focus changes in both the timeline and storyline.
	/// 
	/// <b>Model :</b> <see cref="Braveren.NGStudio.Api.StorylineModel">Storyline Model</see>
	/// 
	/// StorylineConnectors connect existing clips in the timeline with clips that will be inserted into the storyline. They expose the current in/out of a sequence clip
	/// and whether they are actually connected to an existing clip in the timeline. They also define the clip type of the sequence clip they are currently connected to
	/// so the UI can respond to whether the insert/overwrite operations are valid.
	/// 
	/// 
	/// <hr>
	/// 
	/// \htmlonly
	/// <link rel="stylesheet" href="prettify.css" type="text/css"/>
	/// <script type="text/javascript" src="prettify.js"></script>
	/// <script type="text/javascript" src="lang-xaml.js"></script>
	/// <link rel="stylesheet" href="sh_braveren.css" type="text/css"/>
	/// <script type="text/javascript" src="sh_xml.min.js"></script>
	/// <script type="text/javascript">
	///  document.addEventListener('DOMContentLoaded', function(evt) {
	///    prettyPrint();
	///    highlight();
	///  })
	/// </script>
	/// \endhtmlonly
	/// 
	public class StorylineConnectorModel : BaseRangeConnectorModel<MTime>, IStorylineConnectorModel
	{
		ITimelineModel _timelineModel;
		IStorylineModel _storylineModel;

		string _connectedClipType;

		/// <summary>
		/// The handlers added here keep this instance reachable from both models until Shutdown
		/// removes them.
		/// </summary>
		public StorylineConnectorModel(ITimelineModel timelineModel, IStorylineModel storylineModel)
		{
			_timelineModel = timelineModel;
			_storylineModel = storylineModel;

			_timelineModel.FocusChanged += OnTimelineModelFocusChanged;
			_timelineModel.DocumentChanged += OnPinnedModelDocumentChanged;

			_storylineModel.FocusChanged += OnStorylineModelFocusChanged;
			_storylineModel.DocumentChanged += OnPinnedModelDocumentChanged;
			_storylineModel.PropertyChanged += OnStorylineModelPropertyChanged;
		}

		public override bool Shutdown()
		{
			_timelineModel.FocusChanged -= OnTimelineModelFocusChanged;
			_timelineModel.DocumentChanged -= OnPinnedModelDocumentChanged;

			_storylineModel.FocusChanged -= OnStorylineModelFocusChanged;
			_storylineModel.DocumentChanged -= OnPinnedModelDocumentChanged;
			_storylineModel.PropertyChanged -= OnStorylineModelPropertyChanged;

			_timelineModel = null;
			_storylineModel = null;

			base.Shutdown();
			MemDebug.ShouldCollect(this, this.GetType().Name, "Model");

			return true;
		}

		private void OnPinnedModelDocumentChanged(IDocument document, DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
		{
			// Property and mark point changes are ignored. Any other change type re-runs the
			// connection lookup.
			switch (changeType)
			{
				case DocumentChangeType.PropertyChange:
				case DocumentChangeType.MarkPointChange:
					return;
			}

			RefreshConnection("");
		}

		public string ConnectedClipType
		{
			get { return _connectedClipType; }
			private set
			{
				if(_connectedClipType != value)
				{
					_connectedClipType = value;
					OnPropertyChanged("ConnectedClipType");
				}
			}
		}

		private void OnStorylineModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				case "Sequence":
					RefreshConnection("");
					return;

				case "IsActive":
				case "IsDragDropMode":
					// A connection is allowed only while the storyline is active and not in
					// drag-and-drop mode. Changing this refreshes or drops the connection.
					IsConnectionAllowed = _storylineModel.IsActive && !_storylineModel.IsDragDropMode;
					return;

				case "FocusedClipIndex":
					RefreshConnection("");
					return;
			}
		}

		/// <summary>
		/// Preference order: the sequence focus on the storyline's track, then exactly one selected
		/// clip on that track. No selection, or several selected clips, gives no connection.
		/// </summary>
		protected override bool RefreshConnectionCore()
		{
			// is the storyline in context?
			if (_storylineModel != null && IsConnectionAllowed)
			{
				// when are searching for a clip in the storyline track, the storyline must be in context
				uint clipIndex = uint.MaxValue;
				// Guards GetTrack against a missing sequence or a track index past the last track.
				if (_storylineModel.Sequence != null && _storylineModel.TrackIndex < _storylineModel.Sequence.GetTrackCount())
				{
					uint trackIndex;
					uint focusedFrameClipIndex;

					// A focused clip index of uint.MaxValue counts as no focused clip, so the
					// lookup falls through to the selection search.
					if (_storylineModel.Sequence.GetFocus(out trackIndex, out focusedFrameClipIndex) && trackIndex == _storylineModel.TrackIndex && focusedFrameClipIndex < uint.MaxValue)
					{
						// if our sequence has a focus, use it
						return SetupConnection(_storylineModel.Sequence.GetTrack(_storylineModel.TrackIndex), focusedFrameClipIndex);
					}
					else
					{
						// if our sequence does not have a focus, check to see if the storyline has focused clips
						ITrack track = _storylineModel.Sequence.GetTrack(_storylineModel.TrackIndex);
						uint clipCount = track.GetClipCount();
						for (uint index = 0; index < clipCount; index++)
						{
							if (track.IsSelected(index))
							{
								// if more than one clip is selected, we return not connected because we it is ambiguous
								// which clip to use as our connection point
								if (clipIndex < uint.MaxValue)
								{
									return false;
								}

								clipIndex = index;
							}
						}

						// if we get here, one clip is selected, so we should use it for the connection
						if (clipIndex < uint.MaxValue)
						{
							return SetupConnection(track, clipIndex);
						}
					}
				}
			}

			// if nothing is focused in the timeline, we return no connection
			return false;
		}

		/// <summary>
		/// Connects to the clip covering a time position. If the returned begin index is not a
		/// valid clip index, there is no connection.
		/// </summary>
		private bool SetupConnection(ITrack track, MTime position)
		{
			uint clipIndexBegin, clipIndexEnd;
			track.GetRange(position, position, out clipIndexBegin, out clipIndexEnd);

			if (clipIndexBegin >= track.GetClipCount())
				return false; // position does not correspond with any clip in the specified track

			return SetupConnection(track, clipIndexBegin);
		}

		/// <summary>
		/// The range runs from the clip's record-in to record-in plus duration; for example, rec-in
		/// 10 s and duration 4 s give 10 s to 14 s. An out-of-range index returns false and leaves
		/// the previous range and clip type untouched.
		/// </summary>
		private bool SetupConnection(ITrack track, uint clipIndex)
		{
			if (clipIndex >= track.GetClipCount())
				return false;

			ConnectionStart = track.GetRecIn(clipIndex);
			ConnectionEnd = ConnectionStart + track.GetDuration(clipIndex);

			ConnectedClipType = SequenceHelper.GetClipType(track, clipIndex);

			return true;
		}

		void OnTimelineModelFocusChanged(uint focusTrackIndex, uint focusClipIndex)
		{
			// Timeline focus counts only on the storyline's own track; focus on any other track
			// leaves the state unchanged. The IsConnected setter still refuses true while
			// connections are not allowed.
			if (_storylineModel.TrackIndex == focusTrackIndex)
			{
				IsConnected = false;
				ConnectionSenderId = "Timeline";
				IsConnected = SetupConnection(_timelineModel.Sequence.GetTrack(focusTrackIndex), focusClipIndex);
			}
		}

		void OnStorylineModelFocusChanged(uint focusClipIndex)
		{
			IsConnected = false;
			ConnectionSenderId = "Storyline";

			// uint.MaxValue means no focused clip, so the previous range is kept.
			if (focusClipIndex != uint.MaxValue)
			{
				// ensure the focus clip index is valid
				SetupConnection(_storylineModel.Sequence.GetTrack(_storylineModel.TrackIndex), focusClipIndex);
			}

			IsConnected = true;
		}
	}
}
