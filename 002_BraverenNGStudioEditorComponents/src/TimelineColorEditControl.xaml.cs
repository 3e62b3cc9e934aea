/*
 * Runs the colour-editing panel for a timeline clip. It swaps the accordion's content template
 * when the model's CurEditColor changes, resets the HSL tuning effect to its defaults, and exports
 * the current colour chain as a .cube LUT. Loaded subscribes to the model's PropertyChanged event
 * and Unloaded removes that subscription. For export, SaveColorChangeToLUT gets a path from
 * doBrowse and fills an identity 33×33×33 lattice with InitColorData. It then runs the lattice
 * through the enhance, tone curve, HSL and colour wheel effects in that order, using XML from
 * GetEffectProperty, and saves the result through a native call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using System.ComponentModel;
using Microsoft.Win32;
using Braveren.AppFramework.WPF;
using System.IO;
using System.Xml;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimelineColorEditControl.xaml
    /// </summary>
    public partial class TimelineColorEditControl : System.Windows.Controls.UserControl
    {
        /// 路径
        string _lutsPath;

        /// <summary>
        /// Loaded can fire more than once, so the handler is removed before it is added, which
        /// keeps exactly one subscription. The first accordion item is opened only while
        /// FirstSwitchTime is set, and the flag is then cleared so later loads keep the user's
        /// choice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            TimelineMediaEditorModel model = this.DataContext as TimelineMediaEditorModel;
            if (model != null && model.FirstSwitchTime == true)//第一次打开AVC 默认展开
            {
                accordin.SelectedIndex = 0;
                model.FirstSwitchTime = false;
            }

            if (model != null)
            {
                model.PropertyChanged -= OnModelPropertyChanged;
                model.PropertyChanged += OnModelPropertyChanged;
            }
        }

        /// <summary>
        /// Drops the subscription when the control leaves the tree so the model's event stops
        /// referring to this control.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

            TimelineMediaEditorModel model = this.DataContext as TimelineMediaEditorModel;
            if (model != null)
            {

                model.PropertyChanged -= OnModelPropertyChanged;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops the click from bubbling on to parent
            // elements.
            e.Handled = true;
        }

        /// <summary>
        /// Ignores every property but CurEditColor. The model is read from DataContext at call
        /// time, not from sender. HSLTuning and Basic_Video get their own templates and any other
        /// colour type falls back to the generic property template.
        /// </summary>
        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurEditColor")
            {
                TimelineMediaEditorModel model = this.DataContext as TimelineMediaEditorModel;
                if (model == null)
                {
                    return;
                }
                switch (model.CurEditColor)
                {
                    case TimelineMediaEditorModel.ColorType.HSLTuning:
                        accordin.ContentTemplate = FindResource("HSLTuningContentTemplate") as DataTemplate;
                        break;
                    case TimelineMediaEditorModel.ColorType.Basic_Video:
                        accordin.ContentTemplate = FindResource("ColorBasicContentTemplate") as DataTemplate;
                        break;
                    default:
                        accordin.ContentTemplate = FindResource("PropertyContentTemplate") as DataTemplate;
                        break;
                }
            }

        }

        /// <summary>
        /// The path goes over as a char array that the caller ends with '\0'. SaveColorChangeToLUT
        /// treats a return of 0 as success.
        /// </summary>
        [DllImport("GraphCalculate.dll")]
        public static extern int GraphCalculate_SaveAsLUT_Transform(byte[] pLUTTable, char[] lutSavaPath, int nDimension, int nDimSize);

        /// <summary>
        /// Used only by ResetButtonClick to find the HSL effect among the clip's colour effects.
        /// The export path compares against TimelineMediaEditorModel.HSLTuningID instead.
        /// </summary>
        public static OperatorId HSLTuningID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
                                                                new Guid("11589D16-8366-4784-88DD-A342CB72BD00"),
                                                                new Guid("DC0010E6-53DB-4469-9245-69CBEC1A1ABE"));

        public TimelineColorEditControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds one Parameter element to property for each parameter, with the value sampled at the
        /// editor's current position. It returns false at the first missing or wrongly typed value,
        /// leaving property partly filled, and GetEffectProperty then discards the result. A
        /// ValueType not named in the switch is still appended, carrying only its id.
        /// </summary>
        private bool GetStringFromProperty(IOperatorProperty iop, XmlDocument doc, XmlElement property, TimelineMediaEditorModel model)
        {
            foreach (IParameter parameter in iop.Parameters)
            {
                XmlElement pNode = doc.CreateElement("Parameter");
                pNode.SetAttribute("id", parameter.ID.ToString());
                switch (parameter.ValueType)
                {
                    case ParameterType.eParmType_Double:
                        pNode.SetAttribute("type", "Double");
                        ParameterValue pv = parameter.InterpolatedValue(model.EffectEditor.CurrentPos);
                        if (pv == null)
                            return false;
                        TypedParameterValue<double> pd = pv as TypedParameterValue<double>;
                        if (pd == null)
                            return false;
                        pNode.SetAttribute("value", pd.Value.ToString());
                        break;
                    case ParameterType.eParmType_Int32:
                        pNode.SetAttribute("type", "Long");
                        ParameterValue pvlong = parameter.InterpolatedValue(model.EffectEditor.CurrentPos);
                        if (pvlong == null)
                            return false;
                        TypedParameterValue<Int32> pdlong = pvlong as TypedParameterValue<Int32>;
                        if (pdlong == null)
                            return false;
                        pNode.SetAttribute("value", pdlong.Value.ToString());
                        break;
                    case ParameterType.eParmType_Binary:
                        pNode.SetAttribute("type", "Binary");
                        ParameterValue pvb = parameter.InterpolatedValue(model.EffectEditor.CurrentPos);
                        if (pvb == null)
                            return false;
                        TypedParameterValue<byte[]> pdb = pvb as TypedParameterValue<byte[]>;
                        if (pdb == null)
                            return false;
                        // Binary values are stored as a hex string.
                        pNode.SetAttribute("value", Braveren.NGStudio.JohanssonTools.ConvertHelper.ByteArrayToHexString(pdb.Value));
                        break;
                    case ParameterType.eParmType_Integer:
                    case ParameterType.eParmType_Rational:
                    case ParameterType.eParmType_String:
                    case ParameterType.eParmType_Bool:
                        // continue here skips the rest of the loop body, so these types get no
                        // element at all.
                        continue;
                }
                property.AppendChild(pNode);
            }
            return true;
        }

        /// <summary>
        /// Serialises one colour effect as a single Property element and returns its XML. It
        /// returns null when there is no model, the property is missing or inactive, or a parameter
        /// can't be read, and the caller then skips that effect. IDs other than the four listed get
        /// no Effect attribute.
        /// </summary>
        private string GetEffectProperty(OperatorId ID)
        {
            TimelineMediaEditorModel model = this.DataContext as TimelineMediaEditorModel;
            if (model == null)
            {
                return null;
            }
            IOperatorProperty iop = model.GetColorProperty(ID);
            if (iop == null || !iop.IsActive)
                return null;

            XmlDocument doc = new XmlDocument();
            XmlElement property = doc.CreateElement("Property");

            if (ID == TimelineMediaEditorModel.enhanceID)
            {
                property.SetAttribute("Effect", "1");
            }
            else if (ID == TimelineMediaEditorModel.ToneCurveID)
            {
                property.SetAttribute("Effect", "2");
            }
            else if (ID == TimelineMediaEditorModel.HSLTuningID)
            {
                property.SetAttribute("Effect", "3");
            }
            else if (ID == TimelineMediaEditorModel.ColorWheelID)
            {
                property.SetAttribute("Effect", "4");
            }
            if (!GetStringFromProperty(iop, doc, property, model))
                return null;

            // Whatever the current Clarity and Haze settings are, their values go out as "0", so
            // these two adjustments are not applied to the exported lattice.
            foreach (XmlNode node in property.ChildNodes)
            {
                if (node.Attributes["id"].Value == OperatorIDs.ColorID_Clarity.ToString())
                {
                    node.Attributes["value"].Value = "0";
                }
                else if (node.Attributes["id"].Value == OperatorIDs.ColorID_Haze.ToString())
                {
                    node.Attributes["value"].Value = "0";
                }
            }


            // The element is attached to the document only now, so InnerXml holds just this one
            // root element.
            doc.AppendChild(property);
            return doc.InnerXml;
        }

        /// <summary>
        /// Starts in the last used folder, or else in a translated subfolder of the user's
        /// Documents folder, which is created if it is missing. Returns null on cancel. On OK it
        /// remembers the folder, which is the text before the last backslash, and forces a .cube
        /// extension: "look.png" becomes "look.cube".
        /// </summary>
        private string doBrowse()
        {
            string strTemp = StringTranslator.GetString("LUTProfile.AllFile");
            SaveFileDialog dialog = new SaveFileDialog();
            if (_lutsPath != null)
                dialog.InitialDirectory = _lutsPath;
            else
            {
                string appDataPath =
                    StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineColorEditControl.LUTsPath");
                string lutsPath =
                    System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), appDataPath);
                if (!System.IO.Directory.Exists(lutsPath))
                    System.IO.Directory.CreateDirectory(lutsPath);
                dialog.InitialDirectory = lutsPath;
            }
            strTemp += "(*.cube)|*.cube";

            dialog.Title = "";
            dialog.Filter = strTemp;
            if (dialog.ShowDialog().Value == true)
            {
                string[] filenames = dialog.FileNames;
                if (filenames.Length > 0)
                {
                    int k = filenames[0].LastIndexOf('\\');
                    _lutsPath = filenames[0].Substring(0, k);
                    k = filenames[0].LastIndexOf('.');
                    string szSuffix = filenames[0].Substring(k + 1);
                    if (szSuffix != "cube")
                    {
                        filenames[0] = filenames[0].Substring(0, k);
                        filenames[0] += ".cube";
                    }
                    return filenames[0];
                }
            }

            return null;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="nDimension"></param>
        /// <param name="nDimSize"></param>
        private void InitColorData(byte[] data, int nDimension, int nDimSize)
        {
            // Fills data with an identity lattice of four bytes per entry, so data must hold
            // nDimSize^nDimension*4 bytes. Only the three-dimensional case is filled.
            int cubeSize = (int)Math.Pow(nDimSize, nDimension);

            byte[] curveColor = new byte[nDimSize];
            // Spreads nDimSize levels evenly over 0..255 and rounds to the nearest byte. With 33
            // levels the step is 7.96875, so level 1 gives 8, level 16 gives 128 and level 32
            // gives 255.
            float step = 255.0f / (nDimSize - 1);
            for (int i = 0; i < nDimSize; i++)
            {
                curveColor[i] = (byte)(step * i + 0.5);
            }

            int count = 0;

            if (nDimension == 3)
            {
                for (int m = 0; m < nDimSize; m++)
                {
                    for (int k = 0; k < nDimSize; k++)
                    {
                        // The outer index goes to byte 0 and the inner index to byte 2, so byte 2
                        // changes fastest, and byte 3 is always 255.
                        for (int c = 0; c < nDimSize; c++)
                        {
                            data[count] = curveColor[m];
                            data[count + 1] = curveColor[k];
                            data[count + 2] = curveColor[c];
                            data[count + 3] = 255;
                            count += 4;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A 33-point, three-dimensional lattice has 35937 entries, or 143748 bytes at four bytes
        /// each. The +0.5 keeps a slightly low Math.Pow result from rounding down.
        /// </summary>
        private void SaveColorChangeToLUT(object sender, RoutedEventArgs e)
        {
            string saveLutPath = doBrowse();
            if (saveLutPath == null)
            {
                return;
            }
            int nDimension = 3;
            int nDimSize = 33;
            int cubeSize = (int)(Math.Pow(nDimSize, nDimension) + 0.5);
            int pixelCount = cubeSize;
            int pixeFormat = 1;

            byte[] targetBuffer = new byte[cubeSize * 4];

            InitColorData(targetBuffer, nDimension, nDimSize);

            byte[] oldTargetBuffer = new byte[cubeSize * 4];

            // Effects are applied in a fixed order: enhance, tone curve, HSL, then colour wheel.
            // An inactive or unreadable effect returns null and is skipped.
            string colorProperty = GetEffectProperty(TimelineMediaEditorModel.enhanceID);
            if (!String.IsNullOrEmpty(colorProperty))
            {
                MultiPlayer.ApplyEffect(targetBuffer, oldTargetBuffer, pixelCount, pixeFormat, colorProperty);
                // After each effect, oldTargetBuffer is copied over targetBuffer, so the next
                // effect and the final save use that buffer's contents.
                oldTargetBuffer.CopyTo(targetBuffer, 0);
            }

            colorProperty = GetEffectProperty(TimelineMediaEditorModel.ToneCurveID);
            if (!String.IsNullOrEmpty(colorProperty))
            {
                MultiPlayer.ApplyEffect(targetBuffer, oldTargetBuffer, pixelCount, pixeFormat, colorProperty);
                oldTargetBuffer.CopyTo(targetBuffer, 0);
            }

            colorProperty = GetEffectProperty(TimelineMediaEditorModel.HSLTuningID);
            if (!String.IsNullOrEmpty(colorProperty))
            {
                MultiPlayer.ApplyEffect(targetBuffer, oldTargetBuffer, pixelCount, pixeFormat, colorProperty);
                oldTargetBuffer.CopyTo(targetBuffer, 0);
            }

            colorProperty = GetEffectProperty(TimelineMediaEditorModel.ColorWheelID);
            if (!String.IsNullOrEmpty(colorProperty))
            {
                MultiPlayer.ApplyEffect(targetBuffer, oldTargetBuffer, pixelCount, pixeFormat, colorProperty);
                oldTargetBuffer.CopyTo(targetBuffer, 0);
            }
            // The native side receives a plain char array, so the terminator is added by hand.
            string str = saveLutPath + '\0';

            int result = GraphCalculate_SaveAsLUT_Transform(targetBuffer, str.ToCharArray(), nDimension, nDimSize);

            if (result == 0)
            {
                // On success the new file is added to the LUT profile list found among this
                // control's descendants.
                var lut = VisualTree.FindChild<InspectorItemLUTProfile>(this);          

                lut.AddItem(saveLutPath);
            }
        }

        /// <summary>
        /// 恢复默认值
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            // Finds the first colour effect whose property ID matches HSLTuningID and builds a
            // preset command for it. Nothing happens when there are no colour effects or none of
            // them matches.
            const string m_PresetName = "Default";
            OperatorId ID = HSLTuningID;
            var editor = this.DataContext as TimelineMediaEditorModel;

            IEffectCollection effects = editor.Get_effects_Colors();
            if ((effects == null) || (effects.Count == 0))
                return;

            IEffect hslEffect = null;
            for (int i = 0; i < effects.Count; ++i)
            {
                IEffect effect = effects[i];
                IOperatorProperty effectProperty = effect.GetProperty(effect.Categories);
                if (effectProperty.ID == ID)
                {
                    hslEffect = effect;        
                    break;
                }
            }
            if (m_PresetName != null && hslEffect != null)
            {
                IEffectPropertyPresetCommand command =
                             PublicInterface.Get<ICommandRegistry>().CreateCommand<IEffectPropertyPresetCommand>();
                if (command != null)
                {
                    command.EffectId = hslEffect.ObjectId;
                    // The command covers the whole clip, using the editor's duration converted to
                    // MTime.
                    command.EffectDuration = (MTime)editor.Duration;
                    string presetName = null; //赋null将恢复默认参数
                    command.SetPresetName(presetName);

                    // The command runs only if the command sequence accepts the context lock.
                    if (editor.CommandSequence.TryLockContext(command))
                        editor.CommandSequence.Execute(command);
                }
            }

        }

        /// <summary>
        /// PreviewMouseDown tunnels, so this runs before child controls see the press. It makes the
        /// clicked element the focused element of its focus scope.
        /// </summary>
        private void TimelineColor_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.UIElement)
            {
                UIElement element = sender as UIElement;
                System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(element), element);
            }
        }
    }
}
