using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// One keyframe of a parameter, as a keyframe line shows it.
    /// </summary>
    public class KeyframeListItem
    {
        /// <summary>
        /// An item for the key on the line of the named parameter.
        /// </summary>
        public KeyframeListItem(Keyframe key, string parameterName)
        {
            Key = key;
            ParameterName = parameterName;
        }

        /// <summary>
        /// An item for the key on a line that names no parameter.
        /// </summary>
        public KeyframeListItem(Keyframe key)
            : this(key, (string)null)
        {
        }

        /// <summary>
        /// An item for one of the key's anchor points; it stands at the point's time.
        /// </summary>
        public KeyframeListItem(Keyframe key, ParameterPoint anchorPoint)
            : this(key, (string)null)
        {
            AnchorPoint = anchorPoint;
        }

        /// <summary>
        /// The keyframe the item shows.
        /// </summary>
        public Keyframe Key { get; private set; }

        /// <summary>
        /// The name of the parameter whose line holds the item; null when the line names none.
        /// </summary>
        public string ParameterName { get; private set; }

        /// <summary>
        /// The anchor point the item stands for; null for the key itself.
        /// </summary>
        public ParameterPoint AnchorPoint { get; private set; }

        /// <summary>
        /// Where the item stands: at its anchor point, or else at its key.
        /// </summary>
        public MTime Time
        {
            get { return AnchorPoint != null ? AnchorPoint.Time : Key.key.Time; }
        }
    }

    /// <summary>
    /// A keyframe line's colour and its keyframe at the player's position.
    /// </summary>
    public class KeyframeListProperties
    {
        /// <summary>
        /// The colour the line is drawn in.
        /// </summary>
        public Color ParameterColor { get; set; }

        /// <summary>
        /// The line's keyframe at the player's position; null when none is there.
        /// </summary>
        public KeyframeListItem SelectedKeyframe { get; set; }
    }

    /// <summary>
    /// The selected line of a KeyframedParametersList.
    /// </summary>
    public class KeyframedParametersListProperties
    {
        /// <summary>
        /// The selected line; null when the list holds none.
        /// </summary>
        public KeyframeList SelectedKeyframeList { get; set; }
    }

    /// <summary>
    /// The keyframes of one parameter: the items of one keyframe line.
    /// </summary>
    public class KeyframeList : ObservableCollection<KeyframeListItem>
    {
        /// <summary>
        /// An empty line with its own properties.
        /// </summary>
        public KeyframeList()
        {
            Properties = new KeyframeListProperties();
        }

        /// <summary>
        /// The line's colour and selected keyframe.
        /// </summary>
        public KeyframeListProperties Properties { get; private set; }

        /// <summary>
        /// The id of the effect parameter whose keyframes the line holds.
        /// </summary>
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
        /// <summary>
        /// The request to move the items by the offset; commit false for a step of a drag.
        /// </summary>
        public KeyframedParametersListChangeRequestArgs(IList<KeyframeListItem> items, MTime moveOffset, bool commit)
        {
            Items = items;
            MoveOffset = moveOffset;
            Commit = commit;
        }

        /// <summary>
        /// The keyframes to move.
        /// </summary>
        public IList<KeyframeListItem> Items { get; private set; }
        /// <summary>
        /// How far to move them.
        /// </summary>
        public MTime MoveOffset { get; private set; }
        /// <summary>
        /// False for the intermediate steps of a drag.
        /// </summary>
        public bool Commit { get; private set; }
        /// <summary>
        /// Set by the owner when it moved the keyframes.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The keyframe lines of an effect's parameters, with the commands that clicks and context
    /// menus on the lines run.
    /// </summary>
    public class KeyframedParametersList : ObservableCollection<KeyframeList>
    {
        private double _playerPos;

        /// <summary>
        /// An empty list of lines with its own properties.
        /// </summary>
        public KeyframedParametersList()
        {
            Properties = new KeyframedParametersListProperties();
        }

        /// <summary>
        /// The selected line of the list.
        /// </summary>
        public KeyframedParametersListProperties Properties { get; private set; }

        /// <summary>
        /// Seeks the player to a time given as seconds in text; the nearest-keyframe buttons run it.
        /// </summary>
        public ICommand SeekCommand { get; set; }

        /// <summary>
        /// The commands of the add and delete buttons beside the lines.
        /// </summary>
        public ICommand CreateKeyCommand { get; set; }

        /// <summary>
        /// The command of the delete button.
        /// </summary>
        public ICommand DeleteKeyCommand { get; set; }

        /// <summary>
        /// Whether the delete button shows.
        /// </summary>
        public Visibility IsDeleteVisible { get; set; }

        /// <summary>
        /// Whether a keyframe set on one line is set on all of them.
        /// </summary>
        public bool IsSyncKeyframes { get; set; }

        /// <summary>
        /// The effect property the keyframes belong to; with QueryParameterIdFromProperty the lines
        /// take their parameter ids from it.
        /// </summary>
        public IOperatorProperty Property { get; set; }

        /// <summary>
        /// Whether the lines take their parameter ids from Property.
        /// </summary>
        public bool QueryParameterIdFromProperty { get; set; }

        /// <summary>
        /// True while a keyframe of the lines is dragged.
        /// </summary>
        public bool IsDraging { get; set; }

        /// <summary>
        /// The player's position on the lines. The keyframe of each line within half a frame of it
        /// is that line's selected keyframe.
        /// </summary>
        public double PlayerPos
        {
            get { return _playerPos; }
            set
            {
                _playerPos = value;
                SelectAtPlayerPos();
            }
        }

        /// <summary>
        /// Takes the lines of the other list in place of its own; the first line becomes the
        /// selected one.
        /// </summary>
        public void LoadNewList(KeyframedParametersList lists)
        {
            Clear();
            foreach (KeyframeList list in lists)
                Add(list);
            Properties.SelectedKeyframeList = Count > 0 ? this[0] : null;
            SelectAtPlayerPos();
        }

        /// <summary>
        /// Seeks to the nearest keyframe of any line after the player's position.
        /// </summary>
        public void NextNearestKeyframe()
        {
            SeekToNearestKeyframe(true);
        }

        /// <summary>
        /// Seeks to the nearest keyframe of any line before the player's position.
        /// </summary>
        public void PrevNearestKeyframe()
        {
            SeekToNearestKeyframe(false);
        }

        private void SelectAtPlayerPos()
        {
            foreach (KeyframeList list in this)
            {
                list.Properties.SelectedKeyframe = null;
                foreach (KeyframeListItem item in list)
                {
                    if (Math.Abs((double)item.Time - _playerPos) <= FrameLength / 2)
                    {
                        list.Properties.SelectedKeyframe = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keyframes within half a frame of the player's position count as at it, not beside it.
        /// </summary>
        private void SeekToNearestKeyframe(bool forward)
        {
            MTime? nearest = null;
            foreach (KeyframeList list in this)
            {
                foreach (KeyframeListItem item in list)
                {
                    double offset = (double)item.Time - _playerPos;
                    bool beside = forward ? offset > FrameLength / 2 : offset < -FrameLength / 2;
                    if (beside && (nearest == null || (forward ? item.Time < nearest.Value : item.Time > nearest.Value)))
                        nearest = item.Time;
                }
            }
            if (nearest != null && SeekCommand != null)
                SeekCommand.Execute((SeekOffset + nearest.Value).Seconds.ToString());
        }

        /// <summary>
        /// Added to a time on a line to give the time to seek to.
        /// </summary>
        public MTime SeekOffset { get; set; }

        /// <summary>
        /// Copies the selected keyframes; the lines' context menu runs it.
        /// </summary>
        public ICommand CopyKeyCommand { get; set; }

        /// <summary>
        /// Pastes the copied keyframes; the lines' context menu runs it.
        /// </summary>
        public ICommand PasteKeyCommand { get; set; }

        /// <summary>
        /// Raised by RequestChange for the owner of the keyframes to move them.
        /// </summary>
        public event EventHandler<KeyframedParametersListChangeRequestArgs> ChangeRequest;

        /// <summary>
        /// A line added to the list knows the list as its parent.
        /// </summary>
        protected override void InsertItem(int index, KeyframeList item)
        {
            item.Parent = this;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Asks the owner of the keyframes, through ChangeRequest, to move the items by the offset.
        /// </summary>
        public void RequestChange(IList<KeyframeListItem> items, MTime moveOffset, bool commit)
        {
            if (ChangeRequest != null)
                ChangeRequest(this, new KeyframedParametersListChangeRequestArgs(items, moveOffset, commit));
        }

        /// <summary>
        /// The effect whose keyframes the lists hold, its duration, and the command sequence the
        /// changes run through; a drag of the timeline sets them when it takes its snapshot.
        /// </summary>
        public ID EffectID { get; set; }

        /// <summary>
        /// The length of the effect the keyframes belong to.
        /// </summary>
        public MTime EffectDuration { get; set; }

        /// <summary>
        /// The command sequence the changes of the keyframes run through.
        /// </summary>
        public ICommandSequence CommandSequence { get; set; }

        /// <summary>
        /// Moved keyframes snap to frames of this length.
        /// </summary>
        public double FrameLength { get; set; }

        /// <summary>
        /// Gives every keyframe of the lists the level. Commit false previews the step of a drag.
        /// </summary>
        public void Level(MTime position, double level, bool commit)
        {
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            foreach (KeyframeList list in this)
            {
                foreach (KeyframeListItem item in list)
                    actions.Add(SetAction(list.ParameterID, item.Time, level));
            }
            Execute(actions, commit);
        }

        /// <summary>
        /// Moves every keyframe of the lists by the shift from where it was when the lists were
        /// taken, keeping its value.
        /// </summary>
        public void Slip(MTime position, MTime shift, bool commit)
        {
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            foreach (KeyframeList list in this)
            {
                foreach (KeyframeListItem item in list)
                {
                    actions.Add(DeleteAction(list.ParameterID, item.Time));
                    actions.Add(SetAction(list.ParameterID, item.Time + shift, ValueOf(item)));
                }
            }
            Execute(actions, commit);
        }

        /// <summary>
        /// Moves the keyframe nearest the drag's start (SeekOffset) by the shift and gives it the
        /// value.
        /// </summary>
        public void TransparencyKeyframeMove(MTime position, MTime shift, double value, bool commit)
        {
            KeyframeList nearestList = null;
            KeyframeListItem nearest = null;
            foreach (KeyframeList list in this)
            {
                foreach (KeyframeListItem item in list)
                {
                    if (nearest == null || Math.Abs((double)(item.Time - SeekOffset)) < Math.Abs((double)(nearest.Time - SeekOffset)))
                    {
                        nearest = item;
                        nearestList = list;
                    }
                }
            }
            if (nearest == null)
                return;
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            actions.Add(DeleteAction(nearestList.ParameterID, nearest.Time));
            actions.Add(SetAction(nearestList.ParameterID, nearest.Time + shift, value));
            Execute(actions, commit);
        }

        /// <summary>
        /// Sets a keyframe at the position on every line, with the value the property's parameter
        /// of that line has there. Simulate true previews it.
        /// </summary>
        public void AddKeyframeAtPosForAll(MTime position, IOperatorProperty property, bool simulate)
        {
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            foreach (KeyframeList list in this)
            {
                IParameter parameter = property == null ? null : property.GetParameter(list.ParameterID);
                TypedParameterValue<double> value = parameter == null ? null : parameter.InterpolatedValue(position) as TypedParameterValue<double>;
                actions.Add(SetAction(list.ParameterID, position, value == null ? 0 : value.Value));
            }
            Execute(actions, !simulate);
        }

        /// <summary>
        /// Deletes the keyframe at the position from every line. Simulate true previews it.
        /// </summary>
        public void DeleteKeyframeAtPosForAll(MTime position, bool simulate)
        {
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            foreach (KeyframeList list in this)
                actions.Add(DeleteAction(list.ParameterID, position));
            Execute(actions, !simulate);
        }

        private static double ValueOf(KeyframeListItem item)
        {
            TypedParameterValue<double> value = item.Key.key.Value as TypedParameterValue<double>;
            return value == null ? 0 : value.Value;
        }

        private OperatorInterpolationAction SetAction(int parameterId, MTime time, double value)
        {
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            action.type = OperatorInterpolationActionType.Set;
            action.ParameterID = parameterId;
            action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), time.Align(FrameLength)));
            return action;
        }

        private static OperatorInterpolationAction DeleteAction(int parameterId, MTime time)
        {
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            action.type = OperatorInterpolationActionType.DeleteKeyframePoint;
            action.ParameterID = parameterId;
            action.key = new Keyframe(new ParameterPoint(null, time));
            return action;
        }

        /// <summary>
        /// Runs the changes as one interpolation command of the effect: committed at once, or as
        /// a preview that the next step replaces.
        /// </summary>
        private void Execute(List<OperatorInterpolationAction> actions, bool commit)
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (registry == null || CommandSequence == null || actions.Count == 0)
                return;
            IEffectInterpolationCommand command = registry.CreateCommand<IEffectInterpolationCommand>();
            command.EffectId = EffectID;
            command.SetActions(actions.ToArray());
            command.KeySnapTolerance = FrameLength;
            command.Simulate = !commit;
            command.EffectDuration = EffectDuration;
            if (CommandSequence.TryLockContext(command, 0))
            {
                if (commit)
                    CommandSequence.Execute(command);
                else
                    CommandSequence.ExecuteAsync(command, null, null);
            }
        }
    }
}
