/*
 * Wraps a PAZPreviewControl as a WPF view and keeps the control's bindings in step with the model.
 * The control is created with the view, and it is returned as the view's UI element. Each model
 * assignment becomes the control's DataContext. Some model property changes are raised again as
 * view properties that depend on them. Localized messages for asset types that cannot be previewed
 * are looked up once per type and then cached.
 */
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The View for the Source Preview for the PAZ MovieEditor
    /// It uses a PAZPreviewControl (see code-behind) whose DataContext is set to the Model.
    /// </summary>
    public class  PAZPreviewView : View, IPAZPreviewView
    {
        protected PAZPreviewControl userControl;
        public  PAZPreviewView()
        {
            userControl = new PAZPreviewControl();
            
        }

        public override void OnModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            base.OnModelPropertyChanged( sender, e );
            // Only these two model properties are relayed; any other property name passes through
            // with just the base handling.
            switch (e.PropertyName )
            {
                case "IsDualMode":   // update the visibility of the DualModeButton-Panel
                    OnPropertyChanged( "IsDualModeButtonVisible" );
                    break;
                case "IsAssetLoaded":
                    OnPropertyChanged("IsSourceSelected");
                    break;
            }

        }

        /// <summary>
        /// Gets the name by which this view can be identified within the application.
        /// </summary>
        public override string ViewName
        {
            // For example, this gives the namespace-qualified class name, so each view class has
            // one fixed name.
            get { return this.GetType().ToString(); }
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();
        }

        public override FrameworkElement UIElement
        {
            get { return userControl; }
        }


        public override Braveren.AppFramework.WPF.IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // This runs after the base setter and reads Model back, so the control binds to
                // whatever the base class stored.
                this.userControl.DataContext = Model;
            }
        }

        /// <summary>
        /// The cache is keyed by asset type name, and it stores the generic fallback too, so each
        /// type reaches StringTranslator at most once.
        /// </summary>
        Dictionary<string, string> _cannotPreviewStringsMap = new Dictionary<string, string>();
        string _cannotPreviewGenericString;

        private string GetCannotPreviewMessageFromDB( string DBAssetTypeName )
        {
            if ( _cannotPreviewStringsMap.ContainsKey( DBAssetTypeName ) )
                return _cannotPreviewStringsMap[DBAssetTypeName];

            string message = _cannotPreviewGenericString;

            // The key is a fixed prefix plus the type name, so type "Clip" is looked up as
            // "...SourcePreviewItemNotPreviewble_Clip".
            if ( StringTranslator.ContainsString( "Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble_" + DBAssetTypeName ) )
                message = StringTranslator.GetString( "Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble_" + DBAssetTypeName );

            _cannotPreviewStringsMap[DBAssetTypeName] = message;
            return _cannotPreviewStringsMap[DBAssetTypeName];

        }
    }
}
