/*
 * Lets the user set or clear the mask type of the current source. The create buttons are told
 * apart by their XAML name and each maps to a MaskType, while the delete button maps to
 * MaskType.None. Both paths go through SetMaskType, which reads the MaskEditorModel from
 * DataContext and runs a set-type command through the timeline's command sequence. A key handler
 * makes Enter take focus away from a text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// MaskTypeSetControl.xaml 的交互逻辑
    /// </summary>
    public partial class MaskTypeSetControl : UserControl
    {
        public MaskTypeSetControl()
        {
            InitializeComponent();
        }

        private void OnCreateButtonClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel vm = this.DataContext as MaskEditorModel;

            Button button = sender as Button;
            // Only a Button sender is handled, and a button whose name matches none of the three
            // leaves the mask type unchanged.
            if (button != null)
            {
                if (button.Name == "createShape") //Shape
                {
                    SetMaskType(MaskType.Shape);
                }
                else if (button.Name == "createPanel") //Panel
                {
                    SetMaskType(MaskType.Panel);
                }
                else if (button.Name == "createObj") //Obj
                {
                    SetMaskType(MaskType.Object);
                }
            }
           
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            SetMaskType(MaskType.None);
        }

        private void SetMaskType(MaskType type)
        {
            MaskEditorModel vm = this.DataContext as MaskEditorModel;
            ISequence sequence = vm.Sequence;

            // Without a sequence there is nothing to change, so no command is created.
            if (sequence == null)
            {
                return;
            }

            var cmdReg = PublicInterface.Get<ICommandRegistry>();
            var cmd = cmdReg.CreateCommand<ISequencePanelSourceCommand_SetType>();
            // The command targets the model's current source by its object id and carries the enum
            // value cast to uint.
            cmd.SetFilterSourceID(vm.Source.ObjectId);
            cmd.MaskType = (uint)type;
            vm.TimelineModel.CommandSequence.Execute(cmd);

            // Only Shape and Panel switch the visible tab, while Object and None keep the current
            // one.
            switch (type)
            {
                case MaskType.Shape:
                    vm.SwitchToTagOnly(CurMaskTabType.Shape);
                    break;
                case MaskType.Panel:
                    vm.SwitchToTagOnly(CurMaskTabType.Shape);
                    break;
                case MaskType.Object:
                    break;
                case MaskType.None:
                    break;
                default:
                    break;
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                TextBox txt = sender as TextBox;
                // Clearing both the focused element of the text box's focus scope and the keyboard
                // focus makes Enter end editing in the box.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(txt), null);
                Keyboard.Focus(null);
            }
        }
    }
}
