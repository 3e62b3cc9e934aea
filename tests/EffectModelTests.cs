/*
 * Tests for the effect and transition editor models, run against in-memory fakes. The constructor
 * publishes one Engine as the command registry, effect manager and operator manager, and a Gate as
 * the feature helper; Dispose unpublishes them. xUnit builds a new instance for each test, so
 * every test starts with an empty Engine.Done and a closed Gate. Editor() creates the model
 * through the interface registry, points it at the engine and hands it an Fx whose Prop carries
 * the Blur id, the only operator the engine describes. Each command the model runs is a Cmd
 * recorded in Engine.Done, and the tests read back what the model passed into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class EffectModelTests : IDisposable
{
    /// <summary>
    /// One fake serves as every command type the models ask for. Each setter only stores its
    /// argument, so a test can inspect what the model put into the command after Execute has
    /// recorded it.
    /// </summary>
    class Cmd : IEffectPropertySetCommand, IEffectInterpolationCommand, IEffectPropertyParameterCommand, IEffectPropertyPresetCommand
    {
        public ID EffectId { get; set; }
        public bool Simulate { get; set; }
        public bool SyncKeyframes { get; set; }
        public MTime KeySnapTolerance { get; set; }
        public MTime EffectDuration { get; set; }
        public bool SubCommand { get; set; }
        public IOperatorProperty NewProp;
        public OperatorParameterAction Action;
        public int[] Ids;
        public MTime? Position;
        /// <summary>
        /// Starts non-null so a test can tell "SetPresetName was called with null" apart from
        /// "never called".
        /// </summary>
        public string Preset = "none set";
        public OperatorInterpolationAction[] Actions;
        public void SetNewProp(IOperatorProperty property) { NewProp = property; }
        public void SetActions(OperatorInterpolationAction[] actions) { Actions = actions; }
        public void SetAction(OperatorParameterAction action) { Action = action; }
        public void SetParameterIDs(int[] parameterIds) { Ids = parameterIds; }
        public void SetPosition(MTime position) { Position = position; }
        public void SetPresetName(string presetName) { Preset = presetName; }
        public bool CanDo() { return true; }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) { return true; }
        public void Execute(object parameter) { }
    }

    /// <summary>
    /// One object backs the command sequence and all three published services, so commands the
    /// model runs through any of them land in the same Done list.
    /// </summary>
    class Engine : ICommandRegistry, ICommandSequence, IEffectManager, IOperatorManager
    {
        public readonly List<ICommand> Done = new List<ICommand>();
        public OperatorId Described;
        public Prop Original;
        public event EventHandler<CommandExecutingEventArgs> CommandExecuting;
        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;
        public void CancelSimulation() { }
        /// <summary>
        /// Always builds a Cmd. If Cmd does not implement the requested T, the as-cast yields null.
        /// </summary>
        public T CreateCommand<T>() where T : class, Braveren.PinnacleServices.Commands.ICommand { return new Cmd() as T; }
        public bool TryLockContext(ICommand command, int timeout) { return true; }
        public bool CanExecute(ICommand command) { return true; }
        /// <summary>
        /// Records the command in execution order and reports success. The tests index Done[0],
        /// Done[1] and so on in the order the edits were made.
        /// </summary>
        public bool Execute(ICommand command) { Done.Add(command); return true; }
        public void ExecuteAsync(ICommand command, object callback, object state) { }
        public uint UndoCount { get { return 0; } }
        public void Wind(int steps) { }
        /// <summary>
        /// Only the Described id (Blur) gets a description. Any other id gets null, which lets a
        /// test force the model onto the effect's own description.
        /// </summary>
        public IOperatorEditorDescription GetEditorDescription(OperatorId id) { return id == Described ? new Desc() : null; }
        /// <summary>
        /// Ignores the id and hands back Original. The preset test uses it as the operator's
        /// default parameter values.
        /// </summary>
        public IOperatorProperty GetOperatorProperties(OperatorId id) { return Original; }
        public bool IsLocked(OperatorId id) { return false; }
        public IOperatorTypeDescription GetOperatorTypeDescription(OperatorId id) { return null; }
    }

    class Desc : IOperatorEditorDescription { public CustomEditorType CustomEditor { get { return CustomEditorType.None; } } public string name { get { return null; } } public IList<IOperatorEditorElement> Elements { get { return null; } } }

    /// <summary>
    /// Every feature name answers with the same Enabled flag, so one switch opens or closes all
    /// gated features.
    /// </summary>
    class Gate : IPixieHelper
    {
        public bool Enabled;
        public bool this[string feature] { get { return Enabled; } }
        public void RaiseFeaturePropertyChanged(string feature) { }
    }

    internal class Param : IParameter
    {
        /// <summary>
        /// Each value in keys becomes a linear keyframe at time k, holding the parameter's value.
        /// For example, Param(1, 0, 5, 20) has keys at 5 and 20.
        /// </summary>
        public Param(int id, double value, params double[] keys)
        {
            ID = id;
            Value = value;
            Keyframes = keys.Select(k => new Keyframe(new ParameterPoint(Val(value), k)) { Interpolation = InterpolationTypes.eInterp_Linear }).ToList();
            // A parameter counts as keyframed exactly when at least one key time was given.
            KeyframesEnabled = keys.Length > 0;
        }
        public int ID { get; private set; }
        public double Value;
        public ParameterType ValueType { get { return ParameterType.eParmType_Double; } }
        public bool IsActivated { get { return true; } }
        public InterpolationTypes SupportedInterpolationTypes { get { return InterpolationTypes.eInterp_Linear; } }
        public bool KeyframesEnabled { get; set; }
        public IList<Keyframe> Keyframes { get; private set; }
        /// <summary>
        /// Returns Value for every time, so interpolation never changes what the model reads.
        /// </summary>
        public ParameterValue InterpolatedValue(MTime time) { return Val(Value); }
        static ParameterValue Val(double v) { return new TypedParameterValue<double>(ParameterType.eParmType_Double, v); }
    }

    internal class Prop : IOperatorProperty
    {
        public Prop(params Param[] parameters) { Parameters = parameters.ToList<IParameter>(); }
        public OperatorId ID { get; set; }
        public XmlDocument XML { get; set; }
        public MTime Duration { get; set; }
        public IList<IParameter> Parameters { get; private set; }
        /// <summary>
        /// Returns the first parameter with the id, or null when none has it.
        /// </summary>
        public IParameter GetParameter(int id) { return Parameters.FirstOrDefault(p => p.ID == id); }
        public MTime LockTime { get { return MTime.Unassigned; } }
        public bool IsActive { get { return true; } }
        /// <summary>
        /// Reports zero for min, max, default and step alike.
        /// </summary>
        public void GetNumericParameterInfo(int parameterId, out double min, out double max, out double defaultValue, out double step) { min = max = defaultValue = step = 0; }
    }

    /// <summary>
    /// One fake stands in for both effects and transitions. GetProperty returns Prop for any
    /// category, and GetEditorDescription returns whatever the test put in Own.
    /// </summary>
    class Fx : IEffect, ITransition, IAccessProperty
    {
        public Prop Prop;
        public IOperatorEditorDescription Own;
        public ID ObjectId { get; } = new ID();
        public string Name { get; set; }
        public SourceCategories Categories { get; set; } = SourceCategories.Video;
        public ChangeCount ObjectVersion { get; } = new ChangeCount();
        public bool IsSelect { get { return false; } }
        public IOperatorProperty GetProperty(SourceCategories category) { return Prop; }
        public T As<T>() where T : class { return this as T; }
        public IOperatorEditorDescription GetEditorDescription(SourceCategories category) { return Own; }
        public bool IsExternEffect { get { return false; } }
        public Braveren.AppFramework.ICacheRequest GetImage(Braveren.AppFramework.DelayLoadedMrThumbnail t, ImageParameters p, ThumbnailRequestOptions o, object c) { return null; }
        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint i) { return MTime.Zero; }
        public MTime GetMarkerDuration(uint i) { return MTime.Zero; }
        public string GetMarkerProperty(uint i, string name) { return null; }
        public string GetMetadata(string name) { return null; }
        public bool Is<T>() where T : class { return this is T; }
    }

    /// <summary>
    /// Random GUIDs, but static, so every test in this class shares the same Blur id during one
    /// run.
    /// </summary>
    static readonly OperatorId Blur = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
    /// <summary>
    /// Blur is the one operator the engine describes, so any Prop given this id passes the model's
    /// description check.
    /// </summary>
    readonly Engine _engine = new Engine { Described = Blur };
    readonly Gate _gate = new Gate();

    public EffectModelTests()
    {
        PublicInterface.Publish<ICommandRegistry>(_engine);
        PublicInterface.Publish<IEffectManager>(_engine);
        PublicInterface.Publish<IOperatorManager>(_engine);
        PublicInterface.Publish<IPixieHelper>(_gate);
    }

    /// <summary>
    /// Removes the services the constructor published, so fakes do not carry over into the next
    /// test.
    /// </summary>
    public void Dispose()
    {
        PublicInterface.Unpublish<ICommandRegistry>();
        PublicInterface.Unpublish<IEffectManager>();
        PublicInterface.Unpublish<IOperatorManager>();
        PublicInterface.Unpublish<IPixieHelper>();
    }

    /// <summary>
    /// Registers EffectModel before asking for an IEffectModel, then builds it through the
    /// registry. It sets the command sequence and keyframe mode before assigning the effect, and
    /// stamps prop with Blur so the engine's description check accepts it.
    /// </summary>
    EffectModel Editor(Prop prop, out Fx effect)
    {
        ClassTypeImplementingInterface.Publish<IEffectModel>(typeof(EffectModel));
        var model = (EffectModel)ClassTypeImplementingInterface.CreateInstance<IEffectModel>();
        model.CommandSequence = _engine;
        model.AllowKeyframes = EffectModelKeyframeMode.Enabled;
        prop.ID = Blur;
        effect = new Fx { Prop = prop };
        model.TheEffect = effect;
        return model;
    }

    [Fact]
    public void EffectEditorStepsThroughTheKeyframesOfAllParameters()
    {
        Fx effect;
        // Keyframe times are 5 and 20 for parameter 1, and 15 and 30 for parameter 2. Stepping
        // must merge both lists.
        var prop = new Prop(new Param(1, 0, 5, 20), new Param(2, 0, 15, 30));
        var model = Editor(prop, out effect);
        Assert.Same(prop, model.EffectPropertyBag.Property);
        Assert.True(model.KeyframesEnabled);

        // From 10, the next key across all parameters is 15 (parameter 2), then 20. Going back
        // from 20 gives 15.
        model.CurrentPos = 10;
        model.NextKeyframe();
        Assert.Equal(15.0, model.CurrentPos.Seconds);
        model.NextKeyframe();
        Assert.Equal(20.0, model.CurrentPos.Seconds);
        model.PreviousKeyframe();
        Assert.Equal(15.0, model.CurrentPos.Seconds);
        // At 30, the last key of all, NextKeyframe is expected to leave the position unchanged.
        model.CurrentPos = 30;
        model.NextKeyframe();
        Assert.Equal(30.0, model.CurrentPos.Seconds);
    }

    [Fact]
    public void AnEffectIsLaidOutByParameterAndAnEditRunsAsAnActionThroughTheCommandSequence()
    {
        Fx effect;
        // Parameter 1 has no keys, while parameter 7 has a key at 3, so only 7 is keyframed.
        var model = Editor(new Prop(new Param(1, 0.5), new Param(7, 2, 3)), out effect);
        // Initialize builds TheBag. The test expects one value property per parameter, in the
        // Prop's order, mapped back to ids 1 and 7.
        model.Initialize(new MVCInfo());
        var bag = model.EffectPropertyBag;
        Assert.Equal(new[] { 1, 7 }, model.TheBag.ValuePropertyList.Select(bag.GetParameterIDForValueProperty));

        // A plain parameter is set throughout; a keyframed one gets a key at the position.
        model.CurrentPos = 3;
        ((ValuePropertyDouble)model.TheBag[0]).Value = 0.8;
        ((ValuePropertyDouble)model.TheBag[1]).Value = 4;
        // The two edits produce two commands in the order they were made. Each command carries
        // exactly one interpolation action.
        var set = ((Cmd)_engine.Done[0]).Actions.Single();
        var key = ((Cmd)_engine.Done[1]).Actions.Single();
        // The unkeyed parameter is expected to get a Set action at time 0. The keyframed one gets
        // AddOrModifyKeyAndAnchorables at the current position, 3.
        Assert.Equal(new object[] { 1, OperatorInterpolationActionType.Set, 0.8, 0.0 }, new object[] { set.ParameterID, set.type, ((TypedParameterValue<double>)set.key.key.Value).Value, set.key.key.Time.Seconds });
        Assert.Equal(new object[] { 7, OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, 4.0, 3.0 }, new object[] { key.ParameterID, key.type, ((TypedParameterValue<double>)key.key.key.Value).Value, key.key.key.Time.Seconds });
        Assert.Same(effect.ObjectId, ((Cmd)_engine.Done[1]).EffectId);
        // An edit is expected to reset the preset to the no-preset entry.
        Assert.Equal("Effect_NoPreset", model.CurrentPreset);
    }

    [Fact]
    public void ThePresetsListBoundBeforeAnEffectShowsThePresetsOfTheEffectLoaded()
    {
        Fx effect;
        var model = Editor(new Prop(), out effect);
        // As the presets combo binds it, before the next effect comes.
        var shown = model.EffectPropertyBag.Presets;
        var xml = new XmlDocument();
        // Builds operator XML with one preset node whose name attribute is "Warm", using the
        // model's own tag names.
        xml.LoadXml("<Op><" + OperatorXMLTags.UIDesc_Preset_NodeName + " " + OperatorXMLTags.UIDesc_Preset_Name + "=\"Warm\" /></Op>");
        model.TheEffect = new Fx { Prop = new Prop { ID = Blur, XML = xml } };
        Assert.Equal(new[] { "Warm" }, shown.Select(p => p.PresetName));
    }

    [Fact]
    public void TransitionEditorShowsItsTransitionAndReplacesItsPropertyByCommand()
    {
        ClassTypeImplementingInterface.Publish<ITransitionModel>(typeof(TransitionModel));
        var model = (TransitionModel)ClassTypeImplementingInterface.CreateInstance<ITransitionModel>();
        model.CommandSequence = _engine;
        // Duration is set before the transition is assigned. The test expects it to reach the
        // transition property, so 4 seconds.
        model.Duration = 4;
        var fade = new Fx { Prop = new Prop { ID = Blur } };
        model.TheTransition = fade;
        Assert.Same(fade.Prop, model.EffectPropertyBag.Property);
        Assert.Equal(4.0, model.TheTransitionProperty.Duration.Seconds);

        var edited = new Prop();
        // Assigning a property is expected to run exactly one command. That command carries the
        // transition's id, the new property and the model's duration.
        model.TheTransitionProperty = edited;
        var cmd = (Cmd)_engine.Done.Single();
        Assert.Same(fade.ObjectId, cmd.EffectId);
        Assert.Same(edited, cmd.NewProp);
        Assert.Equal(4.0, cmd.EffectDuration.Seconds);
        Assert.Equal("Effect_NoPreset", model.CurrentPreset);

        // Clearing the transition is expected to clear the bag's property too.
        model.TheTransition = null;
        Assert.Null(model.EffectPropertyBag.Property);
    }

    [Fact]
    public void AnOperatorWithoutEditorDescriptionIsDropped()
    {
        Fx effect;
        var model = Editor(new Prop(), out effect);
        Assert.NotNull(model.TheEffect);

        // Without the manager's description the effect's own one is used; without both it goes.
        effect.Prop.ID = new OperatorId(Guid.NewGuid(), Guid.Empty, Guid.Empty);
        effect.Own = new Desc();
        // Each assignment of EditorDescriptorID is where the test expects the model to re-check
        // the descriptions. First it is set with Own present, then with Own null.
        model.EditorDescriptorID = 1;
        Assert.Same(effect, model.TheEffect);
        effect.Own = null;
        model.EditorDescriptorID = 2;
        Assert.Null(model.TheEffect);
        Assert.Null(model.EffectPropertyBag.Property);

        var fade = new Fx { Prop = new Prop() };
        // The default Prop id is not Blur and Own is null, so the transition is expected to be
        // refused at once. No services beyond the published ones are set up for it.
        var transition = new TransitionModel { TheTransition = fade };
        Assert.Null(transition.TheTransition);
    }

    [Fact]
    public void KeyframesCanBeEnabledOnlyWithTheFeatureAndAKeyframableParameter()
    {
        Fx effect;
        // Parameter 1 has no keys, so keyframes start switched off.
        var model = Editor(new Prop(new Param(1, 0)), out effect);
        Assert.False(model.KeyframesEnabled);
        Assert.False(model.CanEnableKeyframes);
        // Opening the Gate is what makes keyframes allowed in Enabled mode. Extended mode is then
        // expected to report false.
        _gate.Enabled = true;
        Assert.True(model.CanEnableKeyframes);
        model.AllowKeyframes = EffectModelKeyframeMode.Extended;
        Assert.False(model.CanEnableKeyframes);

        // A property with no parameters leaves nothing to keyframe, even with the feature open.
        var none = new Prop();
        none.ID = Blur;
        model.AllowKeyframes = EffectModelKeyframeMode.Enabled;
        model.TheEffect = new Fx { Prop = none };
        Assert.False(model.CanEnableKeyframes);
    }

    [Fact]
    public void SwitchingKeyframesOnSendsAllParametersAtThePositionAndClearsThePreset()
    {
        Fx effect;
        var model = Editor(new Prop(new Param(1, 0), new Param(7, 0)), out effect);
        model.CurrentPos = 3;
        // Switching on is expected to send one parameter command. It names every parameter id,
        // carries the current position of 3 and resets the preset.
        model.KeyframesEnabled = true;
        var on = (Cmd)_engine.Done.Single();
        Assert.Equal(OperatorParameterAction.eUserPropActn_Enable_Keyframe, on.Action);
        Assert.Equal(new[] { 1, 7 }, on.Ids);
        Assert.Equal(3.0, on.Position.Value.Seconds);
        Assert.Equal("Effect_NoPreset", model.CurrentPreset);

        // Switching off needs no position; with the reset disabled the preset stays.
        model.CurrentPreset = "Warm";
        model.DisableResetPresetOnParamChange = true;
        // Switching off is expected to call no SetPosition, so Position stays null. With
        // DisableResetPresetOnParamChange set, "Warm" survives.
        model.KeyframesEnabled = false;
        var off = (Cmd)_engine.Done.Last();
        Assert.Equal(OperatorParameterAction.eUserPropActn_Disable_Keyframe, off.Action);
        Assert.Null(off.Position);
        Assert.Equal("Warm", model.CurrentPreset);
    }

    [Fact]
    public void PresetEntriesMapToPresetNamesAndAVirtualEffectOnlyReportsThem()
    {
        Fx effect;
        var model = Editor(new Prop(), out effect);
        var supplied = new Cmd();
        // The handler supplies its own command only while "Warm" is being applied. For other
        // presets the model must create its own command.
        model.EffectPresetApplying += (s, e) => { if (model.CurrentPreset == "Warm") e.Command = supplied; };
        model.CurrentPreset = "Warm";
        // Choosing the no-preset entry and calling ResetPreset each run a command whose preset
        // name is set to null. That gives the expected "Warm", null, null.
        model.CurrentPreset = "Effect_NoPreset";
        model.ResetPreset();
        Assert.Same(supplied, _engine.Done[0]);
        Assert.Equal(new[] { "Warm", null, null }, _engine.Done.Select(c => ((Cmd)c).Preset));

        var reported = new List<string>();
        model.VirtualPropertyChanged += (name, actions, commit) => reported.Add(name);
        // Once virtual, a preset change is expected only to be reported through
        // VirtualPropertyChanged. Done stays at the three earlier commands.
        model.IsVirtual = true;
        model.CurrentPreset = "Cold";
        Assert.Equal(new[] { "Cold" }, reported);
        Assert.Equal(3, _engine.Done.Count);
    }

    [Fact]
    public void AnEffectWithoutTheVideoFlagCountsAsAudio()
    {
        Fx effect;
        var model = Editor(new Prop(), out effect);
        // Clearing the categories makes the model treat the effect as audio. With no effect at
        // all, the category is None.
        effect.Categories = SourceCategories.None;
        Assert.Equal(SourceCategories.Audio, model.EffectCategory);
        model.TheEffect = null;
        Assert.Equal(SourceCategories.None, model.EffectCategory);
    }

    [Fact]
    public void APresetHoldsOnlyTheParametersThatDifferFromTheOperatorsDefaults()
    {
        Fx effect;
        var model = Editor(new Prop(), out effect);
        // The effect is cleared and Duration set to 4 before the new effect arrives. The keyframe
        // position below is measured against that duration.
        model.TheEffect = null;
        model.Duration = 4;
        var prop = new Prop(new Param(1, 1.0), new Param(2, 3.0, 1)) { ID = Blur };
        // The defaults match parameter 1 (1.0) but not parameter 2 (0.0 against 3.0), so only
        // parameter 2 should enter the preset.
        _engine.Original = new Prop(new Param(1, 1.0), new Param(2, 0.0));
        model.TheEffect = new Fx { Prop = prop };

        XmlDocument preset = model.GetCurrentPropAsPreset();
        var parameter = (XmlElement)preset.GetElementsByTagName(OperatorXMLTags.UIDesc_Preset_Parameter_NodeName).Cast<XmlNode>().Single();
        Assert.Equal("2", parameter.GetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_ID));
        // The value is written with two decimals: 3.0 gives "3.00".
        Assert.Equal("3.00", parameter.GetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_Value));
        var key = (XmlElement)parameter.FirstChild;
        // The key position is written as a fraction of the duration: the key at 1 divided by a
        // duration of 4 gives 0.25.
        Assert.Equal("0.25", key.GetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Position));
        Assert.Equal("Linear", key.GetAttribute(OperatorXMLTags.UIDesc_Preset_Keyframe_Interpolation));
    }
}
