/*
 * Backs a window that shows one chapter marker from a ChapterMarkerModel and lets the user step to
 * the previous or next chapter. The constructor copies the selected item into static fields, which
 * the public properties read and write. Setting ChapterName or Description also writes the value
 * into the model's ChapterList at SelectIndex and calls SetChapterNameDescription. Because the
 * fields are static, every instance of this window shares the same state.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using System.ComponentModel;
using Braveren.NGStudio.Api;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.ChapterMarker
{
    public partial class ChapterMarkerDescription : BraverenWindow, INotifyPropertyChanged
    {
        public static string _ChapterName;
        public static string _Description;
        public static MTime _StartTime;
        public static string _myTime;
        public static ChapterMarkerModel _model;
        public static int _SelectIndex;
        public ChapterMarkerDescription(ChapterMarkerModel model)
        {
            // The fields are assigned directly rather than through the properties, so no
            // PropertyChanged is raised and nothing is written back to the model here.
            _model = model;
            _ChapterName = model.SelectItem.ChapterName;
            // A missing description is replaced by translated default text, which is not stored in
            // the model at this point.
            if(model.SelectItem.Description == null)
            {
                _Description = StringTranslator.GetString("ChapterMarkerDescription.Description");
            }
            else
            {
               _Description = model.SelectItem.Description;
            }
            _StartTime = model.SelectItem.StartTime;
            _myTime = ConverterMtimeToString(model.SelectItem.StartTime);
            _SelectIndex = (int)model.SelectItem.Index;

            InitializeComponent();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #region Properties
        /// <summary>
        /// Formats a time as hours:minutes:seconds, then the culture's decimal separator, then
        /// milliseconds; for example 3725.4567 becomes 3725457 ms and then "01:02:05.457" when the
        /// separator is a dot.
        /// </summary>
        private string ConverterMtimeToString(MTime time)
        {
            // Adding 0.5 before the cast rounds to the nearest millisecond instead of truncating.
            Int64 lT = (Int64)(double)(time * 1000 + 0.5);
            Int64 lMs = lT % 1000; //convert ms
            lT /= 1000;
            Int64 lS = lT % 60; //convert second
            lT /= 60;
            Int64 lM = lT % 60; //convert minute
            lT /= 60;
            Int64 lH = lT; //convert hour
            string outs = String.Format("{0:D2}:{1:D2}:{2:D2}" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "{3:D3}", lH, lM, lS, lMs);
            return outs;
        }

        /// <summary>
        /// Finds the current chapter by name, where the first match wins, and moves to the one
        /// before it; if the current chapter is first or no name matches, count stays 0 and nothing
        /// changes.
        /// </summary>
        private void ForwardClick(object sender, RoutedEventArgs e)
        {
            int count = 0;
            for (int i = 0; i < _model.ChapterList.Count; i++)
            {
                if (_model.ChapterList[i].ChapterName == _ChapterName)
                {
                    count = i;
                    break;
                }
            }
            if (count > 0 && count < _model.ChapterList.Count)
            {
                // SelectIndex must change first, because the ChapterName and Description setters
                // write into ChapterList[SelectIndex]; setting them earlier would copy the
                // neighbour's values onto the chapter being left.
                SelectIndex = (count - 1);
                ChapterName = _model.ChapterList[count - 1].ChapterName;
                Description = _model.ChapterList[count - 1].Description;
                StartTime = _model.ChapterList[count - 1].StartTime;
            }
        }
        private void AfterwardClick(object sender, RoutedEventArgs e)
        {
            // Starting at Count means an unmatched name fails the check below, so the selection
            // does not move.
            int count = _model.ChapterList.Count;
            for (int i = 0; i < _model.ChapterList.Count; i++)
            {
                if (_model.ChapterList[i].ChapterName == _ChapterName)
                {
                    count = i;
                    break;
                }
            }
            // With three chapters, a match at index 1 moves to index 2, while a match at index 2
            // fails 2 < 2 and nothing changes.
            if (count < _model.ChapterList.Count - 1)
            {
                SelectIndex = count + 1;
                ChapterName = _model.ChapterList[count + 1].ChapterName;
                Description = _model.ChapterList[count + 1].Description;
                StartTime = _model.ChapterList[count + 1].StartTime;
            }
        }
        /// <summary>
        /// Returns the shared model reference, which the setters have already updated in place.
        /// </summary>
        public void PutoutModel(out ChapterMarkerModel model)
        {
            model = _model;
        }
        public string ChapterName
        {
            get
            {
                return _ChapterName;
            }
            set
            {
                // Only a real change touches the model, so assigning the same name again does not
                // call SetChapterNameDescription.
                if (_ChapterName != value)
                {
                    _ChapterName = value;
                    _model.ChapterList[SelectIndex].ChapterName = value;
                    _model.SetChapterNameDescription(value, _model.ChapterList[SelectIndex].Description);
                    OnPropertyChanged("ChapterName");
                }
            }
        }
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    _model.ChapterList[SelectIndex].Description = value;
                    _model.SetChapterNameDescription(_model.ChapterList[SelectIndex].ChapterName, value);
                    OnPropertyChanged("Description");
                }
            }
        }
        public MTime StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                if (_StartTime != value)
                {
                    _StartTime = value;
                    // StartTime is not written to the model; it only refreshes the formatted
                    // MyTime text, which raises its own notification before the StartTime one.
                    this.MyTime = ConverterMtimeToString(_StartTime);
                    OnPropertyChanged("StartTime");
                }
            }
        }
        public string MyTime
        {
            get
            {
                return _myTime;
            }
            set
            {
                if (_myTime != value)
                {
                    _myTime = value;
                    OnPropertyChanged("MyTime");
                }
            }
        }
        public int SelectIndex
        {
            get
            {
                return _SelectIndex;
            }
            set
            {
                if (_SelectIndex != value)
                {
                    _SelectIndex = value;
                    OnPropertyChanged("SelectIndex");
                }
            }
        }
        public ChapterMarkerModel Model { set; get; }

        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }
        #endregion
    }
}
