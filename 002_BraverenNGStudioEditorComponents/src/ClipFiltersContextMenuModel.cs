/*
 * Backs a clip's context menu for filters and 360-degree effects. It exposes visibility and
 * checked flags for the menu entries, plus ICommand objects that edit or delete effects on the
 * current clip. Every flag and command result is worked out again from ClipModel on each read, so
 * setting ClipModel calls Refresh, which raises property-change notifications and re-queries the
 * corrections commands' CanExecute. The seven delete commands share DeletePanoramaEffect, which
 * removes the clip's panorama effect only when its operator matches the command's key pattern,
 * then notifies the timeline. A separate value converter turns an enum flag test into 0 or 1 for
 * bindings.
 */
using System;
using System.Windows.Input;

using Braveren.AppFramework.WPF;
using AssetDb = Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.Resources;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipFiltersContextMenuModel : Model, IFiltersContextMenuModel
    {
        /// <summary>
        /// One command per menu action. Each is created once in the constructor and handed out
        /// unchanged by its read-only property, so bindings keep the same instance for the object's
        /// lifetime.
        /// </summary>
        private ModelCommand _correctionsEditCommand = null;
        private ModelCommand _correctionsRevertToOriginalCommand = null;
        private ModelCommand _panoramaViewDeleteCommand = null;
        private ModelCommand _panoramaConvertDeleteCommand = null;
        private ModelCommand _SingleFisheyeToStandardDeleteCommand = null;
        private ModelCommand _DualFisheyeToStandardDeleteCommand = null;
        private ModelCommand _SingleFisheyeToEquirectangularDeleteCommand = null;
        private ModelCommand _DualFisheyeToEquirectangularDeleteCommand = null;
        private ModelCommand _EquirectangularToSphericalPanoramaDeleteCommand = null;

        /// <summary>
        /// Key patterns for the seven panorama effects, one for each delete command. All seven
        /// share their first GUID and differ in their second. DeletePanoramaEffect compares only a
        /// pattern's OperatorId against the effect on the clip.
        /// </summary>
        private static readonly AssetDb.DbFxRecordKeyPattern PanoramaConvertPattern =
        new AssetDb.DbFxRecordKeyPattern(
            new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
            new Guid("050D0C35-B9DB-40CD-97CA-7E14693A5109"),
            new Guid("25DF2B66-E542-45CF-A600-9207213B9D84"));

        private static readonly AssetDb.DbFxRecordKeyPattern PanoramaViewPattern =
            new AssetDb.DbFxRecordKeyPattern(
                new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
                new Guid("DE117428-A3E9-4BC8-A446-1DD8DB62B986"),
                new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C"));
        private static readonly AssetDb.DbFxRecordKeyPattern SingleFisheyeToStandardPattern =
            new AssetDb.DbFxRecordKeyPattern(
                new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
                new Guid("17B05C3A-82E5-4BC3-977C-250CF63B00AB"),
                new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C"));
        private static readonly AssetDb.DbFxRecordKeyPattern DualFisheyeToStandardPattern =
            new AssetDb.DbFxRecordKeyPattern(
                new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
                new Guid("9C932A64-D31A-4995-809A-A479964B2B6B"),
                new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C"));
        private static readonly AssetDb.DbFxRecordKeyPattern SingleFisheyeToEquirectangularPattern =
            new AssetDb.DbFxRecordKeyPattern(
                new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
                new Guid("A5C63242-8721-4C11-9C87-FF951E3420FE"),
                new Guid("25DF2B66-E542-45CF-A600-9207213B9D84"));
        private static readonly AssetDb.DbFxRecordKeyPattern DualFisheyeToEquirectangularPattern =
            new AssetDb.DbFxRecordKeyPattern(
                new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
                new Guid("9AFAFF53-C297-4314-8D7C-750F8CDF09F2"),
                new Guid("25DF2B66-E542-45CF-A600-9207213B9D84"));
        private static readonly AssetDb.DbFxRecordKeyPattern EquirectangularToSphericalPanoramaPattern =
            new AssetDb.DbFxRecordKeyPattern(
                new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
                 new Guid("7C61A739-44F5-4B7A-847D-AD1C28B8818E"),
                new Guid("79562A76-688B-4E71-8068-02BFC0E3543E"));
        /// <summary>
        /// Built in the constructor from the same clip. Refresh then keeps it in step by pushing
        /// each newly assigned ClipModel into it through IBaseClipContextMenuModel.
        /// </summary>
        private IClipEffectsMenuModel _clipEffectsMenuModel;
        private ISequenceClipModel _clipModel = null;
        /// <summary>
        /// The constructor does not call Refresh, so no notifications fire here. A null clipModel
        /// is accepted and simply leaves IsClipModelValid false until ClipModel is set.
        /// </summary>
        public ClipFiltersContextMenuModel(ISequenceClipModel clipModel)
        {
            _clipModel = clipModel;
            _clipEffectsMenuModel = new ClipEffectsMenuModel(clipModel);
            _correctionsEditCommand = new ModelCommand(new ModelCommandExecute(ExecuteCorrectionsEdit),
                new ModelCommandCanExecute(CanExecuteCorrectionsEdit));
            _correctionsRevertToOriginalCommand = new ModelCommand(new ModelCommandExecute(ExecuteCorrectionsRevertToOriginal),
                new ModelCommandCanExecute(CanExecuteCorrectionsRevertToOriginal));
            _panoramaViewDeleteCommand = new ModelCommand(new ModelCommandExecute(ExecutePanoramaViewDeleteCommand),
                new ModelCommandCanExecute(CanExecutePanoramaViewDeleteCommand));
            _SingleFisheyeToStandardDeleteCommand = new ModelCommand(new ModelCommandExecute(ExecuteSingleFisheyeToStandardDeleteCommand),
                new ModelCommandCanExecute(CanExecuteSingleFisheyeToStandardDeleteCommand));
            _DualFisheyeToStandardDeleteCommand = new ModelCommand(new ModelCommandExecute(ExecuteDualFisheyeToStandardDeleteCommand),
                new ModelCommandCanExecute(CanExecuteDualFisheyeToStandardDeleteCommand));
            _SingleFisheyeToEquirectangularDeleteCommand = new ModelCommand(new ModelCommandExecute(ExecuteSingleFisheyeToEquirectangularDeleteCommand),
                new ModelCommandCanExecute(CanExecuteSingleFisheyeToEquirectangularDeleteCommand));
            _DualFisheyeToEquirectangularDeleteCommand = new ModelCommand(new ModelCommandExecute(ExecuteDualFisheyeToEquirectangularDeleteCommand),
                new ModelCommandCanExecute(CanExecuteDualFisheyeToEquirectangularDeleteCommand));
            _EquirectangularToSphericalPanoramaDeleteCommand = new ModelCommand(new ModelCommandExecute(ExecuteEquirectangularToSphericalPanoramaDeleteCommand),
                new ModelCommandCanExecute(CanExecuteEquirectangularToSphericalPanoramaDeleteCommand));
            _panoramaConvertDeleteCommand = new ModelCommand(new ModelCommandExecute(ExecutePanoramaConvertDeleteCommand),
                new ModelCommandCanExecute(CanExecutePanoramaConvertDeleteCommand));
        }


        public ISequenceClipModel ClipModel
        {
            get
            {
                return _clipModel;
            }
            set
            {
                this._clipModel = value;
                // Assigning null skips Refresh. The effects submenu then keeps its previous clip
                // and the dependent flags are not announced again, although ClipModel itself still
                // raises its change.
                if (null != this._clipModel)
                {
                    Refresh();
                }

                this.OnPropertyChanged("ClipModel");
            }
        }

        /// <summary>
        /// Hands the current clip to the effects submenu, then tells bindings to re-read every
        /// flag. Only the two corrections commands need OnCanExecuteChanged, because every panorama
        /// delete command's CanExecute returns true whatever the clip is.
        /// </summary>
        private void Refresh()
        {
            ((IBaseClipContextMenuModel)this._clipEffectsMenuModel).ClipModel = ClipModel;

            _correctionsEditCommand.OnCanExecuteChanged();
            _correctionsRevertToOriginalCommand.OnCanExecuteChanged();
            this.OnPropertyChanged("IsCorrectionsVisible");

            this.OnPropertyChanged("IsColorVisible");
            OnPropertyChanged("IsPanAndZoomVisible");
            OnPropertyChanged("Is360VideoVisible");
            OnPropertyChanged("IsPanoramaViewChecked");
            OnPropertyChanged("IsSingleFisheyeToStandardChecked");
            OnPropertyChanged("IsDualFisheyeToStandardChecked");
            OnPropertyChanged("IsSingleFisheyeToEquirectangularChecked");
            OnPropertyChanged("IsDualFisheyeToEquirectangularChecked");
            OnPropertyChanged("IsEquirectangularToSphericalPanoramaChecked");
            OnPropertyChanged("IsPanoramaConvertChecked");

        }

        /// <summary>
        /// A missing clip counts as invalid. A clip counts as valid only while it belongs to both
        /// a sequence and a track.
        /// </summary>
        private bool IsClipModelValid
        {
            get
            {
                return ((ClipModel != null) && (ClipModel.Sequence != null) && (ClipModel.Track != null));
            }
        }

        public bool IsPanAndZoomVisible
        {
            get
            {
                // Shown only when the clip has pan-and-zoom assigned and its track's source
                // category is not Virtual. The same rule, with a different assigned flag, drives
                // Is360VideoVisible, IsCorrectionsVisible and IsColorVisible.
                return IsClipModelValid && ClipModel.IsPanAndZoomAssigned
                    && !this.IsTrackSourceCategoriesVirtual();

            }
        }

        public bool Is360VideoVisible
        {
            get
            {
                return IsClipModelValid && ClipModel.IsPanoramaAssigend
                    && !this.IsTrackSourceCategoriesVirtual();

            }
        }

        public bool IsPanoramaViewChecked
        {
            get
            {
                // The checked flags ask SequenceHelper about the effect at ClipIndex on the clip's
                // track. Unlike the visibility flags, they do not exclude virtual tracks.
                return IsClipModelValid && SequenceHelper.IsPanoramaViewEffect(ClipModel.Track, ClipModel.ClipIndex);
            }
        }
        public bool IsSingleFisheyeToStandardChecked
        {
            get
            {
                return IsClipModelValid && SequenceHelper.IsSingleFisheyeToStandardEffect(ClipModel.Track, ClipModel.ClipIndex);
            }
        }
        public bool IsDualFisheyeToStandardChecked
        {
            get
            {
                return IsClipModelValid && SequenceHelper.IsDualFisheyeToStandardEffect(ClipModel.Track, ClipModel.ClipIndex);
            }
        }
        public bool IsSingleFisheyeToEquirectangularChecked
        {
            get
            {
                return IsClipModelValid && SequenceHelper.IsSingleFisheyeToEquirectangularEffect(ClipModel.Track, ClipModel.ClipIndex);
            }
        }
        public bool IsDualFisheyeToEquirectangularChecked
        {
            get
            {
                return IsClipModelValid && SequenceHelper.IsDualFisheyeToEquirectangularEffect(ClipModel.Track, ClipModel.ClipIndex);
            }
        }
        public bool IsEquirectangularToSphericalPanoramaChecked
        {
            get
            {
                return IsClipModelValid && SequenceHelper.IsEquirectangularToSphericalPanoramaEffect(ClipModel.Track, ClipModel.ClipIndex);
            }
        }
        public bool IsPanoramaConvertChecked
        {
            get
            {
                return IsClipModelValid && SequenceHelper.IsPanoramaConvertEffect(ClipModel.Track, ClipModel.ClipIndex);
            }
        }



        /// <summary>
        /// Compares the sequence's source category for this clip's track index with
        /// SourceCategories.Virtual. It gives false for an invalid clip, so a caller that negates
        /// it would get true there, but every caller also requires IsClipModelValid first.
        /// </summary>
        private bool IsTrackSourceCategoriesVirtual()
        {
            return IsClipModelValid && ClipModel.Sequence.GetTrackSourceCategories(ClipModel.TrackIndex) == SourceCategories.Virtual;
        }

        public bool IsCorrectionsVisible
        {
            get
            {
                return IsClipModelValid && ClipModel.IsCorrectionsAssigned &&
                    !this.IsTrackSourceCategoriesVirtual();

            }
        }

        public bool IsColorVisible
        {
            get
            {
                return IsClipModelValid && ClipModel.IsColorAssigned &&
                    !this.IsTrackSourceCategoriesVirtual();

            }
        }

        public ICommand CorrectionsEditCommand
        {
            get
            {
                return _correctionsEditCommand;
            }
        }

        private void ExecuteCorrectionsEdit(object parameter)
        {
            // when NLE editor - turn off trim move when opening an editor
            // it will revert the edit this UI editor does not have turning off move as part of the edit
            if(this.ClipModel.SequenceModel.IsTrimMode == true)
            {
                this.ClipModel.SequenceModel.DoEditAction(EditActions.TRIM_POINT_CLEAR);
            }
            // The editor is addressed by track index, then clip index, and is opened only after
            // any trim mode has been cleared above.
            this.ClipModel.SequenceModel.OpenEditor(this.ClipModel.TrackIndex, this.ClipModel.ClipIndex, null, "Corrections");
        }

        private bool CanExecuteCorrectionsEdit(object parameter)
        {
            // Enabled whenever the clip is valid, whether or not corrections are assigned. Whether
            // the entry is shown at all is decided separately by IsCorrectionsVisible.
            return IsClipModelValid;
        }

        public ICommand CorrectionsRevertToOriginalCommand
        {
            get
            {
                return _correctionsRevertToOriginalCommand;
            }
        }

        public IClipEffectsMenuModel ClipEffectsMenuModel
        {
            get
            {
                return _clipEffectsMenuModel;
            }
        }

        private void ExecuteCorrectionsRevertToOriginal(object parameter)
        {
            // EditActionParameterTrackClipIndex takes the clip index first and the track index
            // second, the reverse of EditActionParameterPanoramaEffectDelete used in
            // DeletePanoramaEffect. Keep each order when changing either call.
            this.ClipModel.SequenceModel.DoEditAction(
                EditActions.DELETE_ALL_CORRECTIONS,
                EditActionType.DoIt,
                new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex)
                );
        }

        private bool CanExecuteCorrectionsRevertToOriginal(object parameter)
        {
            return IsClipModelValid;
        }

        public ICommand PanoramaViewDeleteCommand
        {
            get
            {
                return _panoramaViewDeleteCommand;
            }
        }

        private void ExecutePanoramaViewDeleteCommand(object parameter)
        {
            DeletePanoramaEffect(PanoramaViewPattern);
        }

        private bool CanExecutePanoramaViewDeleteCommand(object parameter)
        {
            // Always enabled. DeletePanoramaEffect itself decides whether anything is removed, and
            // the other six delete commands behave the same way.
            return true;
        }

        public ICommand PanoramaConvertDeleteCommand
        {
            get
            {
                return _panoramaConvertDeleteCommand;
            }
        }

        private void ExecutePanoramaConvertDeleteCommand(object parameter)
        {
            DeletePanoramaEffect(PanoramaConvertPattern);
        }

        private bool CanExecutePanoramaConvertDeleteCommand(object parameter)
        {
            return true;
        }

        public ICommand SingleFisheyeToStandardDeleteCommand
        {
            get
            {
                return _SingleFisheyeToStandardDeleteCommand;
            }
        }

        private void ExecuteSingleFisheyeToStandardDeleteCommand(object parameter)
        {
            DeletePanoramaEffect(SingleFisheyeToStandardPattern);
        }

        private bool CanExecuteSingleFisheyeToStandardDeleteCommand(object parameter)
        {
            return true;
        }

        public ICommand DualFisheyeToStandardDeleteCommand
        {
            get
            {
                return _DualFisheyeToStandardDeleteCommand;
            }
        }

        private void ExecuteDualFisheyeToStandardDeleteCommand(object parameter)
        {
            DeletePanoramaEffect(DualFisheyeToStandardPattern);
        }

        private bool CanExecuteDualFisheyeToStandardDeleteCommand(object parameter)
        {
            return true;
        }

        public ICommand SingleFisheyeToEquirectangularDeleteCommand
        {
            get
            {
                return _SingleFisheyeToEquirectangularDeleteCommand;
            }
        }

        private void ExecuteSingleFisheyeToEquirectangularDeleteCommand(object parameter)
        {
            DeletePanoramaEffect(SingleFisheyeToEquirectangularPattern);
        }

        private bool CanExecuteSingleFisheyeToEquirectangularDeleteCommand(object parameter)
        {
            return true;
        }

        public ICommand DualFisheyeToEquirectangularDeleteCommand
        {
            get
            {
                return _DualFisheyeToEquirectangularDeleteCommand;
            }
        }

        private void ExecuteDualFisheyeToEquirectangularDeleteCommand(object parameter)
        {
            DeletePanoramaEffect(DualFisheyeToEquirectangularPattern);
        }

        private bool CanExecuteDualFisheyeToEquirectangularDeleteCommand(object parameter)
        {
            return true;
        }

        public ICommand EquirectangularToSphericalPanoramaDeleteCommand
        {
            get
            {
                return _EquirectangularToSphericalPanoramaDeleteCommand;
            }
        }

        private void ExecuteEquirectangularToSphericalPanoramaDeleteCommand(object parameter)
        {
            DeletePanoramaEffect(EquirectangularToSphericalPanoramaPattern);
        }

        private bool CanExecuteEquirectangularToSphericalPanoramaDeleteCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Shared by the seven delete commands. It fetches this clip's panorama effect, reads the
        /// property for the effect's categories, and compares that property's operator GUID with
        /// pattern.OperatorId. Only the operator part of the pattern takes part, so the pattern's
        /// other GUIDs never change the outcome. On a match, one DeletePanoramaEffect edit action
        /// is issued for this track and clip index. For example, if the operators differ, no edit
        /// is made, yet the timeline notification at the end still fires.
        /// </summary>
        private void DeletePanoramaEffect(AssetDb.DbFxRecordKeyPattern pattern)
        {
            var effect = this.ClipModel.Track.GetClipPanoramaEffect(ClipModel.ClipIndex);
            // A clip with no panorama effect returns here, before the timeline notification is
            // sent.
            if (null == effect) return;

            var prop = effect.GetProperty(effect.Categories);
            // A missing property also means no delete, but unlike the early return above,
            // execution still reaches the notification.
            if (null != prop)
            {
                if (prop.ID.Operator.Equals(pattern.OperatorId))
                {
                    ClipModel.SequenceModel.DoEditAction(EditActions.DeletePanoramaEffect,
                        EditActionType.DoIt,
                        new EditActionParameterPanoramaEffectDelete(ClipModel.TrackIndex, ClipModel.ClipIndex));
                }
            }

            // live update
            var tm = ClipModel.SequenceModel as TimelineModel;
            // Only a TimelineModel receives the Remove360 change notification; any other sequence
            // model gets no live update. The notification is sent whether or not the edit above
            // ran.
            if(tm != null)
            {
                tm.NotifyChanged("Remove360");         
            }

            
        }
    }

    /// <summary>
    /// Tests whether a flag named by the converter parameter is set in an enum value. It returns a
    /// boxed int, 1 when the flag is set and 0 when it is not, so a binding can use the result as a
    /// number. Only one-way conversion is supported.
    /// </summary>
    public class EnumToDoubleConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-enum value, and a missing or non-string parameter, both yield
            // UnsetValue, which makes the binding fall back to its default.
            if (value == null || !typeof(Enum).IsAssignableFrom(value.GetType()))
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            if (parameter == null || !(parameter is string))
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // Enum.Parse reads the parameter as a name in the value's own enum type; it also
            // accepts comma-separated names, which it ORs together, and throws on an unknown name.
            // Both operands are unboxed straight to int, so the enum's underlying type must be
            // int. Example: value 5 (bits 1 and 4) with a parameter naming 4 gives 5 & 4 = 4,
            // which is non-zero, so 1; a parameter naming 2 gives 5 & 2 = 0, so 0.
            var mask = Enum.Parse(value.GetType(), parameter as string);
            return ((int)mask & (int)value) == 0 ? 0 : 1;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported. Returning UnsetValue tells the binding that no
            // source value was produced.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
