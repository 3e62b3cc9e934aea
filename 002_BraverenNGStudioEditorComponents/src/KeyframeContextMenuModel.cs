/*
 * Exposes add, delete and delete-all keyframe commands for a context menu, each forwarding to the
 * implementation object passed in. The availability check of each command calls the same
 * implementation method with true and returns its result. Execution calls it with false and
 * discards the result. Adding keyframes is further gated by a licensed-feature flag, whose helper
 * is fetched lazily from the public interface registry.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents {
    using System.Windows.Input;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.JohanssonTools;

    public class KeyframeContextMenuModel : Model, IKeyframeContextMenuModel, IFeatureService {

        #region fields/properties

        private IKeyframeContextMenuImplementation _impl;

        /// <summary>
        /// Built in the constructor over private execute and can-execute handlers; the public
        /// ICommand properties return these same instances.
        /// </summary>
        private ModelCommand _addKeyframeCommand;
        private ModelCommand _deleteKeyframeCommand;
        private ModelCommand _deleteAllKeyframesCommand;

        private IPixieHelper _isFeatureEnabled;

        #endregion

        #region constructor

        /// <summary>
        /// impl is stored as given and used by every command handler.
        /// </summary>
        public KeyframeContextMenuModel( IKeyframeContextMenuImplementation impl ) {

            _impl = impl;

            _addKeyframeCommand = new ModelCommand( ExecuteAddKeyframe, CanExecuteAddKeyframe );
            _deleteKeyframeCommand = new ModelCommand( ExecuteDeleteKeyframe, CanExecuteDeleteKeyframe );
            _deleteAllKeyframesCommand = new ModelCommand( ExecuteDeleteAllKeyframes, CanExecuteDeleteAllKeyframes );
        }

        #endregion

        #region commands

        public ICommand AddKeyframeCommand {
            get {
                return _addKeyframeCommand;
            }
        }

        /// <summary>
        /// The false argument performs the add; its return value is ignored here.
        /// </summary>
        private void ExecuteAddKeyframe( object parameter ) {
            _impl.AddKeyframe( false );
        }

        /// <summary>
        /// With no feature helper available, the licence gate is skipped and only the
        /// implementation decides. A change notification for the KEYFRAME feature is raised before
        /// the flag is read.
        /// </summary>
        private bool CanExecuteAddKeyframe( object parameter ) {
            if( IsFeatureEnabled != null ) {
                IsFeatureEnabled.RaiseFeaturePropertyChanged( PixieFeatureenum.KEYFRAME.ToString() );
                if( !IsFeatureEnabled[PixieFeatureenum.KEYFRAME.ToString()] ) {
                    return false;
                }
            }

            return _impl.AddKeyframe( true );
        }

        public ICommand DeleteKeyframeCommand {
            get {
                return _deleteKeyframeCommand;
            }
        }

        private void ExecuteDeleteKeyframe( object parameter ) {
            _impl.DeleteKeyframe( false );
        }

        /// <summary>
        /// Availability comes entirely from the implementation; no licence check applies to
        /// deleting.
        /// </summary>
        private bool CanExecuteDeleteKeyframe( object parameter ) {
            return _impl.DeleteKeyframe( true );
        }


        public ICommand DeleteAllKeyframesCommand {
            get {
                return _deleteAllKeyframesCommand;
            }
        }

        private void ExecuteDeleteAllKeyframes( object parameter ) {
            _impl.DeleteAllKeyframes( false );
        }

        /// <summary>
        /// Same pattern as delete: true asks the implementation whether deleting all keyframes is
        /// possible.
        /// </summary>
        private bool CanExecuteDeleteAllKeyframes( object parameter ) {
            return _impl.DeleteAllKeyframes( true );
        }

        #endregion

        #region IFeatureService Members

        // licensed features
        public IPixieHelper IsFeatureEnabled {
            get {
                // Caches the first non-null result; a null result is not kept, so the lookup
                // repeats on the next access.
                return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>());
            }
        }

        #endregion
    }
}
