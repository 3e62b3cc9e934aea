// Stand-in for the host's effect engine and editor services as the effect and transition editors
// call them: effects, their operator properties, parameters and keyframes, the effect commands,
// the editor descriptions and the property bag that lays a property out for editing. Only the
// members the components call; the engine keeps what it is given and hands it back.
using System;
using System.Collections.Generic;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;

namespace Braveren.PinnacleServices
{
    /// <summary>Id of an effect operator: its engine, effect and UI guids.</summary>
    public struct OperatorId : IEquatable<OperatorId>
    {
        public OperatorId(Guid engine, Guid op, Guid ui)
        {
            Engine = engine;
            Operator = op;
            UI = ui;
        }

        public Guid Engine { get; private set; }
        public Guid Operator { get; private set; }
        public Guid UI { get; private set; }

        /// <summary>The id of no operator.</summary>
        public static readonly OperatorId Empty = new OperatorId(Guid.Empty, Guid.Empty, Guid.Empty);

        public bool Equals(OperatorId other)
        {
            return Engine == other.Engine && Operator == other.Operator && UI == other.UI;
        }

        public override bool Equals(object obj)
        {
            return obj is OperatorId && Equals((OperatorId)obj);
        }

        public override int GetHashCode()
        {
            return Engine.GetHashCode() ^ Operator.GetHashCode() ^ UI.GetHashCode();
        }

        public static bool operator ==(OperatorId a, OperatorId b) { return a.Equals(b); }
        public static bool operator !=(OperatorId a, OperatorId b) { return !a.Equals(b); }
    }

    public enum ParameterType
    {
        eParmType_Null, eParmType_Bool, eParmType_Byte, eParmType_Int32, eParmType_Double, eParmType_MTime,
        eParmType_String, eParmType_TextTable, eParmType_Integer, eParmType_Rational, eParmType_Binary, eParmType_Curve, eParmType_Point, eParmType_OperatorBagList
    }

    public enum InterpolationTypes { eInterp_None, eInterp_Hold, eInterp_Linear, eInterp_TCB, BEZIER, Default }

    public interface IParameter
    {
        int ID { get; }
        ParameterType ValueType { get; }
        bool IsActivated { get; }
        InterpolationTypes SupportedInterpolationTypes { get; }
        bool KeyframesEnabled { get; }
        IList<Keyframe> Keyframes { get; }
        ParameterValue InterpolatedValue(MTime time);
    }

    public class ParameterValue
    {
        public ParameterType ValueType { get; protected set; }

        public virtual bool EqualValues(ParameterValue other)
        {
            return ReferenceEquals(this, other);
        }
    }

    public class TypedParameterValue<T> : ParameterValue
    {
        public TypedParameterValue(ParameterType type, T value)
        {
            ValueType = type;
            Value = value;
        }

        public T Value { get; set; }

        public override bool EqualValues(ParameterValue other)
        {
            TypedParameterValue<T> typed = other as TypedParameterValue<T>;
            return typed != null && EqualityComparer<T>.Default.Equals(Value, typed.Value);
        }
    }

    /// <summary>A value of a parameter at a time.</summary>
    public class ParameterPoint
    {
        public ParameterPoint(ParameterValue value, MTime time)
        {
            Value = value;
            Time = time;
        }

        public ParameterValue Value { get; private set; }
        public MTime Time { get; private set; }

        /// <summary>What the point's time is measured from.</summary>
        public ParameterPointTimeTypes ParameterPointTimeType { get; set; }
    }

    /// <summary>A keyframe: its point, the points of its handles and its interpolation.</summary>
    public class Keyframe
    {
        public ParameterPoint key;

        public Keyframe(ParameterPoint key) : this(key, null) { }

        public Keyframe(ParameterPoint key, ParameterPoint[] handles)
            : this(key, handles, InterpolationTypes.Default, TimeInterpolation.Default) { }

        public Keyframe(ParameterPoint key, ParameterPoint[] handles, InterpolationTypes interpolation)
            : this(key, handles, interpolation, TimeInterpolation.Default) { }

        public Keyframe(ParameterPoint key, ParameterPoint[] handles, InterpolationTypes interpolation, TimeInterpolation timeInterpolation)
        {
            this.key = key;
            AnchorPoints = handles;
            Interpolation = interpolation;
            TimeInterpolation = timeInterpolation;
        }

        public ParameterPoint[] AnchorPoints { get; private set; }
        public InterpolationTypes Interpolation { get; set; }
        public TimeInterpolation TimeInterpolation { get; private set; }
    }

    public enum OperatorParameterAction { None, Error, eUserPropActn_Enable_Keyframe, eUserPropActn_Disable_Keyframe, ADD_KEY, DELETE, TimeLock, TimeUnlock }

    /// <summary>Which editor of its own an effect brings.</summary>
    public enum CustomEditorType { None, kOEClipCustomEditor }

    public interface IOperatorEditorDescription
    {
        CustomEditorType CustomEditor { get; }
        string name { get; }
        IList<IOperatorEditorElement> Elements { get; }
    }

    /// <summary>An object whose operator property carries its own editor description.</summary>
    public interface IAccessProperty
    {
        IOperatorEditorDescription GetEditorDescription(SourceCategories category);
        IOperatorProperty GetProperty(SourceCategories categories);
    }

    public interface ITransition : IImageSource, IObjectSnapshot
    {
        string Name { get; }
        ID ObjectId { get; }
        bool IsSelect { get; }
        IOperatorProperty GetProperty(SourceCategories category);
    }

    /// <summary>The effects of a clip or track.</summary>
    public interface IEffectCollection : IEnumerable<IEffect>
    {
        int Count { get; }
        IEffect this[int index] { get; }
        bool IsActive(int index);
    }

    public enum EffectUsage { Correction, PropertyOverride, EFFECT_TYPE_EDIT, Default, AdditionalEffect, All, EU_MovieEditorEffectList, ProperyEffect, Unknown }

    public interface IOperatorManager
    {
        IOperatorEditorDescription GetEditorDescription(OperatorId id);
        IOperatorProperty GetOperatorProperties(OperatorId id);
    }

    public interface IEffectPropertySetCommand : ICommand
    {
        ID EffectId { get; set; }
        bool Simulate { get; set; }
        MTime EffectDuration { get; set; }
        void SetNewProp(IOperatorProperty property);
    }

    public interface IEffectInterpolationCommand : ICommand
    {
        ID EffectId { get; set; }
        bool Simulate { get; set; }
        bool SyncKeyframes { get; set; }
        MTime KeySnapTolerance { get; set; }
        MTime EffectDuration { get; set; }
        bool SubCommand { get; set; }
        void SetActions(OperatorInterpolationAction[] actions);
    }

    public interface IEffectPropertyParameterCommand : ICommand
    {
        ID EffectId { get; set; }
        bool SyncKeyframes { get; set; }
        MTime EffectDuration { get; set; }
        void SetAction(OperatorParameterAction action);
        void SetParameterIDs(int[] parameterIds);
        void SetPosition(MTime position);
        bool SubCommand { get; set; }
    }

    public interface IEffectPropertyPresetCommand : ICommand
    {
        ID EffectId { get; set; }
        MTime EffectDuration { get; set; }
        void SetPresetName(string presetName);
    }

    /// <summary>The element and attribute names of an operator's XML description. The stand-in names each after itself.</summary>
    public static class OperatorXMLTags
    {
        public const string OperatorExtension_NodeName = "OperatorExtension_NodeName";
        public const string Root_EngineGuid = "Root_EngineGuid";
        public const string Root_EffectGuid = "Root_EffectGuid";
        public const string UIDescExtension_NodeName = "UIDescExtension_NodeName";
        public const string UIDesc_UIGuid = "UIDesc_UIGuid";
        public const string UIDesc_Preset_NodeName = "UIDesc_Preset_NodeName";
        public const string UIDesc_Preset_Name = "UIDesc_Preset_Name";
        public const string UIDesc_Preset_Parameter_NodeName = "UIDesc_Preset_Parameter_NodeName";
        public const string UIDesc_Preset_Parameter_ID = "UIDesc_Preset_Parameter_ID";
        public const string UIDesc_Preset_Parameter_Value = "UIDesc_Preset_Parameter_Value";
        public const string UIDesc_Preset_Keyframe_NodeName = "UIDesc_Preset_Keyframe_NodeName";
        public const string UIDesc_Preset_Keyframe_Value = "UIDesc_Preset_Keyframe_Value";
        public const string UIDesc_Preset_Keyframe_Position = "UIDesc_Preset_Keyframe_Position";
        public const string UIDesc_Preset_Keyframe_Interpolation = "UIDesc_Preset_Keyframe_Interpolation";
        public const string UIDesc_Editor_Control_Type = "UIDesc_Editor_Control_Type";
        public const string UIDesc_Editor_Control_Description = "UIDesc_Editor_Control_Description";
    }
}

namespace Braveren.NGStudio.Api
{
    /// <summary>Whether an effect editor offers keyframes, and with the extended parameter set.</summary>
    public enum EffectModelKeyframeMode { Disabled, Enabled, Extended }

    public interface IEffectPropertyModel : Braveren.AppFramework.WPF.IModel { }

    public interface ITransitionModel : Braveren.AppFramework.WPF.IModel
    {
        ITransition TheTransition { get; set; }
        IOperatorProperty TheTransitionProperty { get; set; }
    }

    /// <summary>The editor's effect service: how the editor lays out an operator's parameters.</summary>
    public interface IEffectManager : IOperatorBaseManager
    {
        IOperatorEditorDescription GetEditorDescription(OperatorId id);
        /// <summary>An effect whose licence is not bought stays locked.</summary>
        bool IsLocked(OperatorId id);
    }
}

namespace Braveren.AppFramework.WPF
{
    public delegate void OperatorParametersChangedHandler(OperatorInterpolationAction[] actions, bool commit);

    public delegate void OperatorParameterActionHandler(OperatorParameterAction action, MTime position, int[] parameterIds);

    /// <summary>
    /// The value properties through which an editor shows an operator property, laid out by its
    /// editor description; it reports the user's edits as keyframe actions. The stand-in keeps the
    /// property and the group states it is given and builds no value properties.
    /// </summary>
    public class OperatorPropertyBag
    {
        public event EventHandler QueryCustomUI;
        public event EventHandler QueryAuto;
        public event EventHandler QueryStabilize;
        public event EventHandler QueryCustomUIModeless;
        public event EventHandler QueryActivateTool;
        public event OperatorParametersChangedHandler ParametersChanged;
        public event OperatorParameterActionHandler ParameterAction;

        public MTime CurrentPos { get; set; }

        public IOperatorProperty Property { get; private set; }

        /// <summary>The value properties the property is laid out as; empty in the stand-in.</summary>
        public ValuePropertyBag TheBag { get; private set; }

        /// <summary>Raised with the value property the user changed and the name of what changed.</summary>
        public event Action<ValuePropertyBase, string> BagChanged;

        /// <summary>Raised for each control of the editor description before the bag makes its own value property.</summary>
        public event PropertyCreatedHandler DefaultPropertyCreated;
        /// <summary>Raised when a value property is filled from the operator property.</summary>
        public event PropertySettedHandler PropertySetted;
        /// <summary>Raised when the parameter values of a value property are asked for.</summary>
        public event PropertyQueriedHander PropertyQueried;
        public event EffectColorSelectAreaEventHandler EffectColorSelectArea;
        public event EffectColorBasicWhiteBalanceEventHandler EffectColorBasicWhiteBalance;
        public event ColorHSLAdjustEventHandler ColorHSLAdjust;
        public event EffectSelectiveColorEventHandler EffectSelectiveColor;
        /// <summary>The morphing transition's edit button was pressed.</summary>
        public event EventHandler MorphingTransitionEdit;

        /// <summary>The conditions the editor description is read under.</summary>
        public ConditionEnvironment Environment { get; set; }

        /// <summary>Parameters the bag lays out no control for.</summary>
        public int[] IgnoreParameterIDs { get; set; }

        /// <summary>The operator's presets; the stand-in has none.</summary>
        public IList<IOperatorPreset> Presets { get; private set; } = new List<IOperatorPreset>();

        /// <summary>The ids of the presets offered; null offers them all.</summary>
        public List<int> PresetsFilter { get; set; }

        /// <summary>Lays a property out without an editor description (a formatter).</summary>
        public void Init(IOperatorProperty property, int editorDescriptorID, bool extendedKeyframes)
        {
            Property = property;
            TheBag = new ValuePropertyBag(string.Empty);
        }

        /// <summary>The ids of the parameters a value property shows.</summary>
        public int[] GetPropertyIDs(ValuePropertyBase property)
        {
            return new int[0];
        }

        /// <summary>The id of the parameter a value property shows; -1 for none.</summary>
        public int GetParameterIDForValueProperty(ValuePropertyBase property)
        {
            return -1;
        }

        /// <summary>The keyframe actions that toggle the keyframe at the current position; the stand-in makes none.</summary>
        public void GetToggleKeyframeAction(ValuePropertyBase property, out object actions, out object action)
        {
            actions = null;
            action = null;
        }

        public void DealDragKeyframe(string propertyName, ValuePropertyBase property, out object actions)
        {
            actions = null;
        }

        public void CopyKeyframe(ValuePropertyBase property) { }

        public void PasteKeyframe(ValuePropertyBase property, out object actions)
        {
            actions = null;
        }

        public bool CanPasteKeyframe(ValuePropertyBase property)
        {
            return false;
        }

        /// <summary>The keyframe actions (OperatorInterpolationAction[]) or the parameter action a changed value property asks for.</summary>
        public void GetActionsForModifiedProperty(ValuePropertyBase property, out object actions, out object parameterIds)
        {
            actions = null;
            parameterIds = null;
        }

        /// <summary>The interpolation actions, the ids of the keys to add and of the parameters to delete when a colour is added to or deleted from a selective-colour property.</summary>
        public void GetActionsForAddAnotherColorAndDelete(ValuePropertyBase property, string propertyName, out object interpolationActions, out object addKeyIds, out object deleteIds)
        {
            interpolationActions = null;
            addKeyIds = null;
            deleteIds = null;
        }

        /// <summary>A value property for one numeric parameter of a control.</summary>
        public static ValuePropertyBase CreateNumericProperty(IOperatorProperty property, IOperatorEditorControlDescription control, string name, int parameterIndex, bool extended, string hint)
        {
            double min, max, value, step;
            property.GetNumericParameterInfo(control.ParameterIDs[parameterIndex], out min, out max, out value, out step);
            ValuePropertyDouble result = new ValuePropertyDouble(name, hint, min, max, value);
            return result;
        }

        /// <summary>Writes a numeric value property's value into the parameter at the position; the stand-in keeps the property unchanged.</summary>
        public static void SetNumericProperty(IOperatorProperty property, int parameterId, MTime position, ValuePropertyBase valueProperty) { }

        public static ParameterValue NumericValuePropertyToParameterValue(ValuePropertyBase valueProperty)
        {
            ValuePropertyDouble property = valueProperty as ValuePropertyDouble;
            return new TypedParameterValue<double>(ParameterType.eParmType_Double, property == null ? 0 : property.Value);
        }

        /// <summary>Expanded (true) or collapsed state of each group, in layout order.</summary>
        public IList<bool> ExpandedStates { get; set; }

        public void Fill(IOperatorProperty property, IOperatorEditorDescription description, int editorDescriptorID, bool extendedParameters, bool extendedKeyframes)
        {
            Property = property;
        }

        public void UpdateValues(IOperatorProperty property)
        {
            Property = property;
        }

        public void Clear()
        {
            Property = null;
        }

        // What follows is what the mask editor calls: a bag over a nested (sub) operator, its
        // keyframe gestures and the selection among its nested bags. The stand-in keeps the
        // property and the values it is given; it turns no gesture into an action.

        /// <summary>The bags of the nested operators, by the id of the parameter that holds them.</summary>
        public Dictionary<int, List<OperatorPropertyBag>> TheSubProps { get; } = new Dictionary<int, List<OperatorPropertyBag>>();

        public ParameterPointTimeTypes ParameterPointTimeType { get; set; }

        public void InitBySubProp(IOperatorProperty property, int index, bool extendedParameters, bool extendedKeyframes)
        {
            Property = property;
            TheBag = new Braveren.AppFramework.ValuePropertyBag(property == null ? string.Empty : property.ID.ToString());
        }

        public void UpdateValues(IOperatorProperty property, bool keepKeyframes)
        {
            Property = property;
        }

        /// <summary>The index of the nested bag selected under the parameter; -1 when none is.</summary>
        public int GetSubPropSelectIndex(int parameterId)
        {
            return -1;
        }

        /// <summary>The id of the value property that shows the parameter.</summary>
        public string GetBagValueID(int parameterId)
        {
            return parameterId.ToString();
        }

        /// <summary>The ids of the parameters locked together with the property, itself included.</summary>
        public IList<int> GetLocksIDS(Braveren.AppFramework.ValuePropertyBase property)
        {
            return new List<int>();
        }

        public void GetToggleKeyframeAction(Braveren.AppFramework.ValuePropertyBase property, out object action, out object parameterIds, bool withLocked)
        {
            action = null;
            parameterIds = null;
        }

        public void DealDragKeyframe(string gesture, Braveren.AppFramework.ValuePropertyBase property, out object action, bool withLocked)
        {
            action = null;
        }

        public void PasteKeyframe(Braveren.AppFramework.ValuePropertyBase property, out object action, bool withLocked)
        {
            action = null;
        }

        public void SetBoolPropertyValue(int parameterId, bool value) { }
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>
    /// The values of an effect's parameters over stretches of time, read through the parameters'
    /// InterpolatedValue.
    /// </summary>
    public static class ParameterInterpolation
    {
        /// <summary>count values from begin on, step apart; null when one is not a number.</summary>
        public static double[] InterpolatedValues(this IParameter parameter, MTime begin, MTime step, int count)
        {
            double[] values = new double[count];
            for (int i = 0; i < count; i++)
            {
                TypedParameterValue<double> value = parameter.InterpolatedValue(begin + step * i) as TypedParameterValue<double>;
                if (value == null)
                    return null;
                values[i] = value.Value;
            }
            return values;
        }

        /// <summary>The x and y parameters' values from begin on, step apart, into xs and ys.</summary>
        public static bool InterpolatePositions(this IOperatorProperty property, int xId, int yId, MTime begin, MTime step, int count, double[] xs, double[] ys)
        {
            IParameter x = property.GetParameter(xId);
            IParameter y = property.GetParameter(yId);
            double[] xValues = x == null ? null : x.InterpolatedValues(begin, step, count);
            double[] yValues = y == null ? null : y.InterpolatedValues(begin, step, count);
            if (xValues == null || yValues == null)
                return false;
            xValues.CopyTo(xs, 0);
            yValues.CopyTo(ys, 0);
            return true;
        }
    }
}
