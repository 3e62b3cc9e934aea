/*
 * Preview view for panorama media. It creates its own PanoramaPreviewControl, binds the control to
 * the assigned model, and forwards selected model property changes to view properties or to the
 * control. It also holds a per-asset-type cache of "cannot preview" messages, looked up through
 * the string translator.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using Braveren.LocalizationTools;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.Player.Events;
    using Braveren.NGStudio.JohanssonTools;
    using API = Braveren.NGStudio.Api;
    using PS = Braveren.PinnacleServices;

    public class PanoramaPrevieView : View, IPanoramaPreviewView
    {
        #region Fields

        protected PanoramaPreviewControl userControl;
        private string _cannotPreviewGenericString = null;
        /// <summary>
        /// Maps an asset type name to its resolved message. Each name is looked up in the
        /// translator once.
        /// </summary>
        private Dictionary<string, string> _cannotPreviewStringsMap = new Dictionary<string, string>();
        
        #endregion

        public PanoramaPrevieView()
        {
            userControl = new PanoramaPreviewControl();
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first. Then "IsDualMode" and "IsAssetLoaded" are re-raised
            // under the view-level names, and "TimeFreezes" makes the control reload its time
            // freezes. "DBAssetTypeName" is matched but does nothing.
            base.OnModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "IsDualMode":
                    OnPropertyChanged("IsDualModeButtonVisible");
                    break;

                case "IsAssetLoaded":
                    OnPropertyChanged("IsSourceSelected");
                    break;

                case "DBAssetTypeName":
                    break;

                case "TimeFreezes":
                    userControl.RefreshTimeFreezes();
                    break;
            }
        }

        public override string ViewName
        {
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

        public override IModel Model
        {
            get 
            { 
                return base.Model; 
            }
            set 
            {
                base.Model = value;

                // The control binds to the model, not to this view.
                userControl.DataContext = Model;
            }
        }

        private string GetCannotPreviewMessageFromDB(string DBAssetTypeName)
        {
            // A cached entry is returned as is, including a null message cached from the generic
            // fallback.
            if ( _cannotPreviewStringsMap.ContainsKey(DBAssetTypeName) )
                return _cannotPreviewStringsMap[DBAssetTypeName];

            // Falls back to the generic message, which starts as null in this class. The
            // translator key is a fixed prefix followed by the asset type name.
            string dbSpecificCannotPlayString = _cannotPreviewGenericString;

            if (StringTranslator.ContainsString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble_" + DBAssetTypeName))
            {
                dbSpecificCannotPlayString = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble_" + DBAssetTypeName);
            }

            _cannotPreviewStringsMap[DBAssetTypeName] = dbSpecificCannotPlayString; 
            return _cannotPreviewStringsMap[DBAssetTypeName];
        }
    }
}
