namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Braveren.AppFramework;
	using Braveren.AppFramework.WPF;
	using Braveren.PinnacleServices;

	/// <summary>
	/// Base class for ChannelMixer
	/// </summary>
	public class ChannelMixerControlBase : UserControl
	{
		/// <summary>
		/// AudioContent property
		/// </summary>
		public static readonly DependencyProperty AudioSourceInfoProperty =
			DependencyProperty.Register("AudioSourceInfo", typeof (AudioSourceInfo),
			                            typeof (ChannelMixerControlBase),
			                            new UIPropertyMetadata(AudioSourceInfoPropertyChangedCallback));

		/// <summary>
		/// NormalizeCommand property
		/// </summary>
		public static readonly DependencyProperty NormalizeCommandProperty =
			DependencyProperty.Register("NormalizeCommand", typeof(ICommand), typeof(ChannelMixerControlBase), new UIPropertyMetadata(null));

		/// <summary>
		/// Levels property
		/// </summary>
		public static readonly DependencyProperty LevelsProperty =
			DependencyProperty.Register("Levels", typeof (AudioMeterLevels), typeof (ChannelMixerControlBase),
			                            new UIPropertyMetadata(null));

		/// <summary>
		/// Channels property
		/// </summary>
		public static readonly DependencyProperty ChannelsProperty =
			DependencyProperty.Register("Channels", typeof (uint), typeof (ChannelMixerControlBase), new UIPropertyMetadata(0u));

		/// <summary>
		/// SampleType property
		/// </summary>
		public static readonly DependencyProperty SampleTypeProperty =
			DependencyProperty.Register("SampleType", typeof (AudioType), typeof (ChannelMixerControlBase),
			                            new UIPropertyMetadata(null));

		/// <summary>
		/// AudioLevelValueProperty property
		/// </summary>
		public static readonly DependencyProperty AudioLevelValuePropertyProperty =
			DependencyProperty.Register("AudioLevelValueProperty",
			                            typeof(ValuePropertyBase), typeof(ChannelMixerControlBase),
			                            new PropertyMetadata(OnAudioLevelValuePropertyChanged));

		/// <summary>
		/// AudioContent
		/// </summary>
		public AudioSourceInfo AudioSourceInfo
		{
			get { return (AudioSourceInfo) GetValue(AudioSourceInfoProperty); }
			set { this.SetValue(AudioSourceInfoProperty, value); }
		}

		/// <summary>
		/// Takes over channels and sample type from the new audio source info
		/// </summary>
		public static void AudioSourceInfoPropertyChangedCallback(DependencyObject d,
		                                                          DependencyPropertyChangedEventArgs e)
		{
			// Assumes d is always this control type; any other owner leaves ambc null and the next
			// line throws.
			ChannelMixerControlBase ambc = d as ChannelMixerControlBase;
			// A null new value (a source without audio, or the binding cleared when the control
			// leaves the editor) clears channels and sample type.
			AudioSourceInfo ai = (AudioSourceInfo) e.NewValue;

			// Channels and SampleType are copied once here, so later changes inside the same
			// AudioSourceInfo object are not picked up.
			ambc.Channels = ai == null ? 0u : ai.Channels;
			ambc.SampleType = ai == null ? null : ai.SampleType;
		}

		/// <summary>
		/// NormalizeCommand
		/// </summary>
		public ICommand NormalizeCommand
		{
			get { return (ICommand) GetValue(NormalizeCommandProperty); }
			set { this.SetValue(NormalizeCommandProperty, value); }
		}

		/// <summary>
		/// Levels
		/// </summary>
		public AudioMeterLevels Levels
		{
			get { return (AudioMeterLevels) GetValue(LevelsProperty); }
			set { this.SetValue(LevelsProperty, value); }
		}

		/// <summary>
		/// Channels
		/// </summary>
		public uint Channels
		{
			get { return (uint) GetValue(ChannelsProperty); }
			set { this.SetValue(ChannelsProperty, value); }
		}

		/// <summary>
		/// SampleType
		/// </summary>
		public AudioType SampleType
		{
			get { return (AudioType) GetValue(SampleTypeProperty); }
			set { this.SetValue(SampleTypeProperty, value); }
		}

		/// <summary>
		/// The value property that will first be displayed in the channel mixer audio level slider
		/// </summary>
		public ValuePropertyBase AudioLevelValueProperty
		{
			get { return (ValuePropertyBase)GetValue(AudioLevelValuePropertyProperty); }
			set { SetValue(AudioLevelValuePropertyProperty, value); }
		}

		/// <summary>
		/// Runs when a new value property is assigned; it fills in a hint only when none is already
		/// set, so an existing hint is kept.
		/// </summary>
		private static void OnAudioLevelValuePropertyChanged(DependencyObject d,
															 DependencyPropertyChangedEventArgs e)
		{
			// Using as means a null value or a value of another type is simply ignored.
			ValuePropertyBase valueProp = e.NewValue as ValuePropertyBase;
			if (valueProp != null)
			{
				// Set the hint
				if (string.IsNullOrEmpty(valueProp.Hint))
				{
					// Default hint is that you can type in a value
					valueProp.Hint = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.ClipEditorComponents.ChannelMixerControl.InspectorItemComboSlider");
				}

			}
		}
	}

	/// <summary>
	/// Interaktionslogik für ChannelMixerControl.xaml
	/// </summary>
	public partial class ChannelMixerControl : ChannelMixerControlBase
	{
		/// <summary>
		/// Ctor
		/// </summary>
		public ChannelMixerControl()
		{
			// The XAML layout loads here; all behaviour is inherited from ChannelMixerControlBase.
			InitializeComponent();
		}
	}
}
