using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// One keyframe of a parameter, as a keyframe line shows it.
    /// </summary>
    public class KeyframeListItem
    {
        public KeyframeListItem(Keyframe key, string parameterName)
        {
            Key = key;
            ParameterName = parameterName;
        }

        public Keyframe Key { get; private set; }

        public string ParameterName { get; private set; }

        public MTime Time
        {
            get { return Key.key.Time; }
        }
    }

    /// <summary>
    /// The keyframes of one parameter: the items of one keyframe line.
    /// </summary>
    public class KeyframeList : ObservableCollection<KeyframeListItem>
    {
        public int ParameterID { get; set; }

        /// <summary>
        /// The list this line was added to; null until then.
        /// </summary>
        public KeyframedParametersList Parent { get; internal set; }
    }

    /// <summary>
    /// Asks the owner of the keyframes to move Items by MoveOffset; Commit is false for the
    /// intermediate steps of a drag. The owner sets Handled when it moved them.
    /// </summary>
    public class KeyframedParametersListChangeRequestArgs : EventArgs
    {
        public KeyframedParametersListChangeRequestArgs(IList<KeyframeListItem> items, MTime moveOffset, bool commit)
        {
            Items = items;
            MoveOffset = moveOffset;
            Commit = commit;
        }

        public IList<KeyframeListItem> Items { get; private set; }
        public MTime MoveOffset { get; private set; }
        public bool Commit { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The keyframe lines of an effect's parameters, with the commands that clicks and context
    /// menus on the lines run.
    /// </summary>
    public class KeyframedParametersList : ObservableCollection<KeyframeList>
    {
        public ICommand SeekCommand { get; set; }

        /// <summary>
        /// Added to a time on a line to give the time to seek to.
        /// </summary>
        public MTime SeekOffset { get; set; }

        public ICommand CopyKeyCommand { get; set; }

        public ICommand PasteKeyCommand { get; set; }

        public event EventHandler<KeyframedParametersListChangeRequestArgs> ChangeRequest;

        protected override void InsertItem(int index, KeyframeList item)
        {
            item.Parent = this;
            base.InsertItem(index, item);
        }

        public void RequestChange(IList<KeyframeListItem> items, MTime moveOffset, bool commit)
        {
            if (ChangeRequest != null)
                ChangeRequest(this, new KeyframedParametersListChangeRequestArgs(items, moveOffset, commit));
        }
    }
}
