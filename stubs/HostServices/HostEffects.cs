// Stand-in for the host's effect services that the components get from PublicInterface: the
// effect and operator managers (an operator's editor description, a fresh copy of its property),
// the operator property helper (a fresh operator, and an operator with edits to its keyframes) and
// the effect property helper (the defaults the engine gives a new clip). Only the members the
// components call. The operator properties handed out are the engine stand-in's EngineEffect; an
// edit is made on a copy, which keeps the values it is given and hands them back.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.PinnacleServices
{
    /// <summary>
    /// The effect and operator managers: each operator but the empty one is described, with no
    /// editor of its own and no controls (the property bag lays one out per parameter), named by
    /// its operator guid, as the stand-in has no operator's XML description to read a name from.
    /// </summary>
    public class EngineEffectManager : IEffectManager, IOperatorManager
    {
        /// <summary>The description of the operator; null for the empty id, which names no operator.</summary>
        public IOperatorEditorDescription GetEditorDescription(OperatorId id)
        {
            return id == OperatorId.Empty ? null : new EngineOperatorEditorDescription(id.Operator.ToString());
        }

        /// <summary>A fresh property of the operator, of no clip and so of no category.</summary>
        public IOperatorProperty GetOperatorProperties(OperatorId id)
        {
            return new EngineEffect(id, SourceCategories.None);
        }

        /// <summary>Nothing is bought: every effect stays locked, as the pixie handler's unlock leaves it.</summary>
        public bool IsLocked(OperatorId id)
        {
            return true;
        }

        /// <summary>None: the names, texts and help of operator types come from the host's effect library, which the stand-in lacks.</summary>
        public IOperatorTypeDescription GetOperatorTypeDescription(OperatorId id)
        {
            return null;
        }
    }

    /// <summary>An operator's editor description: its name, no custom editor, no controls.</summary>
    public class EngineOperatorEditorDescription : IOperatorEditorDescription
    {
        public EngineOperatorEditorDescription(string name)
        {
            this.name = name;
        }

        public CustomEditorType CustomEditor { get { return CustomEditorType.None; } }
        public string name { get; private set; }
        public IList<IOperatorEditorElement> Elements { get; } = new List<IOperatorEditorElement>();
    }

    /// <summary>
    /// Makes operators and edits them: an edit hands back a copy of the operator with the keyframe
    /// or parameter actions applied to its parameters; the operator given stays as it was.
    /// </summary>
    public class EngineOperatorPropertyHelper : IOperatorPropertyHelper
    {
        /// <summary>
        /// A fresh operator of the id. It holds its name parameter, empty (the stand-in knows no
        /// operator's default name), which the mask editor reads before it names a new shape; its
        /// other parameters come with the edits.
        /// </summary>
        public IOperatorProperty GetOperatorByID(OperatorId id)
        {
            EngineEffect property = new EngineEffect(id, SourceCategories.None);
            property.Parameters.Add(new EngineParameter(EffectGuidParameterIDs.MaskParameterID_NameID, ParameterType.eParmType_String,
                new Keyframe(new ParameterPoint(new TypedParameterValue<string>(ParameterType.eParmType_String, string.Empty), MTime.Zero))));
            return property;
        }

        /// <summary>
        /// A copy of the operator with the actions applied, each to its parameter (made when the
        /// operator has none of that id). A key whose time is of the current kind goes to the position.
        /// </summary>
        public IOperatorProperty ModifyOperator(IOperatorProperty property, OperatorInterpolationAction[] actions, MTime position)
        {
            EngineEffect copy = Copy(property);
            foreach (OperatorInterpolationAction action in actions)
            {
                EngineParameter parameter = (EngineParameter)copy.GetParameter(action.ParameterID);
                if (parameter == null)
                {
                    parameter = new EngineParameter(action.ParameterID, action.key.key.Value == null ? ParameterType.eParmType_Null : action.key.key.Value.ValueType);
                    copy.Parameters.Add(parameter);
                }
                MTime time = action.key.key.ParameterPointTimeType == ParameterPointTimeTypes.ParameterPointTimeType_Current ? position : action.key.key.Time;
                Keyframe key = new Keyframe(new ParameterPoint(action.key.key.Value, time), action.key.AnchorPoints, action.key.Interpolation, action.key.TimeInterpolation);
                switch (action.type)
                {
                    // The value throughout: the key replaces all the others.
                    case OperatorInterpolationActionType.Set:
                    case OperatorInterpolationActionType.kInterpolationTypeAnimateAll:
                    case OperatorInterpolationActionType.kInterpolationTypeAnimateAllFromPoint:
                        parameter.Keyframes.Clear();
                        parameter.Keyframes.Add(key);
                        break;
                    case OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables:
                        parameter.RemoveKeyAt(time);
                        parameter.Keyframes.Insert(parameter.Keyframes.TakeWhile(k => k.key.Time < time).Count(), key);
                        break;
                    case OperatorInterpolationActionType.DeleteKeyframePoint:
                        parameter.RemoveKeyAt(time);
                        break;
                }
            }
            return copy;
        }

        /// <summary>
        /// A copy of the operator with keyframes switched on or off for the parameters; switched
        /// off, a parameter keeps its value at the position throughout. Null (no change) for any
        /// other action.
        /// </summary>
        public IOperatorProperty ModifyOperator(IOperatorProperty property, OperatorParameterAction action, int[] parameterIds, MTime position, ParameterPointTimeTypes timeType)
        {
            if (action != OperatorParameterAction.eUserPropActn_Enable_Keyframe && action != OperatorParameterAction.eUserPropActn_Disable_Keyframe)
                return null;
            EngineEffect copy = Copy(property);
            foreach (EngineParameter parameter in parameterIds.Select(copy.GetParameter).OfType<EngineParameter>())
            {
                parameter.KeyframesEnabled = action == OperatorParameterAction.eUserPropActn_Enable_Keyframe;
                if (parameter.KeyframesEnabled)
                    continue;
                ParameterValue value = parameter.InterpolatedValue(position);
                parameter.Keyframes.Clear();
                if (value != null)
                    parameter.Keyframes.Add(new Keyframe(new ParameterPoint(value, MTime.Zero)));
            }
            return copy;
        }

        /// <summary>A new operator of the property's id, category and length, with a copy of each of its parameters.</summary>
        static EngineEffect Copy(IOperatorProperty property)
        {
            IEffect effect = property as IEffect;
            EngineEffect copy = new EngineEffect(property.ID, effect == null ? SourceCategories.None : effect.Categories) { Duration = property.Duration, IsActive = property.IsActive };
            foreach (IParameter parameter in property.Parameters)
                copy.Parameters.Add(new EngineParameter(parameter.ID, parameter.ValueType, parameter.Keyframes == null ? new Keyframe[0] : parameter.Keyframes.ToArray()) { KeyframesEnabled = parameter.KeyframesEnabled });
            return copy;
        }
    }

    /// <summary>
    /// A parameter of an operator: its keys in time order. It interpolates nothing: a key's value
    /// holds until the next key, and the first key's value holds before it.
    /// </summary>
    public class EngineParameter : IParameter
    {
        public EngineParameter(int id, ParameterType valueType, params Keyframe[] keyframes)
        {
            ID = id;
            ValueType = valueType;
            Keyframes = keyframes.ToList();
        }

        public int ID { get; private set; }
        public ParameterType ValueType { get; private set; }
        public bool IsActivated { get { return true; } }
        public InterpolationTypes SupportedInterpolationTypes { get { return InterpolationTypes.eInterp_Hold; } }
        public bool KeyframesEnabled { get; set; }
        public IList<Keyframe> Keyframes { get; private set; }

        /// <summary>The value of the last key at or before the time, else of the first key; null without keys.</summary>
        public ParameterValue InterpolatedValue(MTime time)
        {
            Keyframe key = Keyframes.LastOrDefault(k => k.key.Time <= time) ?? Keyframes.FirstOrDefault();
            return key == null ? null : key.key.Value;
        }

        /// <summary>Removes the key at the time, when there is one.</summary>
        public void RemoveKeyAt(MTime time)
        {
            Keyframe key = Keyframes.FirstOrDefault(k => k.key.Time == time);
            if (key != null)
                Keyframes.Remove(key);
        }
    }
}

namespace Braveren.NGStudio.Api
{
    using Braveren.PinnacleServices;

    /// <summary>
    /// The defaults the engine stand-in gives a new clip: no corrections, and a pan-and-zoom
    /// formatter that holds no parameters, as the engine's operators hold none until edited.
    /// </summary>
    public class EngineEffectPropertyHelper : IEffectPropertyHelper
    {
        /// <summary>The pan-and-zoom formatter's operator in the stand-in.</summary>
        public static readonly OperatorId FormatterOperatorID = new OperatorId(new Guid("6d0a4b1e-7c1f-4e8e-9a52-3d3f0e1a0003"), Guid.Empty, Guid.Empty);

        /// <summary>A fresh formatter, of video.</summary>
        public IOperatorProperty GetDefaultFormat()
        {
            return new EngineEffect(FormatterOperatorID, SourceCategories.Video);
        }

        /// <summary>None, whatever the asset type: the engine stand-in's clips come without corrections.</summary>
        public List<IOperatorProperty> GetDefaultCorrections(int assetType)
        {
            return new List<IOperatorProperty>();
        }
    }
}
