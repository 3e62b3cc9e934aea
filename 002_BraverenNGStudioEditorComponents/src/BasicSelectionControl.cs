using System.Windows;
using Braveren.PinnacleServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// A control that exposes scrolling and zooming with a number of attached timestamps,
	/// which may or may not influence each other.  It also supports selection, which includes
	/// a property that returns what type of selection the keyboard is requesting.
	/// </summary>
	public class BasicSelectionControl : BasicScrollControl
	{
		#region Properties

		/// <summary>
		/// Sets brush to use to draw lasso border
		/// </summary>
		public static readonly DependencyProperty LassoBorderBrushProperty =
			  DependencyProperty.Register( "LassoBorderBrush", typeof( Brush ), typeof( BasicSelectionControl ),
			  new FrameworkPropertyMetadata( Brushes.WhiteSmoke, FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// Sets brush to use to fill inside the lasso
		/// </summary>
		public static readonly DependencyProperty LassoFillBrushProperty =
			  DependencyProperty.Register( "LassoFillBrush", typeof( Brush ), typeof( BasicSelectionControl ),
			  new FrameworkPropertyMetadata( Brushes.WhiteSmoke, FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// Sets what lasso border brush to use
		/// </summary>
		public Brush LassoBorderBrush
		{
			get { return (Brush)GetValue( LassoBorderBrushProperty ); }
			set { SetValue( LassoBorderBrushProperty, value ); }
		}

		/// <summary>
		/// Sets what brush to use to fill inside the lasso
		/// </summary>
		public Brush LassoFillBrush
		{
			get { return (Brush)GetValue( LassoFillBrushProperty ); }
			set { SetValue( LassoFillBrushProperty, value ); }
		}

		/// <summary>
		/// Get the type of selection (ctrl - add | shift - extend | normal selection ) that will be used
		/// when the next selection will be based on current key modifiers.
		/// </summary>
		protected SelectionType KeyboardSelectionType
		{
			// The test is for exact equality, so Ctrl and Shift held together, or either one
			// combined with Alt, falls through to a Replace selection.
			get
			{
				// Ctrl alone adds to the current selection.
				if( Keyboard.Modifiers == ModifierKeys.Control )
					return SelectionType.Add;

				// Shift alone extends the current selection.
				if( Keyboard.Modifiers == ModifierKeys.Shift )
					return SelectionType.Extend;

				return SelectionType.Replace;
			}
		}

		#endregion
	}
}
