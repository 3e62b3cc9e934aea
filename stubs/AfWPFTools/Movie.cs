// Stand-in for the host application's framework (AfWPFTools) as the movie-editor part calls it:
// the value-property bags that keep a track's view settings, the height converter over them and
// the timeline's zoom calculator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Braveren.AppFramework
{
    /// <summary>A named value; a bag holds such values and other bags.</summary>
    public abstract class ValuePropertyBase
    {
        protected ValuePropertyBase(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Hint { get; set; }

        /// <summary>The id that tells the property from the others of its bag.</summary>
        public string ID { get; set; }

        /// <summary>The property (a bag or a group) that holds this one.</summary>
        public ValuePropertyBase Parent { get; set; }

        /// <summary>The unit shown after the value.</summary>
        public string Unit { get; set; }

        /// <summary>True while the user is still changing the value (a drag); false once it is committed.</summary>
        public bool Changing { get; set; }

        /// <summary>The properties whose values and keyframes move together with this one.</summary>
        public PropertyLocking PropertyLocking { get; set; }

        /// <summary>The name of the control that shows the value instead of the default one.</summary>
        public string CustomizedControlType { get; set; }

        public bool NameVisible { get; set; }

        public bool Visible { get; set; }

        public event Action<ValuePropertyBase, string> ChangeEvent;

        protected void OnChanged(string propertyName)
        {
            if (ChangeEvent != null)
                ChangeEvent(this, propertyName);
        }
    }

    /// <summary>Properties whose keyframes move together, and the ratio their sizes keep.</summary>
    public class PropertyLocking
    {
        public bool IsLocked { get; set; }
        public IList<ValuePropertyBase> LockedProperties { get; set; }
        public double lockRatio { get; set; }
    }

    /// <summary>A named bag of value properties.</summary>
    public class ValuePropertyBag : ValuePropertyBase, IEnumerable<ValuePropertyBag>
    {
        readonly List<ValuePropertyBase> _list = new List<ValuePropertyBase>();

        public ValuePropertyBag(string name) : base(name) { }

        public ValuePropertyBag(string name, Action<ValuePropertyBase, string> changed) : base(name)
        {
            if (changed != null)
                ChangeEvent += changed;
        }

        public IList<ValuePropertyBase> ValuePropertyList { get { return _list; } }

        public int Count { get { return _list.Count; } }

        public ValuePropertyBase this[int index] { get { return _list[index]; } }

        /// <summary>Whether the group the bag is shown as is expanded.</summary>
        public bool IsExpanded { get; set; }

        /// <summary>The groups (nested bags) the bag holds.</summary>
        public IEnumerator<ValuePropertyBag> GetEnumerator() { return _list.OfType<ValuePropertyBag>().GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public ValuePropertyBase this[string name]
        {
            get { return _list.FirstOrDefault(p => p.Name == name); }
        }

        public void Add(ValuePropertyBase property)
        {
            _list.Add(property);
        }

        /// <summary>Takes over the other bag's values; with overwrite, its values replace same-named ones.</summary>
        public void Merge(ValuePropertyBag other, bool overwrite)
        {
            if (other == null)
                return;
            foreach (ValuePropertyBase property in other._list)
            {
                ValuePropertyBase own = this[property.Name];
                if (own is ValuePropertyBag && property is ValuePropertyBag)
                    ((ValuePropertyBag)own).Merge((ValuePropertyBag)property, overwrite);
                else if (own == null)
                    _list.Add(property);
                else if (overwrite)
                    _list[_list.IndexOf(own)] = property;
            }
            OnChanged(Name);
        }

        /// <summary>
        /// The bag as the XML the host stores in metadata: an element per bag, holding an element per
        /// number or switch value, each named by its property's name.
        /// </summary>
        public string XMLValueTree
        {
            get { return ToXml().ToString(System.Xml.Linq.SaveOptions.DisableFormatting); }
        }

        System.Xml.Linq.XElement ToXml()
        {
            return new System.Xml.Linq.XElement("Bag", new System.Xml.Linq.XAttribute("Name", Name), _list.Select(p => p is ValuePropertyBag ? ((ValuePropertyBag)p).ToXml()
                : p is ValuePropertyDouble ? new System.Xml.Linq.XElement("Value", new System.Xml.Linq.XAttribute("Name", p.Name), ((ValuePropertyDouble)p).Value.ToString("R", CultureInfo.InvariantCulture))
                : p is ValuePropertyBool ? new System.Xml.Linq.XElement("Value", new System.Xml.Linq.XAttribute("Name", p.Name), ((ValuePropertyBool)p).Value) : null));
        }

        /// <summary>Takes the values of stored XML metadata (as XMLValueTree writes it) into the same-named properties the bag holds; the others keep theirs.</summary>
        public void XMLMerge(string xml)
        {
            XMLMerge(System.Xml.Linq.XElement.Parse(xml));
        }

        void XMLMerge(System.Xml.Linq.XElement bag)
        {
            foreach (System.Xml.Linq.XElement stored in bag.Elements())
            {
                ValuePropertyBase own = this[(string)stored.Attribute("Name")];
                if (own is ValuePropertyBag)
                    ((ValuePropertyBag)own).XMLMerge(stored);
                else if (own is ValuePropertyDouble)
                    ((ValuePropertyDouble)own).Value = double.Parse(stored.Value, CultureInfo.InvariantCulture);
                else if (own is ValuePropertyBool)
                    ((ValuePropertyBool)own).Value = bool.Parse(stored.Value);
            }
        }
    }

    /// <summary>A value property holding one value of type T.</summary>
    public class ValueProperty<T> : ValuePropertyBase
    {
        T _value;

        public ValueProperty(string name, T value) : base(name)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                OnChanged("Value");
            }
        }
    }

    /// <summary>A value property whose value keeps within a range, changed in steps.</summary>
    public class ValuePropertyRange<T, TStep> : ValueProperty<T>
    {
        public ValuePropertyRange(string name, T min, T max, T value, TStep step) : base(name, value)
        {
            MinRange = min;
            MaxRange = max;
            Step = step;
        }

        public T MinRange { get; private set; }
        public T MaxRange { get; private set; }
        public TStep Step { get; private set; }
    }

    public class ValuePropertyDouble : ValuePropertyRange<double, double>
    {
        public ValuePropertyDouble(string name, string hint, double min, double max, double value) : base(name, min, max, value, 0)
        {
            Hint = hint;
            DefaultValue = value;
        }

        /// <summary>The value it was made with.</summary>
        public double DefaultValue { get; private set; }

        public void ResetValueToDefault()
        {
            Value = DefaultValue;
        }

        /// <summary>The flags and the two trailing arguments say how the host shows the value; the stand-in keeps none.</summary>
        public ValuePropertyDouble(string name, string hint, double min, double max, double value, double step, bool flag1, bool flag2, bool flag3, object arg1, object arg2)
            : base(name, min, max, value, step)
        {
            Hint = hint;
            DefaultValue = value;
        }
    }

    public class ValuePropertyBool : ValuePropertyBase
    {
        public ValuePropertyBool(string name, string hint, bool value) : base(name)
        {
            Value = value;
        }

        public bool Value { get; set; }
    }

    /// <summary>
    /// Reads and writes one double of a bag's view sub-bag; the parameter gives
    /// "name;default;min;max".
    /// </summary>
    public class ValuePropertyBagToDoubleConverter
    {
        public string ViewGuid { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] p = ((string)parameter).Split(';');
            double result = double.Parse(p[1], CultureInfo.InvariantCulture);
            ValuePropertyBag bag = value as ValuePropertyBag;
            ValuePropertyBag view = bag == null ? null : bag[ViewGuid] as ValuePropertyBag;
            ValuePropertyDouble property = view == null ? null : view[p[0]] as ValuePropertyDouble;
            if (property != null)
                result = property.Value;
            return Math.Min(Math.Max(result, double.Parse(p[2], CultureInfo.InvariantCulture)), double.Parse(p[3], CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] p = ((string)parameter).Split(';');
            ValuePropertyBag bag = new ValuePropertyBag("MetaData");
            ValuePropertyBag view = new ValuePropertyBag(ViewGuid);
            view.Add(new ValuePropertyDouble(p[0], "", double.Parse(p[2], CultureInfo.InvariantCulture), double.Parse(p[3], CultureInfo.InvariantCulture), (double)value));
            bag.Add(view);
            return bag;
        }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>Works out a new visible range when a view zooms around an anchor time.</summary>
    public class ZoomCalculator
    {
        double _min, _max, _start, _span, _anchor, _minSpan;

        public ZoomCalculator(double min, double max, double anchor)
        {
            SetBoundaries(min, max);
            _anchor = anchor;
        }

        public void SetBoundaries(double min, double max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>The boundaries and the smallest span a zoom may reach.</summary>
        public void SetBoundaries(double min, double max, double minSpan)
        {
            SetBoundaries(min, max);
            _minSpan = minSpan;
        }

        /// <summary>How much faster the view's start or end moves than the dragged edge; NaN while it moves as fast.</summary>
        public double StartAspectRate { get { return double.NaN; } }
        public double EndAspectRate { get { return double.NaN; } }

        /// <summary>Moves the start of the prepared view by diff and keeps its end; false when the span would fall below the smallest.</summary>
        public bool ZoomByViewStartDiff(double diff, out double newStartTime, out double newTimeSpan)
        {
            newStartTime = Math.Max(_start + diff, _min);
            newTimeSpan = _start + _span - newStartTime;
            return newTimeSpan >= _minSpan;
        }

        /// <summary>Moves the end of the prepared view by diff and keeps its start; false when the span would fall below the smallest.</summary>
        public bool ZoomByViewEndDiff(double diff, out double newStartTime, out double newTimeSpan)
        {
            newStartTime = _start;
            newTimeSpan = Math.Min(_span + diff, _max - _start);
            return newTimeSpan >= _minSpan;
        }

        public void PrepareZoom(double startTime, double timeSpan, double anchor, bool forceKeepAnchor)
        {
            _start = startTime;
            _span = timeSpan;
            _anchor = anchor;
        }

        /// <summary>Scales the span by the factor around the anchor; false when nothing would change.</summary>
        public bool ZoomByFactor(double factor, out double newStartTime, out double newTimeSpan)
        {
            newTimeSpan = Math.Min(_span * factor, _max);
            newStartTime = Math.Max(_anchor - (_anchor - _start) * newTimeSpan / _span, _min);
            return factor > 0 && newTimeSpan != _span;
        }

        /// <summary>The change of the visible span; the stand-in keeps the linear change.</summary>
        public static double CalcLogViewportSizeDiff(double timeSpan, double delta, double length, double min, double max)
        {
            return delta;
        }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>The application's dialog window.</summary>
    public class BraverenWindow : System.Windows.Window { }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>Asks for the name of a new group (a nested project).</summary>
    public class NewGroupWindow : BraverenWindow
    {
        public string FileName { get; set; }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>The application's message box.</summary>
    public static class BraverenMessageBox
    {
        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(owner, message, caption, button);
        }

        public static System.Windows.MessageBoxResult Show(string message, string caption, System.Windows.MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(message, caption, button);
        }

        public static System.Windows.MessageBoxResult Show(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image)
        {
            return System.Windows.MessageBox.Show(message, caption, button, image);
        }

        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxResult defaultResult)
        {
            return System.Windows.MessageBox.Show(owner, message, caption, button, System.Windows.MessageBoxImage.None, defaultResult);
        }

        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image, System.Windows.MessageBoxResult defaultResult)
        {
            return System.Windows.MessageBox.Show(owner, message, caption, button, image, defaultResult);
        }

        /// <summary>Shows a message the user can ask not to see again.</summary>
        public static System.Windows.MessageBoxResult Show(string dontAskAgainKey, System.Windows.MessageBoxResult defaultResult, string message, string caption)
        {
            return System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OKCancel);
        }

        public static System.Windows.MessageBoxResult Show(string dontAskAgainKey, System.Windows.MessageBoxResult defaultResult, System.Windows.Window owner, string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxResult dontAskAgainResult)
        {
            return System.Windows.MessageBox.Show(owner, message, caption, button);
        }

        /// <summary>The answer the user asked to keep for the key; None while none is kept.</summary>
        public static System.Windows.MessageBoxResult GetDontAskAgain(string dontAskAgainKey)
        {
            return System.Windows.MessageBoxResult.None;
        }
    }
}

namespace Braveren.AppFramework
{
    /// <summary>The application's clipboard.</summary>
    public static class ClipboardWrapper
    {
        public static System.Windows.IDataObject GetDataObject()
        {
            return System.Windows.Clipboard.GetDataObject();
        }

        public static void SetDataObject(object data)
        {
            System.Windows.Clipboard.SetDataObject(data);
        }

        public static string GetText()
        {
            return System.Windows.Clipboard.GetText();
        }

        public static void SetText(string text)
        {
            System.Windows.Clipboard.SetText(text);
        }
    }

    public static class MemDebug
    {
        /// <summary>Marks an object that should be collected now; the stand-in keeps no record.</summary>
        public static void ShouldCollect(object obj, string name, string kind) { }
    }

    public static class DebugLog
    {
        public static void Trace(string user, string text) { }

        public static void Trace(uint user, uint area, string text) { }

        /// <summary>Traces a formatted line for a user and area; the stand-in keeps no log.</summary>
        public static void Trace(uint user, uint area, string format, params object[] args) { }

        public static void Traceln(uint user, uint area, string format, params object[] args) { }
    }

    public static class DebugUser
    {
        public static class Perf
        {
            public static class Misc
            {
                public const string OpenEditor = "Perf.Misc.OpenEditor";
            }
        }

        public static class Af
        {
            public static class TimelineModel
            {
                public const string SmartInsertParam = "Af.TimelineModel.SmartInsertParam";
            }
        }
    }

    public static class FileUtil
    {
        /// <summary>The path, numbered when a file of that name exists.</summary>
        public static string AutonameFile(string path)
        {
            string candidate = path;
            for (int i = 2; System.IO.File.Exists(candidate); i++)
                candidate = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path) + " (" + i + ")" + System.IO.Path.GetExtension(path));
            return candidate;
        }
    }
}
