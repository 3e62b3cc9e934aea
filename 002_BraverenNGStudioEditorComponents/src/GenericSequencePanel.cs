/*
 * A WPF panel base that links a sequence model and a track view structure to a refresh pipeline.
 * Refresh is subscribed to the model's ViewRefreshEvent and re-checked against the structure's
 * IsActive flag on load, on structure changes and when IsActive changes, and it is removed on
 * unload. Each Refresh clears the cached track, keeps the change list and decides whether to call
 * RefreshTrigger: at once when listening to simulation, otherwise through a dirty flag that waits
 * for a view state other than Pending or Dragging. The cached track and change list then reach
 * child clips through RefreshClip and OnSetContainerProperties.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.CommandManagement;
using Braveren.NGStudio.EditorComponents.EditorComponentsUtil;
using Braveren.NGStudio.MediaManagementServices;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Types;
using Braveren.ServiceManagement;

using Johansson.WpfTools.VirtualPanel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class GenericSequencePanel : GenericPanel
    {
        /// <summary>
        /// Cached track, filled lazily by Track and cleared at the start of every Refresh.
        /// </summary>
        private ITrack _track;
        /// <summary>
        /// Change list from the latest Refresh that got past the early returns; may be null, and is
        /// handed to clips in RefreshClip.
        /// </summary>
        protected IList<ObjectChangedInfo> _changeInfos;
        /// <summary>
        /// Remembers a track change that arrived while not listening to simulation, until a view
        /// state allows RefreshTrigger.
        /// </summary>
        private bool _isDirty;

        protected ITrack Track
        {
            get
            {
                // Fetches only when the index is within range, e.g. with 3 tracks index 3 leaves
                // _track null; a null result is not kept, so the next access tries again.
                if (_track == null && Sequence != null && TrackStructure != null && Sequence.GetTrackCount() > TrackStructure.TrackIndex)
                {
                    _track = Sequence.GetTrack(TrackStructure.TrackIndex);
                }
                return _track;
            }
        }

        protected ISequence Sequence
        {
            get
            {
                if (SequenceModel != null)
                {
                    return SequenceModel.Sequence;
                }
                return null;
            }
        }

        public static readonly DependencyProperty IsListenToSimulationProperty =
            DependencyProperty.Register("IsListenToSimulation", typeof(bool), typeof(GenericSequencePanel), new UIPropertyMetadata(true));
        public bool IsListenToSimulation
        {
            get { return (bool)GetValue(IsListenToSimulationProperty); }
            set { SetValue(IsListenToSimulationProperty, value); }
        }

        public static readonly DependencyProperty SequenceModelProperty =
            DependencyProperty.Register("SequenceModel", typeof(SequenceModel), typeof(GenericSequencePanel), new UIPropertyMetadata(null, OnSequenceModelChanged));
        public SequenceModel SequenceModel
        {
            get { return (SequenceModel)GetValue(SequenceModelProperty); }
            set { SetValue(SequenceModelProperty, value); }
        }

        /// <summary>
        /// Moves the refresh subscription from the old model to the new one, then does a first
        /// refresh with no change list and no forcing; this attaches even for an inactive structure
        /// until CheckRefreshHandler runs.
        /// </summary>
        protected virtual void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                DetachRefreshHandler(e.OldValue as SequenceModel);
            }
            if (e.NewValue != null)
            {
                AttachRefreshHandler(e.NewValue as SequenceModel);
                Refresh(null, ViewChangeStates.DetectAutomaticChanges, false);
            }
        }

        protected override void OnSingleLoaded()
        {
            base.OnSingleLoaded();

            CheckRefreshHandler();

            if (TrackStructure != null)
            {
                // Removing before adding keeps repeated loads from subscribing twice.
                TrackStructure.ChangeEvent -= OnTrackStructurePropertyChanged;
                TrackStructure.ChangeEvent += OnTrackStructurePropertyChanged;
            }
        }

        protected override void OnSingleUnloaded()
        {
            base.OnSingleUnloaded();
            DetachRefreshHandler(SequenceModel);

            if (TrackStructure != null)
            {
                TrackStructure.ChangeEvent -= OnTrackStructurePropertyChanged;
            }
        }

        protected void AttachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                // Same remove-then-add pattern so the handler is never registered twice on one
                // model.
                model.ViewRefreshEvent -= Refresh;
                model.ViewRefreshEvent += Refresh;
            }
        }

        protected void DetachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                model.ViewRefreshEvent -= Refresh;
            }
        }

        private static void OnSequenceModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static metadata callback that forwards to the virtual instance overload so
            // subclasses can extend it.
            GenericSequencePanel panel = (GenericSequencePanel)d;
            panel.OnSequenceModelChanged(e);
        }

        /// <summary>
        /// Keeps the subscription in step with the structure: attached only when a structure is
        /// present and active, detached otherwise.
        /// </summary>
        private void CheckRefreshHandler()
        {
            if (TrackStructure != null)
            {
                if (!TrackStructure.IsActive)
                {
                    DetachRefreshHandler(SequenceModel);
                }
                else
                {
                    AttachRefreshHandler(SequenceModel);
                }
            }
            else
            {
                DetachRefreshHandler(SequenceModel);
            }
        }

        protected override void OnTrackStructurePropertyChanged(ITrackViewStructure sender, string propertyName)
        {
            if (propertyName == "IsActive")
            {
                CheckRefreshHandler();
            }
            base.OnTrackStructurePropertyChanged(sender, propertyName);
        }

        protected override void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
        {
            CheckRefreshHandler();

            base.OnTrackStructureChanged(e);
        }

        protected void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // Cleared before the early returns so a later Track access rereads the current
            // sequence.
            _track = null;

            if (SequenceModel == null || TrackStructure == null)
            {
                return;
            }

            if (!TrackStructure.IsActive)
            {
                return;
            }

            _changeInfos = changeInfos;
            // The Track getter refetches here because _track was just cleared.
            _track = Track;

            // Asks RefreshDetection whether this track is among the changes; the metadata restore
            // below happens only when a change list was actually passed.
            bool bForceTrackRefresh = RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure, true);
            if (changeInfos != null)
            {
                if (bForceTrackRefresh)
                {
                    SequenceModel.OnTrackMetaDataRestore(TrackStructure, TrackStructure.TrackIndex);
                }
            }

            // In simulation mode a refresh runs right away when either the track changed or the
            // caller forced it.
            if (IsListenToSimulation)
            {
                if (bForceTrackRefresh || bForceRefresh)
                {
                    RefreshTrigger(viewChangeState);
                }
            }
            else
            {
                if (bForceTrackRefresh)
                {
                    _isDirty = true;
                }

                if (_isDirty)
                {
                    // Runs the deferred refresh for the combined HappyNow, UpdateAnyway and
                    // DetectAutomaticChanges value or any state other than Pending and Dragging;
                    // during those two the flag stays set so a later call catches up.
                    // bForceRefresh plays no part in this branch.
                    if (viewChangeState == (ViewChangeStates.HappyNow | ViewChangeStates.UpdateAnyway | ViewChangeStates.DetectAutomaticChanges)
                        || viewChangeState != ViewChangeStates.Pending && viewChangeState != ViewChangeStates.Dragging)
                    {
                        _isDirty = false;
                        RefreshTrigger(viewChangeState);
                    }
                }
            }
        }
        protected override void RefreshClip(IBasicControlInfo clipInfo, bool isNativeChild)
        {
            // Hands the clip the change list from the last Refresh; the last argument is true for
            // clips that are not native children.
            clipInfo.Refresh(_changeInfos, ManualViewChangeState, !isNativeChild);
        }


        protected override void OnSetContainerProperties(FrameworkElement element, IReuseRequest request)
        {
            // Containers that do not implement IBasicControlInfo are left untouched; _track may be
            // null if no Refresh has filled it.
            IBasicControlInfo sequenceElement = element as IBasicControlInfo;
            if (sequenceElement != null)
            {
                sequenceElement.SequenceModel = SequenceModel;
                sequenceElement.Track = _track;
            }
        }
    }
}
