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
    /// editor of its own and a slider per parameter, named by its operator guid, as the stand-in
    /// has no operator's XML description to read a name from.
    /// </summary>
    public class EngineEffectManager : IEffectManager, IOperatorManager
    {
        /// <summary>
        /// The four fish-eye operators, as the timeline media editor's panorama drivers name them,
        /// each with the id of its first parameter, as the fish-eye editor reads them, and its
        /// eyes' centres across: single to standard, single to equirectangular, double to
        /// standard, double to equirectangular.
        /// </summary>
        static readonly Dictionary<OperatorId, KeyValuePair<int, double[]>> FishEyeOperators = new Dictionary<OperatorId, KeyValuePair<int, double[]>>
        {
            { new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("17B05C3A-82E5-4BC3-977C-250CF63B00AB"), new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C")), new KeyValuePair<int, double[]>(5, new[] { 0.5 }) },
            { new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("A5C63242-8721-4C11-9C87-FF951E3420FE"), new Guid("25DF2B66-E542-45CF-A600-9207213B9D84")), new KeyValuePair<int, double[]>(1, new[] { 0.5 }) },
            { new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("9C932A64-D31A-4995-809A-A479964B2B6B"), new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C")), new KeyValuePair<int, double[]>(4, new[] { 0.25, 0.75 }) },
            { new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("9AFAFF53-C297-4314-8D7C-750F8CDF09F2"), new Guid("25DF2B66-E542-45CF-A600-9207213B9D84")), new KeyValuePair<int, double[]>(1, new[] { 0.25, 0.75 }) }
        };

        /// <summary>
        /// The parameters of the operator, as the stand-in describes it: the pan-and-zoom
        /// formatter's zoom, x, y and rotation (ids 0 to 3, as the pan-and-zoom editor names them);
        /// a clip's property effect's ids 0 to 19, which the components read by position: position,
        /// size, rotation and transparency (1 to 6) and the crops (16 to 19) as the picture-in-picture
        /// names them, the others by their number; the morphing transition's start and end point
        /// lists (ids 1 to 4: start x, start y, end x, end y, 0 to 1); the four fish-eye operators'
        /// lens centres and radius (0 to 1: x of the picture's width, y and radius of its height),
        /// by the ids the fish-eye editor names, y before x: one eye at the middle, two side by
        /// side, each of radius one half, so the lenses start on the picture; any other operator, as the
        /// stand-in has no operator library to read its parameters from, one amount (id 1, 0 to
        /// 100); none for the empty id and the mask clip's effect, whose shapes come with its edits.
        /// </summary>
        public static IList<EngineParameterDescription> ParametersOf(OperatorId id)
        {
            if (id == OperatorId.Empty || id == EngineMaskClip.MaskOperatorID)
                return new EngineParameterDescription[0];
            if (id.Operator == Braveren.NGStudio.BraverenStudio.TransparencyPropertyEffectGUID)
            {
                string[] names = { null, "Position X", "Position Y", "Size X", "Size Y", "Rotation", "Transparency" };
                string[] crops = { "Crop Left", "Crop Top", "Crop Right", "Crop Bottom" };
                // Sizes and transparency start whole (100 percent), the rest at 0.
                return Enumerable.Range(0, 20).Select(i => new EngineParameterDescription(i,
                    i < names.Length && names[i] != null ? names[i] : i >= 16 ? crops[i - 16] : "Parameter " + i,
                    i == 1 || i == 2 ? -100 : i == 5 ? -360 : 0, i == 5 ? 360 : 100, i == 3 || i == 4 || i == 6 ? 100 : 0)).ToArray();
            }
            if (id == EngineEffectPropertyHelper.FormatterOperatorID)
                return new[]
                {
                    new EngineParameterDescription((int)PZMembers.ZOOM, "Zoom", -100, 100, 0),
                    new EngineParameterDescription((int)PZMembers.H_FLOAT, "X", -100, 100, 0),
                    new EngineParameterDescription((int)PZMembers.V_FLOAT, "Y", -100, 100, 0),
                    new EngineParameterDescription((int)PZMembers.ROTATION, "Rotation", -360, 360, 0)
                };
            if (id.Operator == Braveren.NGStudio.BraverenStudio.MorphingTransitionEffectGUID)
                return new[] { "Start X", "Start Y", "End X", "End Y" }.Select((name, i) => new EngineParameterDescription(i + 1, name, 0, 1, 0)).ToArray();
            KeyValuePair<int, double[]> fishEye;
            // A fish-eye operator: per eye its centre's y (at the middle) then x, then the one
            // radius, in ids counted up from its first.
            if (FishEyeOperators.TryGetValue(id, out fishEye))
                return fishEye.Value.SelectMany(x => new[] { 0.5, x }).Concat(new[] { 0.5 }).Select((value, i) => new EngineParameterDescription(fishEye.Key + i,
                    i == 2 * fishEye.Value.Length ? "Radius" : (i % 2 == 0 ? "Centre Y " : "Centre X ") + (i / 2 + 1), 0, 1, value)).ToArray();
            return new[] { new EngineParameterDescription(1, "Amount", 0, 100, 50) };
        }

        /// <summary>
        /// A fresh effect of the operator: each parameter its description names, at its default
        /// throughout; the morphing transition's point lists, a key per point, have their keyframes on.
        /// </summary>
        public static EngineEffect NewEffect(OperatorId id, SourceCategories categories)
        {
            EngineEffect effect = new EngineEffect(id, categories);
            foreach (EngineParameterDescription parameter in ParametersOf(id))
                effect.Parameters.Add(new EngineParameter(parameter.ID, ParameterType.eParmType_Double,
                    new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, parameter.Default), MTime.Zero)))
                    { KeyframesEnabled = id.Operator == Braveren.NGStudio.BraverenStudio.MorphingTransitionEffectGUID });
            return effect;
        }

        /// <summary>The description of the operator; null for the empty id, which names no operator.</summary>
        public IOperatorEditorDescription GetEditorDescription(OperatorId id)
        {
            return id == OperatorId.Empty ? null : new EngineOperatorEditorDescription(id.Operator.ToString(), ParametersOf(id));
        }

        /// <summary>A fresh property of the operator, of no clip and so of no category.</summary>
        public IOperatorProperty GetOperatorProperties(OperatorId id)
        {
            return NewEffect(id, SourceCategories.None);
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

    /// <summary>An operator's editor description: its name, no custom editor, a control per parameter, and its presets.</summary>
    public class EngineOperatorEditorDescription : IOperatorEditorDescription
    {
        public EngineOperatorEditorDescription(string name, IEnumerable<EngineParameterDescription> parameters)
        {
            this.name = name;
            Elements = parameters.ToList<IOperatorEditorElement>();
        }

        public CustomEditorType CustomEditor { get { return CustomEditorType.None; } }
        public string name { get; private set; }
        public IList<IOperatorEditorElement> Elements { get; private set; }

        /// <summary>
        /// The operator's presets as XML: one, "Default", of each parameter at its default; null
        /// for an operator described with no parameters.
        /// </summary>
        public System.Xml.XmlDocument XML
        {
            get
            {
                if (Elements.Count == 0)
                    return null;
                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                System.Xml.XmlElement preset = xml.CreateElement(OperatorXMLTags.UIDesc_Preset_NodeName);
                preset.SetAttribute(OperatorXMLTags.UIDesc_Preset_Name, "Default");
                xml.AppendChild(xml.CreateElement(OperatorXMLTags.UIDescExtension_NodeName)).AppendChild(preset);
                foreach (EngineParameterDescription parameter in Elements)
                {
                    System.Xml.XmlElement value = xml.CreateElement(OperatorXMLTags.UIDesc_Preset_Parameter_NodeName);
                    value.SetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_ID, parameter.ID.ToString());
                    value.SetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_Value, parameter.Default.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    preset.AppendChild(value);
                }
                return xml;
            }
        }
    }

    /// <summary>A numeric parameter of an operator, as its description names it: a slider over its range, with its default.</summary>
    public class EngineParameterDescription : IOperatorEditorControlDescription
    {
        public EngineParameterDescription(int id, string name, double min, double max, double defaultValue)
        {
            ID = id;
            this.name = name;
            Min = min;
            Max = max;
            Default = defaultValue;
        }

        public int ID { get; private set; }
        public string name { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
        public double Default { get; private set; }
        public ControlType Type { get { return ControlType.TP_SLIDER; } }
        public IList<int> ParameterIDs { get { return new[] { ID }; } }
        public string GetAttribute(string attributeName) { return null; }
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
        /// A set key goes to its time where the parameter's keyframes are on, else is the value
        /// throughout; an added node goes to its time; a modify action puts its modified key in
        /// place of the key at the key's time.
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
                    // Where the parameter's keyframes are on, a set key goes to its time, as an added one does.
                    case OperatorInterpolationActionType.Set when parameter.KeyframesEnabled:
                    case OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables:
                    case OperatorInterpolationActionType.AddNodeAction:
                        parameter.RemoveKeyAt(time);
                        parameter.Keyframes.Insert(parameter.Keyframes.TakeWhile(k => k.key.Time < time).Count(), key);
                        break;
                    // The value throughout: the key replaces all the others.
                    case OperatorInterpolationActionType.Set:
                    case OperatorInterpolationActionType.kInterpolationTypeAnimateAll:
                    case OperatorInterpolationActionType.kInterpolationTypeAnimateAllFromPoint:
                        parameter.Keyframes.Clear();
                        parameter.Keyframes.Add(key);
                        break;
                    case OperatorInterpolationActionType.ModifyAction:
                        parameter.RemoveKeyAt(time);
                        parameter.Keyframes.Insert(parameter.Keyframes.TakeWhile(k => k.key.Time < action.ModifiedKey.key.Time).Count(), action.ModifiedKey);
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
        internal static EngineEffect Copy(IOperatorProperty property)
        {
            IEffect effect = property as IEffect;
            EngineEffect copy = new EngineEffect(property.ID, effect == null ? SourceCategories.None : effect.Categories) { Duration = property.Duration, IsActive = property.IsActive };
            foreach (IParameter parameter in property.Parameters)
                copy.Parameters.Add(new EngineParameter(parameter.ID, parameter.ValueType, parameter.Keyframes == null ? new Keyframe[0] : parameter.Keyframes.ToArray()) { KeyframesEnabled = parameter.KeyframesEnabled });
            return copy;
        }
    }

    /// <summary>
    /// A parameter of an operator: its keys in time order. It interpolates nothing: a key's value,
    /// then each of its anchor points' (the pan-and-zoom's points between a key and the next),
    /// holds until the next, and the first key's value holds before it.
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

        /// <summary>The value of the last key or anchor point at or before the time, else of the first key; null without keys.</summary>
        public ParameterValue InterpolatedValue(MTime time)
        {
            ParameterPoint point = Keyframes.SelectMany(k => new[] { k.key }.Concat(k.AnchorPoints ?? new ParameterPoint[0])).Where(p => p.Time <= time).OrderBy(p => p.Time).LastOrDefault()
                ?? Keyframes.Select(k => k.key).FirstOrDefault();
            return point == null ? null : point.Value;
        }

        /// <summary>Removes the key at the time, when there is one.</summary>
        public void RemoveKeyAt(MTime time)
        {
            Keyframe key = Keyframes.FirstOrDefault(k => k.key.Time == time);
            if (key.key != null)
                Keyframes.Remove(key);
        }
    }
}

namespace Braveren.NGStudio.Api
{
    using Braveren.PinnacleServices;

    /// <summary>
    /// The defaults the engine stand-in gives a new clip: no corrections, and a pan-and-zoom
    /// formatter that holds the parameters its description names.
    /// </summary>
    public class EngineEffectPropertyHelper : IEffectPropertyHelper
    {
        /// <summary>The pan-and-zoom formatter's operator in the stand-in.</summary>
        public static readonly OperatorId FormatterOperatorID = new OperatorId(new Guid("6d0a4b1e-7c1f-4e8e-9a52-3d3f0e1a0003"), Guid.Empty, Guid.Empty);

        /// <summary>A fresh formatter, of video: its zoom, x, y and rotation at 0 throughout.</summary>
        public IOperatorProperty GetDefaultFormat()
        {
            return EngineEffectManager.NewEffect(FormatterOperatorID, SourceCategories.Video);
        }

        /// <summary>None, whatever the asset type: the engine stand-in's clips come without corrections.</summary>
        public List<IOperatorProperty> GetDefaultCorrections(int assetType)
        {
            return new List<IOperatorProperty>();
        }
    }
}
