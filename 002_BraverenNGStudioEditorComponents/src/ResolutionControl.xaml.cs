/*
 * A WPF picker for a video format, narrowed down in four linked combo boxes: aspect, size, frame
 * rate and 2D/3D mode, all filled from VideoFormatPresets.Presets. Changing one box rebuilds the
 * boxes that depend on it and then reselects the entry closest to the current format. The shared
 * state is selectedVF, which the frame rate handler replaces with the chosen preset's format, and
 * selectedPreset, which lets size selection fall back to the preset's Standard. On load the
 * stereoscopic box is filled before the aspect box is set up, then size, frame rate and mode are
 * selected in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.CommonWPFControls;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.JohanssonTools.Ibrary;
using static Braveren.NGStudio.JohanssonTools.VideoFormatPresets;
using Braveren.NGStudio.StudioToolsWPFControls;
using Braveren.NGStudio.Utilities;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class ResolutionControl : UserControl
    {
        /// <summary>
        /// Current format and the value behind SelectedVideoFormat; a value set before load decides
        /// which aspect, size and frame rate start out selected.
        /// </summary>
        private VideoFormat selectedVF = new VideoFormat();
        /// <summary>
        /// Stays null until a frame rate entry is chosen, which turns off the Standard fallback in
        /// SelectSize.
        /// </summary>
        private Preset selectedPreset = null;
    
        /// <summary>
        /// The aspect entries are kept as fields so other methods can read their IsSelected flags
        /// to find the chosen aspect category.
        /// </summary>
        private ComboBoxItem standartAspectCBItem = new ComboBoxItem();
        private ComboBoxItem widescreenAspectCBItem = new ComboBoxItem();
        private ComboBoxItem widescreen21AspectCBItem = new ComboBoxItem();
        private ComboBoxItem squareAspectCBItem = new ComboBoxItem();
        
        public ResolutionControl()
        {
            InitializeComponent();
        }

        #region Properties

        public SequenceModel SequenceModel
        {
            get { return (SequenceModel)GetValue(SequenceModelProperty); }
            set { SetValue(SequenceModelProperty, value); }
        }
        /// <summary>
        /// Registered with a null default value.
        /// </summary>
        public static readonly DependencyProperty SequenceModelProperty =
            DependencyProperty.Register("SequenceModel",
                                        typeof(SequenceModel),
                                        typeof(ResolutionControl),
                                        new UIPropertyMetadata(null));

        public VideoFormat SelectedVideoFormat
        {
            get { return selectedVF; }
            set { selectedVF = value; }
        }

        #endregion

        #region Event handlers
        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            FillStereoscopicComboBox();
            InitAspectComboBox();
            SelectSize();
            SelectFramerate();
            SelectStereoscopicMode();
        }

        private void SelectStereoscopicMode()
        {
            // Acts only when the box has no selection, so an entry already chosen is never
            // overridden here.
            if (stereoscopicComboBox.SelectedItem == null && stereoscopicComboBox.Items.Count >= 1)
            {
                // Index 1 is the 3D entry added by FillStereoscopicComboBox; any other or missing
                // type selects 2D at index 0.
                if (selectedVF.StereoscopicType.HasValue && selectedVF.StereoscopicType.Value == StereoscopicType.SideBySide)
                {
                    stereoscopicComboBox.SelectedItem = stereoscopicComboBox.Items[1];
                }
                else
                {
                    stereoscopicComboBox.SelectedItem = stereoscopicComboBox.Items[0];
                }
            }
        }

        private void FillStereoscopicComboBox()
        {
            // The 21:9 and square aspects offer only 2D, so the list is cut down to one entry.
            if (widescreen21AspectCBItem.IsSelected || squareAspectCBItem.IsSelected)
            {
                stereoscopicComboBox.Items.Clear();
                stereoscopicComboBox.Items.Add(StringTranslator.GetString("ResolutionControl.2D"));
                return;
            }

            // Rebuilt only when one or zero entries are present, so an existing two-entry list
            // keeps its selection when the aspect changes between standard and widescreen.
            if (stereoscopicComboBox.Items.Count <= 1)
            {
                stereoscopicComboBox.Items.Clear();
                stereoscopicComboBox.Items.Add(StringTranslator.GetString("ResolutionControl.2D"));
                stereoscopicComboBox.Items.Add(StringTranslator.GetString("ResolutionControl.3D"));
            }
        }

        private void InitAspectComboBox()
        {
            standartAspectCBItem.Content = StringTranslator.GetString("ResolutionControl.AspectCBItem");
            widescreenAspectCBItem.Content = StringTranslator.GetString("ResolutionControl.WidescreenCBItem");
            widescreen21AspectCBItem.Content = StringTranslator.GetString("ResolutionControl.Widescreen21CBItem");             
            squareAspectCBItem.Content = StringTranslator.GetString("ResolutionControl.SquareCBItem");

            // Standard and widescreen are always offered, and they occupy the first two positions.
            aspectComboBox.Items.Add(standartAspectCBItem);
            aspectComboBox.Items.Add(widescreenAspectCBItem);

            var pixieHandler = PublicInterface.Get<IPixieHandler>();
            // The 21:9 and square entries appear only when this feature is reported enabled; with
            // no handler they stay hidden.
            if (pixieHandler != null && pixieHandler.IsFeatureEnabled(PixieFeatureenum.ASYMMETRICAL_RESOLUTION))
            {
                aspectComboBox.Items.Add(widescreen21AspectCBItem);
                aspectComboBox.Items.Add(squareAspectCBItem);     
            }

            // The checks run from standard to 21:9 to square, so the first match wins, and any
            // format matching none of them counts as widescreen.
            if (VideoFormatPresets.IsStandard(selectedVF))
            {
                standartAspectCBItem.IsSelected = true;
            }
            else if (VideoFormatPresets.IsWideScreen21(selectedVF))
            {
                widescreen21AspectCBItem.IsSelected = true;
            }
            else if (VideoFormatPresets.IsSuqare(selectedVF))
            {
				squareAspectCBItem.IsSelected = true;
            }
            else
            {
                widescreenAspectCBItem.IsSelected = true;
            }
        }

        private void OnAspectCBSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The size list depends on the aspect and the mode list depends on it too, so both are
            // rebuilt and reselected.
            FillSizeComboBox();
            SelectSize();
            FillStereoscopicComboBox();
            SelectStereoscopicMode();
        }

        private void OnSizeCBSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sizeComboBox.SelectedItem != null)
            {
                // Each size item's Tag holds a Preset, and its format decides which frame rates
                // share that size.
                FillFrameratesComboBox(((Preset)((ComboBoxItem)sizeComboBox.SelectedItem).Tag).VideoSourceInfo.VideoFormat);
                SelectFramerate();
            }
        }

        private void OnStereoscopicComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the list is cleared, and that also maps to 2D.
            if (stereoscopicComboBox.SelectedIndex == 1)
            {
                selectedVF.StereoscopicType = StereoscopicType.SideBySide;
            }
            else
            {
                selectedVF.StereoscopicType = StereoscopicType.None;
            }
            // The frame rates are rebuilt from the old size but with the new stereoscopic type,
            // and the size list is then filtered by that type.
            FillFrameratesComboBox(selectedVF);
            FillSizeComboBox();
            SelectSize();
            SelectFramerate();
        }

        private void OnFramerateComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (framerateComboBox.SelectedItem != null)
            {
                // The whole format object is replaced by the preset's format rather than copied
                // field by field.
                selectedVF = ((Preset)((ComboBoxItem)framerateComboBox.SelectedItem).Tag).VideoSourceInfo.VideoFormat;
                selectedPreset = (Preset)((ComboBoxItem)framerateComboBox.SelectedItem).Tag;
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// The size is chosen in three steps: first an item with the same pixel width and height,
        /// then one whose preset Standard equals selectedPreset's, then the first item. For
        /// example, a 1920x1080 format after switching to an aspect with no 1920x1080 entry falls
        /// through to the Standard match, or else to index 0.
        /// </summary>
        private void SelectSize()
        {
            foreach (ComboBoxItem cbItem in sizeComboBox.Items)
            {
                VideoFormat vf = ((Preset)cbItem.Tag).VideoSourceInfo.VideoFormat;
                if (vf.PixelX == SelectedVideoFormat.PixelX && vf.PixelY == SelectedVideoFormat.PixelY)
                {
                    cbItem.IsSelected = true;
                    break;
                }
            }
            if (sizeComboBox.SelectedItem == null && selectedPreset != null)
            {
                foreach (ComboBoxItem cbItem in sizeComboBox.Items)
                {
                    Preset vf = ((Preset)cbItem.Tag);
                    if (vf.Standard == selectedPreset.Standard)
                    {
                        cbItem.IsSelected = true;
                        break;
                    }
                }
            }
            // Only the first item is chosen here; selecting it is what lets the size handler
            // rebuild the frame rates.
            if (sizeComboBox.SelectedItem == null)
            {
                sizeComboBox.SelectedIndex = 0;
            }
        }

        private void SelectFramerate()
        {
            foreach (ComboBoxItem cbItem in framerateComboBox.Items)
            {
                VideoFormat vf = ((Preset)cbItem.Tag).VideoSourceInfo.VideoFormat;
                // Frame length and interlacing must both match; otherwise the first listed rate is
                // chosen.
                if (vf.FrameLength == SelectedVideoFormat.FrameLength && vf.InterlacedType == SelectedVideoFormat.InterlacedType)
                {
                    cbItem.IsSelected = true;
                    break;
                }
            }
            if (framerateComboBox.SelectedItem == null)
            {
                framerateComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Lists every preset that has the given format's pixel size, the same standard-or-not
        /// classification and the same stereoscopic type, with one item per matching preset. Its
        /// Tag keeps the preset so the handler can read back the full format.
        /// </summary>
        private void FillFrameratesComboBox(VideoFormat vf)
        {
            framerateComboBox.Items.Clear();
            for (int i = 0; i  < VideoFormatPresets.Presets.Count; i++)
            {
                var presetVf = VideoFormatPresets.Presets[i].VideoSourceInfo.VideoFormat;
                if (presetVf.PixelX == vf.PixelX && presetVf.PixelY == vf.PixelY &&
                    VideoFormatPresets.IsStandard(vf) == VideoFormatPresets.IsStandard(presetVf) &&
                    presetVf.StereoscopicType == vf.StereoscopicType)
                {
                    var item = new ComboBoxItem();
                    item.Content = VideoFormatPresets.Presets[i].Framerate;
                    item.Tag = VideoFormatPresets.Presets[i];
                    framerateComboBox.Items.Add(item);
                }
            }
        }

        private void FillSizeComboBox()
        {
            sizeComboBox.Items.Clear();
            // The presets are scanned in list order, so among presets that share a pixel size the
            // first one to reach the box becomes its Tag.
            for (int i = 0; i  < VideoFormatPresets.Presets.Count; i++)
            {
                var presetVf = VideoFormatPresets.Presets[i].VideoSourceInfo.VideoFormat;
                // Presets whose width and height are already listed are skipped, so each size
                // appears once.
                if (IsSizeCBContainPreset(presetVf))
                {
                    continue;
                }

                // Keeps presets whose aspect category matches the selected aspect item; widescreen
                // takes every preset that is not standard, 21:9 or square.
                if (VideoFormatPresets.IsStandard(presetVf) && standartAspectCBItem.IsSelected
                    || VideoFormatPresets.IsWideScreen21(presetVf) && widescreen21AspectCBItem.IsSelected
                    || VideoFormatPresets.IsSuqare(presetVf) && squareAspectCBItem.IsSelected                    
                    || ((!VideoFormatPresets.IsStandard(presetVf) && !VideoFormatPresets.IsWideScreen21(presetVf) && !VideoFormatPresets.IsSuqare(presetVf)) && widescreenAspectCBItem.IsSelected))
                {
                    if (presetVf.StereoscopicType == selectedVF.StereoscopicType)
                    {
                        // Ultra high definition sizes are listed only on a 64-bit operating
                        // system.
                        if (OSVersionUtil.Is64BitOS || !VideoFormatPresets.IsUltraHighDefinition(presetVf))
                        {
                            var item = new ComboBoxItem();
                            item.Content = VideoFormatPresets.Presets[i].Size;
                            item.Tag = VideoFormatPresets.Presets[i];
                            sizeComboBox.Items.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches on pixel width and height only, ignoring frame rate, interlacing and
        /// stereoscopic type.
        /// </summary>
        private bool IsSizeCBContainPreset(VideoFormat vf)
        {
            foreach (ComboBoxItem cbItem in sizeComboBox.Items)
            {
                VideoFormat vfSizeCB = ((Preset)cbItem.Tag).VideoSourceInfo.VideoFormat;
                if (vfSizeCB.PixelX == vf.PixelX && vfSizeCB.PixelY == vf.PixelY)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
