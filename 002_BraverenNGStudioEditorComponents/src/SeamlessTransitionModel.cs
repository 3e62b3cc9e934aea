using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The seamless transition's two areas, the outgoing clip's ("Src") and the incoming clip's
    /// ("Dst"): each a centre (X, Y) and a size, in percent of the preview. The SeamlessThumbs of
    /// SeamlessTransitionControl move them by dragging and size them with the mouse wheel; a
    /// thumb's Tag names its area. The areas are the parameters of the seamless transition it edits,
    /// read from its video property and sent back as the transition editor sends its edits.
    /// </summary>
    public class SeamlessTransitionModel : Model
    {
        /// <summary>The seamless operator's parameters, in the order of the areas' values.</summary>
        public const int SrcXParameterID = 1, SrcYParameterID = 2, SrcSizeParameterID = 3,
                         DstXParameterID = 4, DstYParameterID = 5, DstSizeParameterID = 6;

        /// <summary>An area keeps at least this size, so its thumb can still be grabbed.</summary>
        private const double MinSize = 5;
        private const double MaxSize = 100;

        private bool _changing;
        private double _srcX = 50;
        private double _srcY = 50;
        private double _srcSize = 50;
        private double _dstX = 50;
        private double _dstY = 50;
        private double _dstSize = 50;
        private ITransition _transition;
        private ICommandSequence _commandSequence;
        private MTime _duration;

        /// <summary>True while a thumb is being dragged.</summary>
        public bool Changing
        {
            get { return _changing; }
            set
            {
                if (_changing != value)
                {
                    _changing = value;
                    OnPropertyChanged("Changing");
                }
            }
        }

        /// <summary>
        /// Edits the transition: its areas are read from the parameters of its video property at
        /// its start (a parameter it lacks keeps the area's value); changes go through the command
        /// sequence, for a transition of the duration.
        /// </summary>
        public void Edit(ITransition transition, ICommandSequence commandSequence, MTime duration)
        {
            _transition = transition;
            _commandSequence = commandSequence;
            _duration = duration;
            IOperatorProperty property = transition == null ? null : transition.GetProperty(SourceCategories.Video);
            if (property == null || property.Parameters == null)
                return;
            foreach (IParameter parameter in property.Parameters)
            {
                double value = double.NaN;
                SequenceHelper.GetPropertyValue(parameter, MTime.Zero, parameter.ID, ref value);
                if (double.IsNaN(value))
                    continue;
                switch (parameter.ID)
                {
                    case SrcXParameterID: Set(ref _srcX, value, "SrcX"); break;
                    case SrcYParameterID: Set(ref _srcY, value, "SrcY"); break;
                    case SrcSizeParameterID: Set(ref _srcSize, value, "SrcSize"); break;
                    case DstXParameterID: Set(ref _dstX, value, "DstX"); break;
                    case DstYParameterID: Set(ref _dstY, value, "DstY"); break;
                    case DstSizeParameterID: Set(ref _dstSize, value, "DstSize"); break;
                }
            }
        }

        public double SrcX { get { return _srcX; } }
        public double SrcY { get { return _srcY; } }
        public double SrcSize { get { return _srcSize; } }
        public double DstX { get { return _dstX; } }
        public double DstY { get { return _dstY; } }
        public double DstSize { get { return _dstSize; } }

        /// <summary>
        /// Moves the centre of the named area; it stays on the preview (0 to 100). The thumb calls
        /// this on each drag step with isDragging true and once more at the end with false.
        /// </summary>
        public void SetPosition(string tag, double x, double y, bool isDragging)
        {
            x = Math.Max(0, Math.Min(100, x));
            y = Math.Max(0, Math.Min(100, y));

            if (tag == "Src")
            {
                Set(ref _srcX, x, "SrcX");
                Set(ref _srcY, y, "SrcY");
                SendChange(!isDragging, SrcXParameterID, x, SrcYParameterID, y);
            }
            else if (tag == "Dst")
            {
                Set(ref _dstX, x, "DstX");
                Set(ref _dstY, y, "DstY");
                SendChange(!isDragging, DstXParameterID, x, DstYParameterID, y);
            }
        }

        /// <summary>Grows (or with a negative step shrinks) the named area, within MinSize and 100.</summary>
        public void SetSize(string tag, double step)
        {
            if (tag == "Src")
            {
                Set(ref _srcSize, Math.Max(MinSize, Math.Min(MaxSize, _srcSize + step)), "SrcSize");
                SendChange(true, SrcSizeParameterID, _srcSize);
            }
            else if (tag == "Dst")
            {
                Set(ref _dstSize, Math.Max(MinSize, Math.Min(MaxSize, _dstSize + step)), "DstSize");
                SendChange(true, DstSizeParameterID, _dstSize);
            }
        }

        /// <summary>
        /// Sets the parameters (id, value pairs) of the transition throughout: a commit runs as an
        /// undoable step, a drag step as a preview, as the transition editor does. Nothing is sent
        /// without a transition, or when the command context cannot be locked.
        /// </summary>
        private void SendChange(bool commit, params object[] idsAndValues)
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (_transition == null || _commandSequence == null || registry == null)
                return;
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            for (int i = 0; i < idsAndValues.Length; i += 2)
            {
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.type = OperatorInterpolationActionType.Set;
                action.ParameterID = (int)idsAndValues[i];
                action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, (double)idsAndValues[i + 1]), MTime.Zero),
                                          null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Discrete);
                actions.Add(action);
            }
            IEffectInterpolationCommand command = registry.CreateCommand<IEffectInterpolationCommand>();
            command.EffectId = _transition.ObjectId;
            command.SetActions(actions.ToArray());
            command.Simulate = !commit;
            command.EffectDuration = _duration;
            if (!_commandSequence.TryLockContext(command, 0))
                return;
            if (commit)
                _commandSequence.Execute(command);
            else
                _commandSequence.ExecuteAsync(command, null, null);
        }

        private void Set(ref double field, double value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
