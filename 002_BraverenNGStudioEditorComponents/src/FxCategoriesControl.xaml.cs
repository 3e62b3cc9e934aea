namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	using System;
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Shapes;

	using Braveren.AppFramework.WPF;

	/// <summary>
	/// Interaction logic for FxCategoriesControl.xaml
	/// </summary>
	public partial class FxCategoriesControl : FxCategoriesControlBase
	{
		private System.ComponentModel.INotifyPropertyChanged _NodeNotify;

		/// <summary>Identifies the <see cref="LevelUpOverride"/> property.</summary>
		public static readonly DependencyProperty LevelUpOverrideProperty =
			DependencyProperty.Register("LevelUpOverride", typeof(Border), typeof(FxCategoriesControlBase));

		/// <summary>
		/// Override/provide an external LevelUp border area.
		/// </summary>
		public Border LevelUpOverride
		{
			get { return (Border)GetValue(LevelUpOverrideProperty); }
			set { SetValue(LevelUpOverrideProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FxCategoriesControl"/> class.
		/// </summary>
		public FxCategoriesControl()
		{
			InitializeComponent();
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(FxCategoriesControl_DataContextChanged);
		}

		/// <summary>
		/// Returns the LevelUp area, preferring the override when one is set.
		/// </summary>
		/// <returns>The current Border to use.</returns>
		private Border GetLevelUp()
		{
			if (null != LevelUpOverride)
			{
				return LevelUpOverride;
			}

			return LevelUp;
		}

		/// <summary>
		/// Retrieve the associated Popup control (at the current DataContext level) for the specified Category item.
		/// </summary>
		/// <param name="cat">The Category item.</param>
		/// <returns>The associated Popup control.</returns>
		private Popup GetLevelPopup(EffectCategory cat)
		{
			// The container is null when the item has no generated container yet, and then no
			// popup is returned.
			FrameworkElement element = (FrameworkElement)lbCategories.ItemContainerGenerator.ContainerFromItem(cat);
			if (null != element)
			{
				return (Popup)AppFramework.WPF.VisualTree.FindChild(element, "PART_LevelPopup");
			}

			return null;
		}

		/// <summary>
		/// Releases a discarded child level and its descendants from their observed sources.
		/// </summary>
		/// <param name="level">The child level, or null.</param>
		private static void DetachLevel(FxCategoriesControl level)
		{
			if (null != level)
			{
				level.RemovePopups();
				level.DataContext = null;
			}
		}

		/// <summary>
		/// Sets the <see cref="System.ComponentModel.INotifyPropertyChanged" /> source being observed.
		/// </summary>
		/// <value>The <see cref="System.ComponentModel.INotifyPropertyChanged"/> source.</value>
		private System.ComponentModel.INotifyPropertyChanged NodeNotify
		{
			set
			{
				// Detach from the old source before attaching the new one so one node never raises
				// into two handlers; null just detaches.
				if (null != _NodeNotify)
					_NodeNotify.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Node_PropertyChanged);

				_NodeNotify = value ;

				if (null != _NodeNotify)
					_NodeNotify.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Node_PropertyChanged);
			}
		}

		/// <summary>
		/// Iterates over the DataContent hierarchy (if any) marking all popups as closed.
		/// </summary>
		private void RemovePopups()
		{
			// Only a Collection<EffectCategory> context has items with popups; any other context
			// leaves nothing to close.
			if (null != this.DataContext && this.DataContext is Collection<EffectCategory>)
			{
				// and get all popups
				foreach (EffectCategory cat in this.DataContext as Collection<EffectCategory>)
				{
					Popup popup = GetLevelPopup(cat);
					if (null != popup)
					{
						popup.IsOpen = false;
						DetachLevel(popup.Tag as FxCategoriesControl);
					}
				}
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of Node control.
		/// </summary>
		/// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void Node_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedSubCategory")
			{
				EffectCategory selSubCategory = null;

				if (sender is FxCategoriesCollection)
				{
					selSubCategory = (sender as FxCategoriesCollection).SelectedSubCategory;
				}
				else
				{
					selSubCategory = (sender as EffectCategory).SelectedSubCategory;
				}

				// Clear the inline level and close every popup at this level before opening the
				// new one, so at most one deeper level is ever shown.
				FxCategoriesControl oldLevel = GetLevelUp().Child as FxCategoriesControl;
				GetLevelUp().Child = null;
				DetachLevel(oldLevel);
				RemovePopups();
	
				if (selSubCategory != null)
				{
					if (selSubCategory.IsPopupLevelChild)
					{
						// Only a control created as a popup level has its Tag set to that Popup;
						// for an inline or top-level control Tag is null, so a leaf chosen there
						// closes nothing.
						Popup parentPopup = (Popup)this.Tag;
						if (null != parentPopup)
						{
							parentPopup.IsOpen = false;
						}
					}
					else if (selSubCategory.SubCategories.Count > 0)
					{
						FxCategoriesControl levelUp = new FxCategoriesControl();
						// The child level shares this control's Command so a choice at any depth
						// runs the same command.
						levelUp.Command = Command;
						levelUp.DataContext = selSubCategory.SubCategories;
	
						if (selSubCategory.IsPopupCategory)
						{
							Popup popup = GetLevelPopup(selSubCategory);
							if (null != popup)
							{
								// Popup levels are always stacked vertically, whatever this
								// control's orientation.
								levelUp.Orientation = Orientation.Vertical;

								// We need to pass a reference to the Popup to our child so when we
								// close on command we can walk the chain.
								levelUp.Tag = popup;

								// We need to pass a reference to our child so that when the 
								// Popup is closed we can inform our child and all descendants 
								// that they need to reset their (visual) state
								popup.Tag = levelUp;

								popup.IsOpen = true;
							}
						}
						else
						{
							GetLevelUp().Child = levelUp;
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles the DataContextChanged event of this control.
		/// </summary>
		/// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void FxCategoriesControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Tear down the previous level, popups and observed source before binding the new
			// context, so no handler stays attached to the old node.
			FxCategoriesControl oldLevel = GetLevelUp().Child as FxCategoriesControl;
			GetLevelUp().Child = null;
			DetachLevel(oldLevel);
			RemovePopups();
			NodeNotify = null;

			ViewCommandList contextViewCommands = null;
			// Clear the shortcuts first; they are registered again only when the new context is a
			// non-empty FxCategoriesCollection.
			CommandRegistry.SetViewCommands(this, contextViewCommands);
	
			if (this.DataContext != null && this.DataContext is Collection<EffectCategory>)
			{
				Collection<EffectCategory> catCol = this.DataContext as Collection<EffectCategory>;

				if (catCol is FxCategoriesCollection)
				{
					NodeNotify = catCol as System.ComponentModel.INotifyPropertyChanged;

					if (catCol.Count > 0)
					{
						contextViewCommands = new ViewCommandList();
						foreach (EffectCategory cat in catCol)
						{
							// Only the first nine categories get shortcuts, since there are only
							// nine digit keys from 1 to 9.
							if (contextViewCommands.Count >= 9)
							{
								break;
							}
							// Key names D1 to D9 are built from the running count, so the first
							// category gets key 1 and the ninth gets key 9.
							ContextGesture contextGesture = new ContextGesture(CommandRegistry.DefaultContext, (Key)Enum.Parse(typeof(Key), "D" + (contextViewCommands.Count + 1).ToString()), ModifierKeys.None);
							contextGesture.ProcessRepeat = false;
			
							ViewCommand viewCommand = new ViewCommand(cat.Name, cat.TooltipText, cat.Path, contextGesture);
							viewCommand.Command = Command;
							contextViewCommands.Add(viewCommand);
						}

						CommandRegistry.SetViewCommands(this, contextViewCommands);
					}
				}
				else
				{
					// A plain sub-collection is watched through the Parent of its first item; an
					// empty one is left unobserved.
					if (catCol.Count > 0)
						NodeNotify = catCol[0].Parent;
				}

			}
		}

		/// <summary>
		/// Called when Command has changed.
		/// </summary>
		public override void OnCommandChanged()
		{
			// Forward the new Command to an inline child level; popup children already got it when
			// created.
			if ((null != GetLevelUp().Child) && (GetLevelUp().Child is FxCategoriesControl))
			{
				(GetLevelUp().Child as FxCategoriesControl).Command = Command;
			}
		}

		#region Popup Events
		/// <summary>Handles the Closed event of a level Popup.</summary>
		/// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void IsPopupClose(object sender, System.EventArgs e)
		{
			(this.DataContext as FxCategoriesCollection).ClosedToggleSubCategory(String.Empty);
		}
		#endregion Popup Events
	}
}
