/*
 * Describes one selectable panner option made of a localized caption, a PannerMode and a focus
 * value. Each setter raises PropertyChanged, so UI bound to an item refreshes when a value is
 * assigned, even if it equals the old one. A static factory builds the fixed set of three options,
 * pairing each mode with its caption and focus. ToString returns the caption, so a combobox
 * showing items without a template displays the localized text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class SurroundItem : INotifyPropertyChanged
    {
        private  uint _focus;
        private PannerMode _pannerMode;
        private string _caption;
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Raising is skipped when no handler is subscribed, because invoking a null delegate
            // would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// PannerModes and thier associated caption.
        /// </summary>
        public static IEnumerable<SurroundItem> GetSurroundModes()
        {
            // A new list and new items are built on every call, so callers never share instances.
            // Focus rises across the three options: 0 for CenterOff, 20000 for Surround51 and
            // 100000 for DialogMode.
            return new List<SurroundItem>(3)
                       {
                           new SurroundItem {Caption = StringTranslator.GetString("MECNS.SurroundPanel.PannerMode.centerOff"), Focus = 0, PannerMode = PannerMode.CenterOff},
                           new SurroundItem {Caption = StringTranslator.GetString("MECNS.SurroundPanel.PannerMode.surr51"), Focus = 20000, PannerMode = PannerMode.Surround51},
                           new SurroundItem {Caption = StringTranslator.GetString("MECNS.SurroundPanel.PannerMode.dialogMode"), Focus = 100000, PannerMode = PannerMode.DialogMode}
                       };
        }
        
        public uint Focus
        {
            get { return _focus; }
            set
            {
                _focus = value;
                OnPropertyChanged("Focus");
            }
        }

        public PannerMode PannerMode
        {
            get { return _pannerMode; }
            set
            {
                _pannerMode = value;
                OnPropertyChanged("PannerMode");
            }
        }

        /// <summary>
        /// used in combobox to display current caption
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns null if Caption was never assigned.
            return Caption;
        }
        
        /// <summary>
        /// Localized caption to show in UI
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }
    }
}
