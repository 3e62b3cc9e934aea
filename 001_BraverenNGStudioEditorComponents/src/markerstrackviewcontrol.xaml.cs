using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaction logic for MarkersTrackViewControl.xaml
    /// </summary>
    public partial class MarkersTrackViewControl : MarkersTrackViewControlBase
    {
        /// <summary>
        /// This list specifies the default actions implemented in this control which will be suppressed
        /// when suppression is enabled.
        /// </summary>
        private static List<KeyGesture> _suppressedKeyGestures = new List<KeyGesture>() 
        {
            
            new KeyGesture(Key.Prior), 
            new KeyGesture(Key.Next),
            new KeyGesture(Key.Home),
            new KeyGesture(Key.End)
        };

        /// <summary>
        /// Static Constructor -- setup the keys to be managed.
        /// </summary>
        static MarkersTrackViewControl()
        {
           
        }

        /// <summary>
        /// Instance accessor that's controlled by the host to supress default actions.
        /// </summary>
        public bool SuppressDefaultKeyActions
        {
            // Set by the host; defaults to false.
            get;
            set;
        }
       

         /// <summary>
        /// Default Constructor
        /// </summary>
        public MarkersTrackViewControl()
        {
            InitializeComponent();
        }
		#region Keyboard Commands

		/// <summary>
		/// Handles supression only and passes the keydown along.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			bool suppress = false;
		
			if (SuppressDefaultKeyActions)
			{
				// Only Page Up, Page Down, Home and End with no modifiers held match, because
				// Modifiers must equal exactly.
				if (_suppressedKeyGestures.Count(x => x.Key == e.Key && x.Modifiers == Keyboard.Modifiers) > 0)
				{
					suppress = true;
				}
			}
		
			// A suppressed key skips this control's own handling and stays unhandled, so it keeps
			// routing to the host.
			if (suppress)
			{
				e.Handled = false;
				return;
			}

			base.OnKeyDown(e);
		}
		
		#endregion

		
    }
}
