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
        eParmType_String, eParmType_TextTable, eParmType_Binary, eParmType_OperatorBagList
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

    public enum OperatorParameterAction { None, Error, eUserPropActn_Enable_Keyframe, eUserPropActn_Disable_Keyframe }

    public interface IOperatorEditorDescription
    {
        IList<IOperatorEditorElement> Elements { get; }
    }

    /// <summary>An object whose operator property carries its own editor description.</summary>
    public interface IAccessProperty
    {
        IOperatorEditorDescription GetEditorDescription(SourceCategories category);
        IOperatorProperty GetProperty(SourceCategories categories);
    }

    public interface ITransition
    {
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

    public enum EffectUsage { Correction, PropertyOverride, EFFECT_TYPE_EDIT }

    public interface IOperatorManager
    {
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
    public interface IEffectManager
    {
        IOperatorEditorDescription GetEditorDescription(OperatorId id);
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

        /// <summary>Raised with the value property that changed and the name of what changed in it.</summary>
        public event Action<Braveren.AppFramework.ValuePropertyBase, string> BagChanged;

        /// <summary>The value properties of the bag; the stand-in's holds none.</summary>
        public Braveren.AppFramework.ValuePropertyBag TheBag { get; private set; }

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

        public void GetActionsForModifiedProperty(Braveren.AppFramework.ValuePropertyBase property, out object action, out object parameterIds)
        {
            action = null;
            parameterIds = null;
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

        public void CopyKeyframe(Braveren.AppFramework.ValuePropertyBase property) { }

        public void PasteKeyframe(Braveren.AppFramework.ValuePropertyBase property, out object action, bool withLocked)
        {
            action = null;
        }

        public bool CanPasteKeyframe(Braveren.AppFramework.ValuePropertyBase property)
        {
            return false;
        }

        public void SetBoolPropertyValue(int parameterId, bool value) { }
    }
}
