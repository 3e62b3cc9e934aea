/*
 * Code-behind for a preset picker whose combo box popup is made to scroll by pixels. It also holds
 * three dependency properties: a can-save flag, a save command and a text margin.
 */
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Braveren.AppFramework.WPF;
	using Braveren.NGStudio.Api;
	using Braveren.PinnacleServices;

	/// <summary>
	/// Interaction logic for EffectSettingsPresetsControl.xaml
	/// </summary>
	public partial class EffectSettingsPresetsControl:UserControl {
		public EffectSettingsPresetsControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Reaches into the combo's template for the popup part named PART_Popup, then finds the
		/// first ScrollViewer inside that popup's child. Setting CanContentScroll to false makes
		/// that viewer scroll by pixel instead of by item. It returns quietly if the template is
		/// not yet applied or any part is missing.
		/// </summary>
		private void ComboLoaded(object sender, EventArgs e) {
			ComboBox combo = sender as ComboBox;
			if (combo == null) {
				return;
			}
			System.Windows.Controls.Primitives.Popup popup = VisualTree.FindChild(combo, "PART_Popup") as System.Windows.Controls.Primitives.Popup;
			if (popup == null || popup.Child == null) {
				return;
			}

			ScrollViewer viewer = VisualTree.FindChild<ScrollViewer>(popup.Child);
			if (viewer == null) {
				return;
			}
			viewer.CanContentScroll = false;
		}

		public static readonly DependencyProperty CanSaveProperty =
			DependencyProperty.Register("CanSave", typeof(bool), typeof(EffectSettingsPresetsControl));

		public bool CanSave {
			get {
				return (bool)GetValue(CanSaveProperty);
			}
			set {
				SetValue(CanSaveProperty, value);
			}
		}

		public static readonly DependencyProperty SaveCommandProperty =
			DependencyProperty.Register("SaveCommand", typeof(ICommand), typeof(EffectSettingsPresetsControl), new PropertyMetadata(null));

		public ICommand SaveCommand {
			get {
				return (ICommand)GetValue(SaveCommandProperty);
			}
			set {
				SetValue(SaveCommandProperty, value);
			}
		}

		public static readonly DependencyProperty TextMarginProperty =
			DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(EffectSettingsPresetsControl), new PropertyMetadata(new Thickness(0)));

		public Thickness TextMargin {
			get {
				return (Thickness)GetValue(TextMarginProperty);
			}
			set {
				SetValue(TextMarginProperty, value);
			}
		}
	}
}
