// Stand-in for the host's effect engine and editor services as the effect and transition editors
// call them: effects, their operator properties, parameters and keyframes, the effect commands,
// the editor descriptions and the property bag that lays a property out for editing. Only the
// members the components call; the engine keeps what it is given and hands it back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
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

    /// <summary>
    /// A keyframe: its point, the points of its handles and its interpolation. A value, as the
    /// host's is: an action's key left unset reads as one with no point and no handles.
    /// </summary>
    public struct Keyframe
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
    /// editor description; it reports the user's edits as keyframe actions. The stand-in lays out
    /// one value property per parameter, whose ID is the parameter's bag value id, and keeps the
    /// group states it is given.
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

        /// <summary>The value properties the property is laid out as, one per parameter.</summary>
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

        /// <summary>
        /// The operator's presets, read from the property's XML (and the engine stand-in's
        /// description); one list, refilled for each property, so that a presets list bound to it
        /// follows the effect laid out.
        /// </summary>
        public IList<IOperatorPreset> Presets { get; } = new System.Collections.ObjectModel.ObservableCollection<IOperatorPreset>();

        /// <summary>The ids of the presets offered; null offers them all.</summary>
        public List<int> PresetsFilter { get; set; }

        /// <summary>
        /// Lays a property out without being given an editor description (a formatter): its presets
        /// are those of its operator's description, as the engine stand-in describes it, as Fill takes them.
        /// </summary>
        public void Init(IOperatorProperty property, int editorDescriptorID, bool extendedKeyframes)
        {
            Fill(property, property == null ? null : new Braveren.PinnacleServices.EngineEffectManager().GetEditorDescription(property.ID), editorDescriptorID, false, extendedKeyframes);
        }

        /// <summary>
        /// Lays the property out: per parameter not ignored, a ValuePropertyDouble over its range
        /// for a number, a ValueProperty of its value otherwise, showing the value at CurrentPos.
        /// </summary>
        void Layout(IOperatorProperty property)
        {
            Property = property;
            TheBag = new ValuePropertyBag(string.Empty);
            Presets.Clear();
            TheSubProps.Clear();
            // A formatter may be laid out before it has a property.
            if (property == null)
                return;
            foreach (IParameter parameter in property.Parameters)
            {
                if (IgnoreParameterIDs != null && IgnoreParameterIDs.Contains(parameter.ID))
                    continue;
                string id = GetBagValueID(parameter.ID);
                ParameterValue value = parameter.InterpolatedValue(CurrentPos);
                ValuePropertyBase valueProperty = new ValueProperty<ParameterValue>(id, value);
                if (value is TypedParameterValue<double>)
                {
                    double min, max, defaultValue, step;
                    property.GetNumericParameterInfo(parameter.ID, out min, out max, out defaultValue, out step);
                    valueProperty = new ValuePropertyDouble(id, string.Empty, min, max, ((TypedParameterValue<double>)value).Value);
                }
                valueProperty.ID = id;
                valueProperty.Parent = TheBag;
                valueProperty.ChangeEvent += OnValueChanged;
                TheBag.Add(valueProperty);
            }
            LayoutSubProps(property);
            AddPresets(property.XML);
        }

        /// <summary>
        /// Gives each nested operator under a parameter of the property (the mask's groups, a
        /// group's shapes) a bag in TheSubProps, at its index in the parameter's list, laid out as
        /// this one; a bag kept at that index for an operator with the same id and parameters
        /// shows the new values instead.
        /// </summary>
        void LayoutSubProps(IOperatorProperty property)
        {
            Dictionary<int, List<OperatorPropertyBag>> kept = new Dictionary<int, List<OperatorPropertyBag>>(TheSubProps);
            TheSubProps.Clear();
            foreach (IParameter parameter in property.Parameters)
            {
                TypedParameterValue<IOperatorProperty[]> nested = parameter.InterpolatedValue(MTime.Zero) as TypedParameterValue<IOperatorProperty[]>;
                if (nested == null || nested.Value == null)
                    continue;
                List<OperatorPropertyBag> keptBags;
                kept.TryGetValue(parameter.ID, out keptBags);
                TheSubProps[parameter.ID] = nested.Value.Select((sub, index) =>
                {
                    OperatorPropertyBag bag = keptBags != null && index < keptBags.Count ? keptBags[index] : null;
                    // A kept bag laid out for the same operator shows the new values; any other is laid out anew.
                    if (bag != null && bag.Property != null && sub != null && bag.Property.ID == sub.ID
                        && bag.Property.Parameters.Select(p => p.ID).SequenceEqual(sub.Parameters.Select(p => p.ID)))
                    {
                        bag.CurrentPos = CurrentPos;
                        bag.UpdateValues(sub);
                        return bag;
                    }
                    bag = new OperatorPropertyBag { CurrentPos = CurrentPos };
                    bag.InitBySubProp(sub, index, true, true);
                    return bag;
                }).ToList();
            }
        }

        /// <summary>Adds the presets the XML holds.</summary>
        void AddPresets(XmlDocument xml)
        {
            if (xml != null)
                foreach (XmlElement preset in xml.GetElementsByTagName(OperatorXMLTags.UIDesc_Preset_NodeName))
                    Presets.Add(new OperatorPreset(Presets.Count, preset));
        }

        // True while the bag writes the values itself: that is no edit.
        bool _updating;

        /// <summary>
        /// A value property changed: BagChanged tells the owner; a keyframe switch becomes the
        /// parameter action for the parameter and those locked to it, any other change the keyframe
        /// actions of GetActionsForModifiedProperty, committed once the value stops changing.
        /// </summary>
        void OnValueChanged(ValuePropertyBase sender, string propertyName)
        {
            if (_updating)
                return;
            if (BagChanged != null)
                BagChanged(sender, propertyName);

            if (propertyName == "KeyframesEnabled")
            {
                IParameter parameter = Property.GetParameter(GetParameterIDForValueProperty(sender));
                if (parameter != null && ParameterAction != null)
                    ParameterAction(parameter.KeyframesEnabled ? OperatorParameterAction.eUserPropActn_Disable_Keyframe : OperatorParameterAction.eUserPropActn_Enable_Keyframe,
                                    CurrentPos, GetLocksIDS(sender).ToArray());
                return;
            }
            object actions, parameterIds;
            GetActionsForModifiedProperty(sender, out actions, out parameterIds);
            if (actions != null && ParametersChanged != null)
                ParametersChanged((OperatorInterpolationAction[])actions, !sender.Changing);
        }

        /// <summary>A preset element of the operator's XML description.</summary>
        class OperatorPreset : IOperatorPreset
        {
            readonly XmlElement _element;

            public OperatorPreset(int presetId, XmlElement element)
            {
                PresetID = presetId;
                _element = element;
            }

            public int PresetID { get; private set; }

            public string PresetName
            {
                get { return _element.GetAttribute(OperatorXMLTags.UIDesc_Preset_Name); }
            }

            /// <summary>The value of the preset's parameter element with the id; null when it has none.</summary>
            public string GetParameterValue(int parameterId)
            {
                foreach (XmlElement parameter in _element.GetElementsByTagName(OperatorXMLTags.UIDesc_Preset_Parameter_NodeName))
                    if (parameter.GetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_ID) == parameterId.ToString())
                        return parameter.GetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_Value);
                return null;
            }
        }

        /// <summary>The ids of the parameters a value property shows.</summary>
        public int[] GetPropertyIDs(ValuePropertyBase property)
        {
            int id = GetParameterIDForValueProperty(property);
            return id < 0 ? new int[0] : new[] { id };
        }

        /// <summary>The id of the parameter a value property of the bag shows; -1 for any other.</summary>
        public int GetParameterIDForValueProperty(ValuePropertyBase property)
        {
            return TheBag != null && TheBag.ValuePropertyList.Contains(property) ? int.Parse(property.ID) : -1;
        }

        /// <summary>The keyframe actions that toggle the keyframe at the current position.</summary>
        public void GetToggleKeyframeAction(ValuePropertyBase property, out object actions, out object action)
        {
            actions = ToggleKeyframeActions(GetPropertyIDs(property));
            action = null;
        }

        /// <summary>
        /// Per parameter: a keyframe at the current position is deleted, else one is added there
        /// with the parameter's value; null for no parameter.
        /// </summary>
        object ToggleKeyframeActions(IList<int> parameterIds)
        {
            if (parameterIds.Count == 0)
                return null;
            return parameterIds.Select(id =>
            {
                IParameter parameter = Property.GetParameter(id);
                bool atKey = parameter.Keyframes != null && parameter.Keyframes.Any(k => k.key.Time == CurrentPos);
                return new OperatorInterpolationAction
                {
                    type = atKey ? OperatorInterpolationActionType.DeleteKeyframePoint : OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                    ParameterID = id,
                    key = new Keyframe(new ParameterPoint(atKey ? null : parameter.InterpolatedValue(CurrentPos), CurrentPos))
                };
            }).ToArray();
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

        /// <summary>
        /// The keyframe actions (OperatorInterpolationAction[]) or the parameter action a changed
        /// value property asks for: its new value as a key at the current position when the
        /// parameter is keyframed, else set throughout as a key at time zero; null for a value
        /// property the bag does not hold.
        /// </summary>
        public void GetActionsForModifiedProperty(ValuePropertyBase property, out object actions, out object parameterIds)
        {
            actions = null;
            parameterIds = null;
            int id = GetParameterIDForValueProperty(property);
            IParameter parameter = id < 0 ? null : Property.GetParameter(id);
            if (parameter == null)
                return;
            ParameterValue value = property is ValuePropertyDouble ? NumericValuePropertyToParameterValue(property) : ((ValueProperty<ParameterValue>)property).Value;
            actions = new[]
            {
                new OperatorInterpolationAction
                {
                    type = parameter.KeyframesEnabled ? OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables : OperatorInterpolationActionType.Set,
                    ParameterID = id,
                    key = new Keyframe(new ParameterPoint(value, parameter.KeyframesEnabled ? CurrentPos : MTime.Zero))
                }
            };
            parameterIds = new[] { id };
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
            return new ValuePropertyDouble(name, hint, min, max, value);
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
            Layout(property);
            // The engine stand-in's operators name their presets in their editor description.
            if (property != null && description is Braveren.PinnacleServices.EngineOperatorEditorDescription)
                AddPresets(((Braveren.PinnacleServices.EngineOperatorEditorDescription)description).XML);
        }

        /// <summary>Shows the property's values at the current position in the value properties laid out.</summary>
        public void UpdateValues(IOperatorProperty property)
        {
            Property = property;
            if (TheBag == null || property == null)
                return;
            _updating = true;
            foreach (ValuePropertyBase valueProperty in TheBag.ValuePropertyList)
            {
                IParameter parameter = property.GetParameter(GetParameterIDForValueProperty(valueProperty));
                ParameterValue value = parameter == null ? null : parameter.InterpolatedValue(CurrentPos);
                if (valueProperty is ValuePropertyDouble && value is TypedParameterValue<double>)
                    ((ValuePropertyDouble)valueProperty).Value = ((TypedParameterValue<double>)value).Value;
                else if (valueProperty is ValueProperty<ParameterValue> && value != null)
                    ((ValueProperty<ParameterValue>)valueProperty).Value = value;
            }
            LayoutSubProps(property);
            _updating = false;
        }

        public void Clear()
        {
            Property = null;
            TheBag = null;
            Presets.Clear();
            TheSubProps.Clear();
        }

        // What follows is what the mask editor calls: a bag over a nested (sub) operator, its
        // keyframe gestures and the selection among its nested bags. The stand-in keeps the
        // property and the values it is given; of the gestures it turns the keyframe toggle into
        // actions.

        /// <summary>The bags of the nested operators, by the id of the parameter that holds them.</summary>
        public Dictionary<int, List<OperatorPropertyBag>> TheSubProps { get; } = new Dictionary<int, List<OperatorPropertyBag>>();

        public ParameterPointTimeTypes ParameterPointTimeType { get; set; }

        /// <summary>Lays out the nested operator as Init does, its own nested operators in TheSubProps.</summary>
        public void InitBySubProp(IOperatorProperty property, int index, bool extendedParameters, bool extendedKeyframes)
        {
            Layout(property);
        }

        public void UpdateValues(IOperatorProperty property, bool keepKeyframes)
        {
            UpdateValues(property);
        }

        /// <summary>
        /// The index of the nested operator selected under the parameter: the host selects the one
        /// added last, so the last the parameter holds in the bag's property; -1 while it holds none.
        /// </summary>
        public int GetSubPropSelectIndex(int parameterId)
        {
            IParameter parameter = Property == null ? null : Property.GetParameter(parameterId);
            TypedParameterValue<IOperatorProperty[]> nested = parameter == null ? null : parameter.InterpolatedValue(MTime.Zero) as TypedParameterValue<IOperatorProperty[]>;
            return nested == null || nested.Value == null ? -1 : nested.Value.Length - 1;
        }

        /// <summary>The id of the value property that shows the parameter.</summary>
        public string GetBagValueID(int parameterId)
        {
            return parameterId.ToString();
        }

        /// <summary>The ids of the parameters locked together with the property, itself included.</summary>
        public IList<int> GetLocksIDS(Braveren.AppFramework.ValuePropertyBase property)
        {
            PropertyLocking locking = property.PropertyLocking;
            IEnumerable<ValuePropertyBase> locked = locking != null && locking.IsLocked && locking.LockedProperties != null ? locking.LockedProperties : new ValuePropertyBase[0];
            return new[] { property }.Concat(locked).Select(GetParameterIDForValueProperty).Where(id => id >= 0).Distinct().ToList();
        }

        /// <summary>The keyframe toggle's actions, for the parameters locked with the property too when withLocked.</summary>
        public void GetToggleKeyframeAction(Braveren.AppFramework.ValuePropertyBase property, out object action, out object parameterIds, bool withLocked)
        {
            IList<int> ids = withLocked ? GetLocksIDS(property) : GetPropertyIDs(property);
            action = ToggleKeyframeActions(ids);
            parameterIds = ids.ToArray();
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
