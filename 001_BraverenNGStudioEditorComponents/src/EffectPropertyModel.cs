using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Editor model of one operator property: lays it out for editing in a property bag, keeps the
    /// current position and preset, and hands the user's edits to the derived effect and
    /// transition models.
    /// </summary>
    public class EffectPropertyModel : Model, IEffectPropertyModel
    {
        #region Private variables
        protected OperatorPropertyBag _EffectPropertyBag = new OperatorPropertyBag();

        // The name the "Default" preset entry applies; null lets the engine take its own default.
        protected string _Defaultpresetname = null;

        private MTime _CurrentPos = MTime.Zero;
        private string _CurrentPreset;
        #endregion

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            _EffectPropertyBag.ParametersChanged += OnEffectParametersChanged;
            _EffectPropertyBag.ParameterAction += OnEffectParametersChanged2;
        }

        public override bool Shutdown()
        {
            _EffectPropertyBag.ParametersChanged -= OnEffectParametersChanged;
            _EffectPropertyBag.ParameterAction -= OnEffectParametersChanged2;

            return base.Shutdown();
        }

        public OperatorPropertyBag EffectPropertyBag
        {
            get { return _EffectPropertyBag; }
        }

        /// <summary>The value properties the edited property is laid out as.</summary>
        public ValuePropertyBag TheBag
        {
            get { return _EffectPropertyBag.TheBag; }
        }

        /// <summary>The conditions (such as stereoscopy) the editor description is read under.</summary>
        public ConditionEnvironment Environment
        {
            get { return _EffectPropertyBag.Environment; }
            set { _EffectPropertyBag.Environment = value; }
        }

        /// <summary>Lets the owner make the value property of a control before the bag makes its own.</summary>
        public event PropertyCreatedHandler DefaultPropertyCreated
        {
            add { _EffectPropertyBag.DefaultPropertyCreated += value; }
            remove { _EffectPropertyBag.DefaultPropertyCreated -= value; }
        }

        /// <summary>Lets the owner fill the value properties it made from the edited property.</summary>
        public event PropertySettedHandler PropertySetted
        {
            add { _EffectPropertyBag.PropertySetted += value; }
            remove { _EffectPropertyBag.PropertySetted -= value; }
        }

        /// <summary>Lets the owner give the parameter values of the value properties it made.</summary>
        public event PropertyQueriedHander PropertyQueried
        {
            add { _EffectPropertyBag.PropertyQueried += value; }
            remove { _EffectPropertyBag.PropertyQueried -= value; }
        }

        /// <summary>The index of the nested bag selected under the parameter; -1 when none is.</summary>
        public int GetSubPropSelectIndex(int parameterId)
        {
            return _EffectPropertyBag.GetSubPropSelectIndex(parameterId);
        }

        /// <summary>
        /// Position in the edited property, relative to its start; the bag shows the values there.
        /// </summary>
        public MTime CurrentPos
        {
            get { return _CurrentPos; }
            set
            {
                if (_CurrentPos != value)
                {
                    _CurrentPos = value;
                    _EffectPropertyBag.CurrentPos = value;
                    OnPropertyChanged("CurrentPos");
                }
            }
        }

        /// <summary>
        /// The preset entry shown as selected. Choosing one applies it; ResetCurrentPreset only
        /// clears the selection.
        /// </summary>
        public string CurrentPreset
        {
            get { return _CurrentPreset; }
            set
            {
                if (_CurrentPreset != value)
                {
                    _CurrentPreset = value;
                    OnPropertyChanged("CurrentPreset");
                    OnEffectPresetChanged(value);
                }
            }
        }

        /// <summary>
        /// Lays the property out in the bag. The effect manager's editor description comes first,
        /// the alternate one only when the manager has none; without a description the property
        /// cannot be edited and false is returned.
        /// </summary>
        protected bool Init(IOperatorProperty property, int editorDescriptorID, bool extendedParameters, bool extendedKeyframes)
        {
            if (property == null)
                return false;

            IEffectManager manager = PublicInterface.Get<IEffectManager>();
            IOperatorEditorDescription description = (manager == null) ? null : manager.GetEditorDescription(property.ID);
            if (description == null)
                description = GetAlternateEditorDescription();
            if (description == null)
                return false;

            _EffectPropertyBag.Fill(property, description, editorDescriptorID, extendedParameters, extendedKeyframes);
            _EffectPropertyBag.CurrentPos = _CurrentPos;
            // The settings panels show TheBag: the property is laid out anew.
            OnPropertyChanged("TheBag");
            return true;
        }

        protected void Deinit()
        {
            _EffectPropertyBag.Clear();
            OnPropertyChanged("TheBag");
        }

        protected void UpdateValues(IOperatorProperty property)
        {
            _EffectPropertyBag.UpdateValues(property);
        }

        protected virtual IOperatorEditorDescription GetAlternateEditorDescription()
        {
            return null;
        }

        protected IList<bool> GetExpandedStates()
        {
            return _EffectPropertyBag.ExpandedStates;
        }

        protected void SetExpandedStates(IList<bool> states)
        {
            _EffectPropertyBag.ExpandedStates = states;
        }

        /// <summary>
        /// After a manual edit the values no longer match a preset, so the selection goes back to
        /// "no preset" without applying anything.
        /// </summary>
        protected void ResetCurrentPreset()
        {
            _CurrentPreset = StringTranslator.GetString("Effect_NoPreset");
            OnPropertyChanged("CurrentPreset");
        }

        /// <summary>
        /// Applies the default preset, even when it is already the selected entry.
        /// </summary>
        protected void SetToDefaultPreset()
        {
            _CurrentPreset = StringTranslator.GetString("Effect_Default");
            OnPropertyChanged("CurrentPreset");
            OnEffectPresetChanged(_CurrentPreset);
        }

        protected virtual void OnEffectParametersChanged(OperatorInterpolationAction[] actions, bool commit)
        {
        }

        protected virtual void OnEffectParametersChanged2(OperatorParameterAction action, MTime cur_pos, int[] parameter_ids)
        {
        }

        protected virtual void OnEffectPresetChanged(string PresetName)
        {
        }
    }
}
