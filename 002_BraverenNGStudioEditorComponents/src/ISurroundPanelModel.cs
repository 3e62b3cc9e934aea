/*
 * Canvas item panel model with keyframe commands: move to the left or right keyframe, and set,
 * delete, toggle or delete all keyframes. Flags show the add and delete buttons and can disable
 * committing selection changes; UpdateSurroundTrackData takes whether an action is starting.
 */
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface ISurroundPanelModel : ICanvasItemPanelModel
    {

        ICommand MoveToLeftKeyFrame { get; }
        ICommand MoveToRightKeyFrame { get; }
        ICommand DeleteAllKeyFrames { get; }
        ICommand SetKeyFrame { get; }
        ICommand DeleteKeyFrame { get; }
        ICommand ToggleKeyFrame { get; }

        bool IsDeleteKeyFrameButtonVisible { get; }
        bool IsAddKeyFrameButtonVisible { get; }
        bool IsSelectionChangeCommitDisabled { get; set; }
        void UpdateSurroundTrackData(bool isStartAction);
        void Refresh();
    }
}
