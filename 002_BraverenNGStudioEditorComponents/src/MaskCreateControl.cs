/*
 * Adds mask effect clips to the timeline sequence from a WPF control whose DataContext is expected
 * to be a MaskEditorModel. The create button leads to AddMask. AddMask first tries to put one mask
 * over the selected clips on each non-audio track. If no clip is selected, it adds a single mask
 * at the scrubber position with the project's default mask duration. Each insert is a command
 * built in InsertMaskTrack and run through the timeline's command sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.SafeDelete;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskCreateControl : UserControl
    {
        public MaskCreateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the button named "standardMaskButton" does anything here; clicks from any other
        /// button, or from a sender that is not a Button, are ignored.
        /// </summary>
        void OnCreateButtonClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel model = DataContext as MaskEditorModel;

            Button btn = sender as Button;
            if (null == btn) return;

            if (btn.Name == "standardMaskButton")
            {
                CreateStandardMask();
            }
        }

        /// <summary>
        /// Takes the project setting for mask duration. When a MaskEditorModel is present, the
        /// value is aligned to the video format's frame length so the mask ends on a frame
        /// boundary.
        /// </summary>
        MTime GetDefaultDuration()
        {
            IProjectSettingsInspectorControlPanelModel model = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();

            MTime time = new MTime(model.DefaultMasksDuration);
            MaskEditorModel editorModel = DataContext as MaskEditorModel;
            if (null == editorModel) return time;
            time.Align(editorModel.TimelineModel.VideoFormat.FrameLength);
            return time;
        }

        void CreateStandardMask()
        {
            AddMask(MaskType.None);
        }
  
        /// <summary>
        /// Clip selection takes priority. The fallback below runs only when
        /// InsertMaskTrackAccordingToClipSelection returns false, which happens when nothing is
        /// selected or the model or record is missing.
        /// </summary>
        void AddMask(MaskType type)
        {
            MaskEditorModel model = DataContext as MaskEditorModel;
            ISequence sequence = model.Sequence;
            if (null == sequence || null == model.MaskRecord) return;
            if (!InsertMaskTrackAccordingToClipSelection(type))
            {
                MTime duration = GetDefaultDuration();
                MTime time = new MTime((double)model.TimelineModel.ScrubberTime);
                bool isNewTrack = true;
                // The search starts at the main track's index, so the new track goes just after
                // the nearest non-audio track below the main track.
                uint trackIndex = GetInsertTrackIndex(ref isNewTrack, sequence.GetMainTrackIndex());

                uint maskCnt = model.TimelineModel.GetMaskTrackCnt(trackIndex);
      
                MaskTrackInfo info = new MaskTrackInfo();
                info.RecordInfo = new RecordInsertInfo(model.MaskRecord.Guid, new MTime(0.0), duration);
                info.MaskType = type;
                info.NewTrack = isNewTrack;
                // The name is numbered one past the current mask count for the chosen track index.
                info.NewTrackName = model.TimelineModel.GetNewMaskTrackName(maskCnt + 1);
                info.RecIn = time;
                info.TrackIndex = trackIndex;
                // This insert is a standalone command, unlike the batched inserts made from a clip
                // selection.
                info.IsSubCommand = false;

                InsertMaskTrack(info);            
            }

        }

        /// <summary>
        /// Copies every field of the info onto a new add-effect-clip command and executes it
        /// through the timeline's command sequence. The command inserts the mask record's clip at
        /// info.RecIn on the given track.
        /// </summary>
        void InsertMaskTrack(MaskTrackInfo info)
        {
            MaskEditorModel model = DataContext as MaskEditorModel;
            ISequence sequence = model.Sequence;
            if (null == sequence || null == model.MaskRecord) return;
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            ISequenceAddEffectClipCommand command = registry.CreateCommand<ISequenceAddEffectClipCommand>();
            command.SetSequence(sequence.ObjectId);
            command.SetEditMode(model.TimelineModel.EditMode);
            command.AddInsertInfo(info.RecordInfo);
            command.NewTrackName = info.NewTrackName;
            command.TrackIndex = info.TrackIndex;
            command.NewTrack = info.NewTrack;
            command.MaskType = (uint)info.MaskType;
            command.RecIn = info.RecIn;
            command.IsSubCommand = info.IsSubCommand;
            model.TimelineModel.CommandSequence.Execute(command);
        }

        /// <summary>
        /// Walks down from mainTrackIndex - 1 and returns one past the first track that is not
        /// audio. If there is none, or mainTrackIndex is 0, the loop ends with i at -1 and the
        /// result is 0. For example, with mainTrackIndex 3, audio on track 2 and video on track 1,
        /// the result is 2. isNewTrack is set to true on every path.
        /// </summary>
        uint GetInsertTrackIndex(ref bool isNewTrack, uint mainTrackIndex)
        {
            MaskEditorModel model = DataContext as MaskEditorModel;
            ISequence sequence = model.Sequence;

            int i = 0;
            uint trackIndex = 0;


            for (i = (int)mainTrackIndex - 1; i >= 0; i--)
            {
                ITrack track = sequence.GetTrack((uint)i);
                if (track.GetTrackType() == PinnacleServices.TrackType.Audio) continue;
                isNewTrack = true;
                trackIndex = (uint)i + 1;
                break;
            }
            if (i == -1)
            {
                isNewTrack = true;
                trackIndex = 0;
            }
            return trackIndex;
        }

        void EditMaskButtonClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel maskEditorModel = DataContext as MaskEditorModel;
            if (null == maskEditorModel) return;

            Button button = sender as Button;
            if (null != button)
            {
                MaskEffectStruct maskEffect = button.DataContext as MaskEffectStruct;
                ITrack track = maskEditorModel.TimelineModel.Sequence.GetTrack((uint)maskEffect.Index);
                if (null != track)
                {
                    // The selection point is the midpoint of the track's first clip. If its times
                    // are 10 and 14, the point is 12, so selecting there picks that clip.
                    double center = (track.GetClipTime(0, 0) + track.GetClipTime(0, 1))*0.5;
                    maskEditorModel.TimelineModel.SelectSingle((uint)maskEffect.Index, new MTime(center), SelectionType.Single);
                }
            }
        }

        /// <summary>
        /// Builds one insert per non-audio track that has selected clips, visiting tracks from the
        /// highest index down, and only then runs all the inserts in that order. All track indices
        /// are therefore worked out before any command runs.
        /// </summary>
        bool InsertMaskTrackAccordingToClipSelection(MaskType type)
        {
            MaskEditorModel model = DataContext as MaskEditorModel;
            if (null == model || null == model.MaskRecord) return false;
            ISequence sequence = model.Sequence;
            if (null == sequence) return false;

            List<MaskTrackInfo> tracks = new List<MaskTrackInfo>();

            uint cnt = sequence.GetTrackCount();
            for (int i = (int)cnt-1; i >= 0; i--)
            {
                ITrack track = sequence.GetTrack((uint)i);
                if (track.GetTrackType() == TrackType.Audio) continue;
                MaskTrackInfo info = new MaskTrackInfo();
                if (GetMaskInfoFromTrack(i, ref info))
                {
                    info.MaskType = type;
                    info.IsSubCommand = true;
                    uint maskCnt = model.TimelineModel.GetMaskTrackCnt(info.TrackIndex);
                    info.NewTrackName = model.TimelineModel.GetNewMaskTrackName(maskCnt + 1);
                    tracks.Add(info);
                }
            }
            if (tracks.Count == 0) return false;
            // Every insert except the last is flagged as a sub-command. The changed last entry is
            // written back by removing and re-adding it, so the flag holds even if the list stores
            // copies.
            MaskTrackInfo lastInfo = tracks[tracks.Count - 1];
            lastInfo.IsSubCommand = false;
            tracks.RemoveAt(tracks.Count - 1);
            tracks.Add(lastInfo);
            foreach (var track in tracks)
            {
                InsertMaskTrack(track);
            }
            return true;
        }

        /// <summary>
        /// Finds the span from the rec-in of the first selected clip to the rec-out of the last
        /// selected clip, in clip-index order. Gaps and unselected clips between them are covered
        /// too. For example, selections at 2–5 and 8–10 give a rec-in of 2 and a duration of 8. It
        /// returns false when no clip on the track is selected.
        /// </summary>
        bool GetMaskInfoFromTrack(int trackIndex,  ref MaskTrackInfo maskInfo)
        {
            MaskEditorModel model = DataContext as MaskEditorModel;
            if (null == model || null == model.MaskRecord) return false;
            ISequence sequence = model.Sequence;
            if (null == sequence) return false;

            MTime recIn = MTime.Unassigned;
            MTime recOut = MTime.Unassigned;
            ITrack track = sequence.GetTrack((uint)trackIndex);
            uint cnt = track.GetClipCount();
            for (uint j = 0; j < cnt; j++)
            {
                IBaseClip clip = track.GetClip(j);
                if (!track.IsSelected(j)) continue;
                MTime clipRecIn = track.GetRecIn(j);
                MTime clipRecOut = clipRecIn + track.GetDuration(j);
                // MTime.Unassigned marks that no selected clip has been seen yet. After the first
                // one, only recOut moves.
                if (recIn == MTime.Unassigned) 
                {
                    recIn = clipRecIn;
                    recOut = clipRecOut;
                }
                else
                {
                    recOut = clipRecOut;
                }
            }
            if (recIn == MTime.Unassigned)
            {
                return false;
            }
            else
            {
                maskInfo.RecordInfo = new RecordInsertInfo(model.MaskRecord.Guid, new MTime(0.0), recOut - recIn);
                bool isNewTrack = false;
                // The insert position comes from searching below this track for its nearest
                // non-audio neighbour. When the track directly below is video, the index equals
                // the selected track's own index.
                maskInfo.TrackIndex = GetInsertTrackIndex(ref isNewTrack, (uint)trackIndex); 
                maskInfo.NewTrack = isNewTrack;
                maskInfo.RecIn = recIn;
            }
            return true;

        }
    }
}
