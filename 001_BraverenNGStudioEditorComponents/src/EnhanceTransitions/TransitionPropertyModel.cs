using System;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents.EnhanceEffects;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
	/// <summary>
	/// Editor model of a transition: shows the transition's video property and turns the edits
	/// into undoable commands on the transition, as EffectModel does for an effect.
	/// </summary>
	public class TransitionModel : EffectPropertyModel, ITransitionModel
	{
		private ITransition _transition;

		/// <summary>
		/// Initializes a new instance of the TransitionModel class.
		/// </summary>
		public TransitionModel()
		{
			Duration = MTime.Unassigned;
			FrameLength = MTime.Zero;
			_EffectPropertyBag.QueryCustomUI += OnQueryCustomUI;
			_EffectPropertyBag.MorphingTransitionEdit += OnMorphingTransitionEdit;
		}

		public ICommandSequence CommandSequence { get; set; }

		public EffectModelKeyframeMode AllowKeyframes { get; set; }

		public bool ExtendedParameters { get; set; }

		/// <summary>
		/// Gets or sets the transition's duration; it is applied to the property each time it is read.
		/// </summary>
		public MTime Duration { get; set; }

		public MTime FrameLength { get; set; }

		public event EventHandler ChangingProperties;

		public event EventHandler<EffectPresetApplyingEventArgs> EffectPresetApplying;

		/// <summary>The transition's custom user interface is asked for; the sender is this model.</summary>
		public event EventHandler QueryCustomUI;
		void OnQueryCustomUI(object sender, EventArgs e)
		{
			if (QueryCustomUI != null)
				QueryCustomUI(this, new EventArgs());
		}

		/// <summary>The morphing transition's points are to be edited; the sender is this model.</summary>
		public event EventHandler MorphingTransitionEdit;
		void OnMorphingTransitionEdit(object sender, EventArgs e)
		{
			if (MorphingTransitionEdit != null)
				MorphingTransitionEdit(this, new EventArgs());
		}

		/// <summary>
		/// Setting a transition lays its property out for editing; a transition whose property
		/// cannot be edited is dropped, as is null.
		/// </summary>
		public ITransition TheTransition
		{
			get { return _transition; }
			set
			{
				if (_transition == value)
					return;

				_transition = value;
				if (_transition == null)
				{
					Deinit();
				}
				else if (!Init(TheTransitionProperty, 0, ExtendedParameters, AllowKeyframes == EffectModelKeyframeMode.Extended))
				{
					TheTransition = null;
					return;
				}
				OnPropertyChanged("TheTransition");
			}
		}

		/// <summary>
		/// Reading fetches the transition's video property with Duration applied. Setting sends an
		/// undoable command that replaces the property; nothing changes here until the engine does.
		/// </summary>
		public IOperatorProperty TheTransitionProperty
		{
			get
			{
				if (_transition == null)
					return null;

				IOperatorProperty property = _transition.GetProperty(SourceCategories.Video);
				if (property != null)
					property.Duration = Duration;
				return property;
			}
			set
			{
				if (_transition == null)
					return;

				ResetCurrentPreset();

				IEffectPropertySetCommand command = PublicInterface.Get<ICommandRegistry>().CreateCommand<IEffectPropertySetCommand>();
				if (command != null)
				{
					command.EffectId = _transition.ObjectId;
					command.Simulate = false;
					command.EffectDuration = Duration;
					command.SetNewProp(value);
					ExecuteCommand(command, true);
				}
			}
		}

		protected override IOperatorEditorDescription GetAlternateEditorDescription()
		{
			IAccessProperty accessProperty = _transition as IAccessProperty;
			if (null == accessProperty) return null;
			return accessProperty.GetEditorDescription(SourceCategories.Video);
		}

		protected override void OnEffectParametersChanged(OperatorInterpolationAction[] actions, bool commit)
		{
			if (_transition == null || actions.Length == 0)
				return;

			ResetCurrentPreset();
			OnChangingProperties();

			IEffectInterpolationCommand command = PublicInterface.Get<ICommandRegistry>().CreateCommand<IEffectInterpolationCommand>();
			command.EffectId = _transition.ObjectId;
			command.SetActions(actions);
			command.KeySnapTolerance = FrameLength;
			command.Simulate = !commit;
			command.EffectDuration = Duration;
			ExecuteCommand(command, commit);
		}

		protected override void OnEffectParametersChanged2(OperatorParameterAction action, MTime cur_pos, int[] parameter_ids)
		{
			if (_transition == null)
				return;

			ResetCurrentPreset();
			OnChangingProperties();

			IEffectPropertyParameterCommand command = PublicInterface.Get<ICommandRegistry>().CreateCommand<IEffectPropertyParameterCommand>();
			if (command != null)
			{
				command.EffectId = _transition.ObjectId;
				command.SetAction(action);
				command.SetParameterIDs(parameter_ids);
				command.EffectDuration = Duration;
				// As for effects, only enabling keyframes needs the position of the first key.
				if (action == OperatorParameterAction.eUserPropActn_Enable_Keyframe)
				{
					command.SetPosition(cur_pos);
				}
				ExecuteCommand(command, true);
			}
		}

		/// <summary>
		/// The "no preset" entry applies no name and the "default" entry the default preset's name,
		/// as for effects. A handler of EffectPresetApplying may supply the command.
		/// </summary>
		protected override void OnEffectPresetChanged(string PresetName)
		{
			if (_transition == null || PresetName == null)
				return;

			OnChangingProperties();

			EffectPresetApplyingEventArgs args = new EffectPresetApplyingEventArgs();
			if (EffectPresetApplying != null)
				EffectPresetApplying(this, args);

			IEffectPropertyPresetCommand command = (args.Command != null) ? args.Command : PublicInterface.Get<ICommandRegistry>().CreateCommand<IEffectPropertyPresetCommand>();
			if (command != null)
			{
				command.EffectId = _transition.ObjectId;
				command.EffectDuration = Duration;
				String PresetToSet = null;
				if (PresetName != StringTranslator.GetString("Effect_NoPreset"))
				{
					PresetToSet = (PresetName != StringTranslator.GetString("Effect_Default")) ? PresetName : _Defaultpresetname;
				}
				command.SetPresetName(PresetToSet);
				ExecuteCommand(command, true);
			}
		}

		void OnChangingProperties()
		{
			if (ChangingProperties != null)
				ChangingProperties(this, new EventArgs());
		}

		/// <summary>
		/// A commit runs as an undoable step; an uncommitted edit runs asynchronously as a preview.
		/// Nothing runs when the command context cannot be locked at once.
		/// </summary>
		private void ExecuteCommand(ICommand command, bool commit)
		{
			if (CommandSequence.TryLockContext(command, 0))
			{
				if (commit)
				{
					CommandSequence.Execute(command);
				}
				else
				{
					CommandSequence.ExecuteAsync(command, null, null);
				}
			}
		}
	}
}
