/*
 * Acts as the view-model for one effect entry in a timeline effect list and publishes its state to
 * bound views through INotifyPropertyChanged and ICommand properties. It keeps the source,
 * sequence, track, clip and command sequence it was built with. With the parent collection's
 * GetEffectIDIdx, these locate the effect either on the source or on the track and clip pair, so
 * that it can be switched on or off or removed. Commands cover help, delete, reset, unlock, saving
 * a preset and expanding everything. It follows the expansion state of the attached editor's
 * property bag by subscribing to that bag's change event. Lock state and feature availability are
 * not cached; they are read from services through PublicInterface.Get each time they are asked
 * for.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.MVVM;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using System.Xml;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The constructor builds the commands once. Update later swaps the context and flags but keeps
    /// the same commands, the help parameter and the save flag.
    /// </summary>
    public class TimelineFxItem : INotifyPropertyChanged
    {
        #region members

        /// <summary>
        /// The owning collection. It supplies the effect's id and index through GetEffectIDIdx,
        /// handles edit requests by index, and receives the picture-in-picture mode and
        /// active-state notifications.
        /// </summary>
        private TimelineFxCollection _parent;
        /// <summary>
        /// The source holds clip-attached effects and is searched first. The track, clip and
        /// sequence fields serve as the fallback location for track-attached effects.
        /// </summary>
        private ISource _src;
        private IBaseClip _clip;
        private ITrack _track;
        private ISequence _sequence;
        /// <summary>
        /// Passed unchanged to every EffectCollectionHandler call that changes effects: activation,
        /// removal and motion-track removal.
        /// </summary>
        private ICommandSequence _seq;
        private ID _objectID;
        private IEffectModel _effectEditor;
        private bool _isVirtual = false;
        /// <summary>
        /// Taken from the operator type description's ExternalHelp in the constructor. When it is
        /// null or empty, HasHelp is false.
        /// </summary>
        private string _HelpCommandParameter = null;
        private ICommand _HelpCommand = null;
        private bool _canExpand = false;
        private bool _canDelete = false;
        private bool _canReset = false;
        private bool _canReorder = false;
        /// <summary>
        /// Only stored and forwarded to the parent when it changes; nothing else in the item reads
        /// it.
        /// </summary>
        private PipEditMode _curPipEditMode;

        /// <summary>
        /// Backing value for IsActive. It changes only after EffectCollectionHandler reports that
        /// the activation succeeded.
        /// </summary>
        protected bool _bActive;

        /// <summary>
        /// The handler receives the found position by reference just before removal. Whatever value
        /// it leaves in pos is the position that gets removed.
        /// </summary>
        public delegate void DeleteEffectPreviewEventHandle(object sender, ref int pos);
        public DeleteEffectPreviewEventHandle DeleteEffectPreviewEvent;

        #endregion

        #region public members
        /// <summary>
        /// The optional flags default to false and the editor defaults to null, so a minimal call
        /// gives an item that cannot be deleted, reordered or reset. The help lookup and
        /// developer-mode check run only here.
        /// </summary>
        public TimelineFxItem(TimelineFxCollection parent, ISource src, ISequence sequence, ITrack track, IBaseClip clip, ID objectID, ICommandSequence seq, OperatorId id, EffectUsage use,
            SourceCategories cat, string name, bool bactive, bool bCanExpand, bool bCanDelete = false, bool bCanReorder = false, IEffectModel editor = null, bool bCanReset = false)
        {
            EffectId = id;
            EffectName = name;
            Usage = use;
            this._bActive = bactive;
            this._src = src;
            this._sequence = sequence;
            this._track = track;
            this._clip = clip;
            this._seq = seq;
            this._parent = parent;
            this._objectID = objectID;
            this.Category = cat;
            this._effectEditor = editor;
            this._canExpand = bCanExpand;
            this._canDelete = bCanDelete;
            this._canReorder = bCanReorder;
            this._canReset = bCanReset;
            _HelpCommand = new ModelCommand(new ModelCommandExecute(HelpCommandExecute), null);

            // If there is no effect manager or no operator description for this id, the help
            // parameter stays null and the help button reports no help.
            var mgr = PublicInterface.Get<IEffectManager>();
            _HelpCommandParameter = null;
            if (mgr != null)
            {
                var oper = mgr.GetOperatorTypeDescription(id);
                if (oper != null)
                {
                    _HelpCommandParameter = oper.ExternalHelp;
                }
            }

            _DeleteEffectItemCommand = new ModelCommand(new ModelCommandExecute(DeleteEffectItemCommandExec), null);
            _resetCommand = new ModelCommand(new ModelCommandExecute(resetCommandExecute), null);
            _unlockEffectItemCommand = new ModelCommand(new ModelCommandExecute(UnlockEffectItemCommandExec), null);

            // The save command is always created, but CanSave is true only in developer mode as
            // read at construction time.
            var dt = PublicInterface.Get<IDeveloperTools>();
            _canSave = dt != null && dt.Developermode;
            _SaveEffectItemCommand = new ModelCommand(new ModelCommandExecute(SaveEffectItemCommandExec), null);
            _ExpandAllCommand = new ModelCommand(new ModelCommandExecute(ExpandAllCommandExec), null);
        }

        /// <summary>
        /// Reassigns the same fields as the constructor. It does not rebuild commands, does not
        /// recompute the help parameter or CanSave, leaves IsVirtual and IsMotionTrackEffect alone,
        /// and raises no PropertyChanged notifications.
        /// </summary>
        public void Update(TimelineFxCollection parent, ISource src, ISequence sequence, ITrack track, IBaseClip clip, ID objectID, ICommandSequence seq, OperatorId id, EffectUsage use,
            SourceCategories cat,  string name, bool bactive, bool bCanExpand, bool bCanDelete = false, bool bCanReorder = false, IEffectModel editor = null, bool bCanReset = false)
        {
            EffectId = id;
            EffectName = name;
            Usage = use;
            this._bActive = bactive;
            this._src = src;
            this._sequence = sequence;
            this._track = track;
            this._clip = clip;
            this._seq = seq;
            this._parent = parent;
            this._objectID = objectID;
            this.Category = cat;
            this._effectEditor = editor;
            this._canExpand = bCanExpand;
            this._canDelete = bCanDelete;
            this._canReorder = bCanReorder;
            this._canReset = bCanReset;
        }

        /// <summary>
        /// Lets outside code raise a change notification for any property of this item, with the
        /// same effect as OnPropertyChanged.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsVirtual
        {
            get { return _isVirtual; }
            set { _isVirtual = value; }
        }

        public bool HasHelp 
        { 
            get { return !string.IsNullOrEmpty(_HelpCommandParameter); } 
        }

        public string HelpCommandParameter
        {
            get { return _HelpCommandParameter; }
        }

        public ICommand HelpCommand
        {
            get { return _HelpCommand; }
        }

        /// <summary>
        /// The parameter is the help string split at ';'. The first part must name an existing
        /// file, otherwise nothing starts. For example, "fx.chm;1234" starts hh.exe with "-mapid
        /// 1234 fx.chm", while "guide.pdf" alone starts that file with no arguments.
        /// </summary>
        void HelpCommandExecute(object parameter)
        {
            string p = parameter as string;
            string[] vargs = p.Split(new char[] { ';' });
            if (vargs.Length > 0)
            {
                if (!String.IsNullOrEmpty(vargs[0]) && File.Exists(vargs[0]))
                {
                    int MapId = 0;
                    // Only a .chm file (compared case-insensitively) with a numeric second part is
                    // turned into an hh.exe call. For any other file, the second part is passed as
                    // plain arguments.
                    if (vargs.Length > 1 && Path.GetExtension(vargs[0]).ToLowerInvariant() == ".chm" &&
                        Int32.TryParse(vargs[1], out MapId))
                    {
                        // How to call a specific help page within a compiled HTML help file
                        // HH.exe -mapid nnnnnn file.chm
                        vargs[1] = string.Format("-mapid {0} {1}", MapId, vargs[0]);
                        vargs[0] = "hh.exe";
                    }
                    ProcessStartInfo procStartInfo = new ProcessStartInfo(vargs[0], vargs.Length > 1 ? vargs[1] : null);
                    Process.Start(procStartInfo);
                }
            }
        }
       
        /// <summary>
        /// Applies only to the item whose EffectId equals propertyID and has an editor. It expands
        /// each top-level entry of the editor's bag whose name matches one of five translated
        /// labels and leaves the other entries as they are.
        /// </summary>
        void CheckExpand()
        {
            if (this.EffectId == propertyID
                && this.EffectEditor != null)
            {
                // These are translation keys, not display names. They are translated first because
                // bag entries are matched by their displayed name.
                List<string> labels_id = new List<string>()
                {
                    "__AUTO__Position",
                    "__AUTO__Size",
                    "__AUTO__Rotation",
                    "__AUTO__Transparency",
                    "__AUTO__Cropping",
                };
                List<string> labels = new List<string>();
                foreach (var l in labels_id)
                {
                    var str = StringTranslator.GetString(l);
                    labels.Add(str);
                }
                foreach (var p in this.EffectEditor.TheBag)
                {
                    if (!p.IsExpanded && labels.Contains(p.Name))
                    {
                        this.SetExpandedState(p, true);
                    }
                }
            }
        }

        public bool CanExpand
        {
            get
            {
                return _canExpand;
            }
        }
        /// <summary>
        /// The propertyID item can never be deleted, whatever flag was passed in; every other item
        /// uses the stored flag.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return EffectId == propertyID ? false : _canDelete;
            }
        }
        /// <summary>
        /// Every item can be dragged except the propertyID item.
        /// </summary>
        public bool CanDrag
        {
            get
            {
                return EffectId == propertyID ? false : true;
            }
        }
        /// <summary>
        /// The propertyID item can always be reset; every other item follows the stored flag.
        /// </summary>
        public bool CanReset
        {
            get
            {
                return EffectId == propertyID ? true : _canReset;
            }
        }

        /// <summary>
        /// Asks the effect manager on each read. Without a manager, the effect counts as unlocked.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                var mgr = PublicInterface.Get<IEffectManager>();
                bool isLocked = false;
                if (mgr != null)
                {
                    isLocked = mgr.IsLocked(this.EffectId);
                }
                return isLocked;
            }
        }

        /// <summary>
        /// False only when an editor and its effect both exist and the effect's IsExternEffect is
        /// true. With no editor or no effect, it reads as enabled.
        /// </summary>
        public bool IsEffectEnable
        {
            get
            {
                return this.EffectEditor == null || this.EffectEditor.TheEffect == null || this.EffectEditor.TheEffect.IsExternEffect != true;
            }
        }

        public bool CanReorder
        {
            get
            {
                return _canReorder;
            }
        }

        /// <summary>
        /// The getter reflects whether an editor is attached. The setter stores nothing: it asks
        /// the parent to edit this item's index, or passes -1 to stop editing.
        /// </summary>
        public bool IsEditingEffect
        {
            get
            {
                return _effectEditor != null;
            }
            set
            {
                _parent.OnEditEffect(value ? _parent.IndexOf(this) : -1);
            }
        }

        /// <summary>
        /// Replacing the editor moves the ChangeEvent subscription from the old bag to the new one.
        /// Without this, events from the old bag would keep updating this item and the new bag's
        /// changes would be missed.
        /// </summary>
        public IEffectModel EffectEditor
        {
            get
            {
                return _effectEditor;
            }
            set
            {
                if (_effectEditor != value)
                {
                    if (_effectEditor != null && _effectEditor.TheBag != null)
                        _effectEditor.TheBag.ChangeEvent -= OnValuePropertyBagChanged;
                    _effectEditor = value;
                    if (_effectEditor != null && _effectEditor.TheBag != null)
                        _effectEditor.TheBag.ChangeEvent += OnValuePropertyBagChanged;
                    // These properties all derive from the editor, so each is announced when the
                    // editor changes.
                    OnPropertyChanged("TheBag");
                    OnPropertyChanged("EffectEditor");
                    OnPropertyChanged("IsEditingEffect");
                    OnPropertyChanged("CanExpandAll");
                    OnPropertyChanged("IsEffectEnable");
                    // Recomputes the summary flag from the new bag. The onlyChildren argument is
                    // true, so the root bag's own expansion is ignored.
                    if (EffectEditor != null)
                        IsExpanded = GetExpandedState(this.EffectEditor.TheBag, true);
                }
            }
        }

        /// <summary>
        /// Handles change events from the editor's bag. An IsExpanded change recomputes the summary
        /// flag. A Changing event sets HasChannelMixer_BeforeChange only when the sender's Changing
        /// is true, and leaves the flag unchanged otherwise.
        /// </summary>
        void OnValuePropertyBagChanged(ValuePropertyBase sender, string propertyName)
        {
            if (propertyName == "IsExpanded")
            {
                if (EffectEditor != null)
                    IsExpanded = GetExpandedState(this.EffectEditor.TheBag, true);
            }
            else if (propertyName == "Changing")
            {
                if (EffectEditor != null)
                {
                    var p = sender as ValuePropertyBase;
                    if (p != null && p.Changing)
                    {
                        // The flag becomes true when the editor is not virtual and false when it
                        // is.
                        _hasChannelMixer_BeforeChange = !EffectEditor.IsVirtual ? true : false;
                    }
                }
            }
        }

        public PipEditMode CurPipEditMode
        {
            get
            {
                return _curPipEditMode;
            }
            // The new mode is stored and announced before the parent is told, so the parent sees
            // the updated value.
            set
            {
                if (_curPipEditMode != value)
                {
                    _curPipEditMode = value;
                    OnPropertyChanged("CurPipEditMode");
                    _parent.NotifyPipEditModeChanged(_curPipEditMode);
                }
            }
        }

        public virtual ValuePropertyBag TheBag
        {
            get
            {
                if (_effectEditor == null)
                {
                    return null;
                }
                return _effectEditor.TheBag; 
            }
        }
        public SourceCategories Category { get; protected set; }

        public ID ObjectID
        {
            get
            {
                return _objectID;
            }
        }

        /// <summary>
        /// The requested value is applied only if EffectCollectionHandler accepts it. The
        /// notification at the end is raised even when nothing changed, so bound controls re-read
        /// the stored value.
        /// </summary>
        public virtual bool IsActive
        {
            get
            {
                return _bActive;
            }
            set
            {
                // Without a command sequence the setter makes no change at all. For a virtual
                // item, the parent's IsActiveChangedEvent fires before the lookup, whether or not
                // the lookup succeeds later.
                if (value != _bActive && _seq != null)
                {
                    if (this.IsVirtual)
                    {
                        if (_parent.IsActiveChangedEvent != null)
                        {
                            _parent.IsActiveChangedEvent(this, new EventArgs());
                        }
                    }

                    OperatorId id;
                    int id_index;
                    EffectUsage usage;
                    SourceCategories cat;
                    // The parent supplies the index of this operator among same-id operators, plus
                    // the usage and category used to search the source first.
                    if (_parent.GetEffectIDIdx(this, out id, out id_index, out usage, out cat))
                    {        // Who that who you seek?
                        // first clip-attached
                        int pos = EffectCollectionHandler.FindOperatorPos(_src, EffectId, id_index, usage, cat);
                        if (pos >= 0)
                        {       // you found it
                            if (EffectCollectionHandler.SetEffectActive(_src, pos, value, usage, _seq))
                                _bActive = value;
                        }
                        else
                        {   // maybe track-attached
                            // The position on the track is shifted down by the number of extern
                            // effects. For example, a raw position 3 with 2 extern effects becomes
                            // 1, while raw 1 with 2 extern effects becomes -1 and is skipped.
                            pos = EffectCollectionHandler.FindOperatorPos(_track, _clip, EffectId, id_index, cat);
                            pos -= EffectCollectionHandler.GetExternEffectCount(_track, _clip);
                            if (pos >= 0)
                            {       // you found it
                                if (EffectCollectionHandler.SetEffectActive(_sequence, _track, _clip, pos, value, _seq))
                                    _bActive = value;
                            }
                        }
                    }
                }
                // Raised whether or not the value changed, so a refused toggle shows its old state
                // again.
                OnPropertyChanged("IsActive");
            }
        }
        public bool IsMotionTrackEffect { get; set; }

        /// <summary>
        ///  Deletes the effect
        /// </summary>
        public void DeleteEffect()
        {
            OperatorId id;
            int id_index;
            EffectUsage usage;
            SourceCategories cat;

            // Nothing is removed if the parent cannot identify this item.
            if (!_parent.GetEffectIDIdx(this, out id, out id_index, out usage, out cat))
                return;

            int pos;
            // For motion-track items, the position is the index from the parent rather than a
            // search result. The preview handler can still adjust it, and the method returns
            // without looking at the source or track.
            if (IsMotionTrackEffect)
            {
                pos = id_index;
                if (DeleteEffectPreviewEvent != null)
                {
                    DeleteEffectPreviewEvent(this, ref pos);
                }
                EffectCollectionHandler.RemoveMotionTrack(_sequence, _track, _clip, pos, _seq);
                return;
            }

            // again, do we have an effect on the source
            pos = EffectCollectionHandler.FindOperatorPos(_src, EffectId, id_index, usage, cat);
            // Effects found on the source are removed from the source. Track-attached effects are
            // only tried when the source search gives a negative position.
            if (pos >= 0)
            {       // you found it
                if (DeleteEffectPreviewEvent != null)
                {
                    DeleteEffectPreviewEvent(this, ref pos);
                }
                EffectCollectionHandler.RemoveEffect(_src, pos, usage, _seq);
            }
            else
            {
                // Or a template on the track?
                pos = EffectCollectionHandler.FindOperatorPos(_track, _clip, EffectId, id_index, cat);
                // Same extern-effect offset as in IsActive. A raw position not past the extern
                // effects yields a negative value, and nothing is removed.
                pos -= EffectCollectionHandler.GetExternEffectCount(_track, _clip);
                if (pos >= 0)
                {       // you found it
                    if (DeleteEffectPreviewEvent != null)
                    {
                        DeleteEffectPreviewEvent(this, ref pos);
                    }
                    EffectCollectionHandler.RemoveEffect(_sequence, _track, _clip, pos, _seq);
                }
            }            
        }

        /// <summary>
        /// The stored name is returned for every item except the propertyID item, which always
        /// shows the translated "MediaEditor.PropertyName" no matter what was set.
        /// </summary>
        private string _effectName = string.Empty;
        public string EffectName 
        { 
            get 
            {
                if (this.EffectId == propertyID)
                {
                    return StringTranslator.GetString("MediaEditor.PropertyName");
                }
                return this._effectName;
            } 
            set 
            { 
                if (_effectName != value)
                {
                    _effectName = value;
                    OnPropertyChanged("EffectName");
                }
            } 
        }
        public OperatorId EffectId { get; set; }
        public EffectUsage Usage { get; set; }

        #endregion

        #region Notify property changed

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler first so that unsubscribing between the null check and the call
        /// cannot leave a null delegate.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        #region unlockEffectItemCommand
        /// <summary>
        /// The fixed operator id compared against EffectId in CanDelete, CanDrag, CanReset,
        /// EffectName, CheckExpand and FeatureMatrixEffectActivate.
        /// </summary>
        readonly OperatorId propertyID = new OperatorId(new Guid("DE43A45F-212E-41fe-8FFB-0F0203D79579"), new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D"), new Guid("EF33C5A0-EA2E-4D29-8243-63B1EFB4DA8C"));
        private ModelCommand _unlockEffectItemCommand;
        public ICommand UnlockEffectItemCommand
        {
            get { return _unlockEffectItemCommand; }
        }

        /// <summary>
        /// Unlocks through the handler using the engine, operator and UI parts of EffectId. A
        /// change to IsLocked is announced only when the unlock reports success, so bindings
        /// re-query the manager.
        /// </summary>
        private void UnlockEffectItemCommandExec(object Parameter)
        {
            var pixieHandler = PublicInterface.Get<IPixieHandler>();
            if (pixieHandler != null)
            {
                var res = pixieHandler.UnlockCreativeElement(EffectId.Engine, EffectId.Operator, EffectId.UI);
                if (res)
                {
                    OnPropertyChanged("IsLocked");
                }
            }
        }
        #endregion unlockEffectItemCommand

        #region deleteEffectItemCommand
        private ModelCommand _DeleteEffectItemCommand;
        public ICommand DeleteEffectItemCommand
        {
            get { return _DeleteEffectItemCommand; }
        }
        private void DeleteEffectItemCommandExec(object Parameter)
        {
            DeleteEffect();
        }
        #endregion deleteEffectItemCommand

        #region resetCommand
        private ModelCommand _resetCommand;
        public ICommand ResetCommand
        {
            get { return _resetCommand; }
        }

        /// <summary>
        /// Works only when the editor is an EffectModel; any other editor type, or no editor, does
        /// nothing.
        /// </summary>
        public virtual void resetCommandExecute(object Parameter)
        {
            var editor = this.EffectEditor as EffectModel;
            if (editor != null)
                editor.ResetPreset();
        }

        #endregion resetCommand

        #region SaveEffectItemCommand
        bool _canSave = false;
        public bool CanSave { get { return _canSave; } }
        private ModelCommand _SaveEffectItemCommand;
        public ICommand SaveEffectItemCommand
        {
            get { return _SaveEffectItemCommand; }
        }

        /// <summary>
        /// Shows a Windows Forms save dialog filtered to .preset files. Cancelling writes nothing.
        /// </summary>
        private void SaveEffectItemCommandExec(object Parameter)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Title = "Save preset";
            dlg.Filter = "Preset files (*.preset)|*.preset";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SavePreset(dlg.FileName);
            }
        }

        /// <summary>
        /// Writes the editor's current settings as preset XML. If the editor is not an EffectModel
        /// or no document is produced, the file is not written.
        /// </summary>
        private void SavePreset(string fileName)
        {
            var editor = this.EffectEditor as EffectModel;
            if (editor != null)
            {
                XmlDocument doc = editor.GetCurrentPropAsPreset(false, true);
                if (doc != null)
                {
                    doc.Save(fileName);
                }
            }
        }
        #endregion

        #region IsExpanded
        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool _hasChannelMixer_BeforeChange = false;
        public bool HasChannelMixer_BeforeChange
        {
            get { return _hasChannelMixer_BeforeChange; }
        }
        #endregion

        #region ExpandAll
        public bool CanExpandAll
        {
            get
            {
                return this.EffectEditor != null;
            }
        }
        private ModelCommand _ExpandAllCommand;
        public ICommand ExpandAllCommand
        {
            get { return _ExpandAllCommand; }
        }

        /// <summary>
        /// Toggles expansion: a fully expanded item collapses everything, and anything less expands
        /// everything.
        /// </summary>
        public void ExpandAllCommandExec(object Parameter)
        {
            // First asks the parent to edit this item. The bag is changed only if an editor is
            // attached after that request.
            this.IsEditingEffect = true;
            if (EffectEditor != null)
            {
                SetExpandedState(this.EffectEditor.TheBag, !IsExpanded);
            }
        }

        /// <summary>
        /// Returns true only when every nested ValuePropertyBag is expanded, checked recursively.
        /// ExtendedParameterValuePropertyBase entries are skipped. A null bag gives false, and a
        /// bag with no nested bags gives true when onlyChildren is set.
        /// </summary>
        private bool GetExpandedState(ValuePropertyBag bag, bool onlyChildren)
        {
            if (bag == null)
                return false;
            // With onlyChildren true, the root's own flag is ignored. Once res is false, the &&
            // stops any further recursion.
            bool res = onlyChildren || bag.IsExpanded;
            foreach (var p in bag.ValuePropertyList)
            {
                if (p is ValuePropertyBag && !(p is ExtendedParameterValuePropertyBase))
                    res = res && GetExpandedState(p as ValuePropertyBag, false);
            }
            return res;
        }
        /// <summary>
        /// Sets the given bag and every nested bag, skipping extended-parameter bags just as
        /// GetExpandedState does. Because of that matching skip, setting and reading back agree.
        /// </summary>
        private void SetExpandedState(ValuePropertyBag bag, bool state)
        {
            if (bag == null)
                return;
            bag.IsExpanded = state;
            foreach (var p in bag.ValuePropertyList)
            {
                if (p is ValuePropertyBag && !(p is ExtendedParameterValuePropertyBase))
                    SetExpandedState(p as ValuePropertyBag, state);
            }
        }
        #endregion

        #region FeatureMatrixEffectActivate
        /// <summary>
        /// The propertyID item is always reported as not activatable. For other items, the feature
        /// flag decides when the handler is present, and the result is true when it is absent.
        /// </summary>
        public virtual bool FeatureMatrixEffectActivate
        {
            get
            {
                var pixieHandler = PublicInterface.Get<IPixieHandler>();
                if(pixieHandler != null){
                    return pixieHandler.IsFeatureEnabled(PixieFeatureenum.AVX_9220101) && this.EffectId != propertyID;
                }
                return this.EffectId != propertyID;
            }
        }
        #endregion

        #region KeyframeExpand

        private bool _isKeyframeExpand = false;
        public bool IsKeyframeExpand
        {
            get
            {
                return _isKeyframeExpand;
            }
            set
            {
                if (_isKeyframeExpand != value)
                {
                    _isKeyframeExpand = value;
                    OnPropertyChanged("IsKeyframeExpand");
                }
            }
        }

        private bool _isExpandEnable = false;
        public bool IsExpandEnable
        {
            get
            {
                return _isExpandEnable;
            }
            set
            {
                if (_isExpandEnable != value)
                {
                    _isExpandEnable = value;
                    OnPropertyChanged("IsExpandEnable");
                }
            }
        }

        private bool _canKeyframeTimeLock = false;
        public bool CanKeyframeTimeLock
        {
            get
            {
                return _canKeyframeTimeLock;
            }
            set
            {
                if (_canKeyframeTimeLock != value)
                {
                    _canKeyframeTimeLock = value;
                    OnPropertyChanged("CanKeyframeTimeLock");
                }
            }
        }

        private bool _isKeyframeTimeLocked = false;
        public bool IsKeyframeTimeLocked
        {
            get
            {
                return _isKeyframeTimeLocked;
            }
            // The new value is announced before the editor is told. The editor is updated only
            // when the item has both a track and a clip and the editor is an EffectModel.
            set
            {
                if (_isKeyframeTimeLocked != value)
                {
                    _isKeyframeTimeLocked = value;
                    OnPropertyChanged("IsKeyframeTimeLocked");
                    if (_track != null && _clip != null)
                    {
                        // Finds the clip's index on the track by its object id, then reads a clip
                        // time at that index. That time is passed as the lock or unlock time.
                        uint ii = _track.GetClipIndex(_clip.ObjectId);
                        double curClipTime = _track.GetClipTime(ii, 0);

                        var editor = this.EffectEditor as EffectModel;
                        if (editor != null)
                        {
                            editor.SetEffectLockTime(value? OperatorParameterAction.TimeLock : OperatorParameterAction.TimeUnlock,
                                (MTime)curClipTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the feature flag from the handler on every access rather than caching it.
        /// </summary>
        public bool CanKeyframeTimeLocked
        {
            get
            {
                var pixieHandler = PublicInterface.Get<IPixieHandler>();

                return pixieHandler.IsFeatureEnabled(PixieFeatureenum.AVX_9220301);
            }
        }

        #endregion
    }
}
