// Stand-in for the host application's WPF framework (AfWPFTools): the model/view base classes
// and the registries through which an extender publishes its models, views and commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public interface IModel : INotifyPropertyChanged
    {
        IList<IModel> NestedModels { get; }
        void Initialize(MVCInfo info);
        bool Shutdown();
    }

    public interface IView
    {
        string ViewName { get; }
        IModel Model { get; set; }
        FrameworkElement UIElement { get; }
        void Initialize(MVCInfo info);
        void Shutdown();
    }

    /// <summary>What the host hands to a model or view when it sets it up.</summary>
    public class MVCInfo
    {
        public IModel ParentModel { get; set; }
        public IView ParentView { get; set; }
    }

    public enum MvExpertLevel { Novice, Intermediate, Expert, Default }

    public class MvViewHint
    {
        public MvExpertLevel level;
        public object config;

        public MvViewHint(MvExpertLevel level) : this(level, null) { }

        public MvViewHint(MvExpertLevel level, object config)
        {
            this.level = level;
            this.config = config;
        }
    }

    /// <summary>How well a factory can show a model; None means it cannot.</summary>
    public enum MvRanking { None = 0, Low = 10, Normal = 20, Good = 30, High = 40, Perfect = 50 }

    public interface IViewFactory
    {
        IView Create(IModel model, MvViewHint hint);
        MvRanking GetRanking(IModel model, MvViewHint hint);
    }

    public abstract class Model : IModel
    {
        readonly List<IModel> _nested = new List<IModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<IModel> NestedModels { get { return _nested; } }

        /// <summary>The model this one is nested in; null for a root model.</summary>
        public Model ParentModel { get; private set; }

        protected MVCInfo Info { get; private set; }

        public void AddNestedModel(IModel model)
        {
            if (model == null || _nested.Contains(model))
                return;
            _nested.Add(model);
            Model nested = model as Model;
            if (nested != null)
                nested.ParentModel = this;
        }

        public IModel FindRootModel()
        {
            Model root = this;
            while (root.ParentModel != null)
                root = root.ParentModel;
            return root;
        }

        public void RemoveNestedModel(IModel model)
        {
            _nested.Remove(model);
        }

        public virtual void Initialize(MVCInfo info)
        {
            Info = info;
            foreach (IModel nested in _nested.ToList())
                nested.Initialize(new MVCInfo { ParentModel = this });
        }

        public virtual bool Shutdown()
        {
            bool ok = true;
            foreach (IModel nested in _nested.ToList())
                ok &= nested.Shutdown();
            return ok;
        }

        /// <summary>
        /// The nearest model up the chain of parent models that is of the type; null when none is.
        /// </summary>
        public IModel FindParentModel(Type type)
        {
            return FindParentModel(type, false);
        }

        public IModel FindParentModel(Type type, bool includeSelf)
        {
            IModel model = includeSelf ? this : (Info == null ? null : Info.ParentModel);
            while (model != null)
            {
                if (type.IsInstanceOfType(model))
                    return model;
                Model parent = model as Model;
                model = parent == null || parent.Info == null ? null : parent.Info.ParentModel;
            }
            return null;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class View : IView, INotifyPropertyChanged
    {
        readonly List<IView> _nestedViews = new List<IView>();
        IModel _model;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract string ViewName { get; }

        public abstract FrameworkElement UIElement { get; }

        public IList<IView> NestedViews { get { return _nestedViews; } }

        /// <summary>The shown model; the view follows its PropertyChanged through OnModelPropertyChanged.</summary>
        public virtual IModel Model
        {
            get { return _model; }
            set
            {
                if (_model != null)
                    _model.PropertyChanged -= OnModelPropertyChanged;
                _model = value;
                if (_model != null)
                    _model.PropertyChanged += OnModelPropertyChanged;
            }
        }

        public virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public virtual void Initialize(MVCInfo info)
        {
            CreateChildViews();
        }

        public virtual void CreateChildViews() { }

        public void AddNestedView(IView view)
        {
            if (view != null && !_nestedViews.Contains(view))
                _nestedViews.Add(view);
        }

        /// <summary>Places an element of another view into this one at target; false when it has no such place.</summary>
        public virtual bool Inject(FrameworkElement element, string target)
        {
            return false;
        }

        public virtual FrameworkElement GetElementByName(string name)
        {
            return UIElement == null ? null : UIElement.FindName(name) as FrameworkElement;
        }

        public virtual void Shutdown()
        {
            foreach (IView view in _nestedViews.ToList())
                view.Shutdown();
            _nestedViews.Clear();
            Model = null;
        }
    }

    /// <summary>Keeps the registered view factories and builds the view of the best-ranked one.</summary>
    public static class ModelViewManager
    {
        static readonly List<IViewFactory> _factories = new List<IViewFactory>();

        public static void RegisterView(IViewFactory factory)
        {
            if (factory != null && !_factories.Contains(factory))
                _factories.Add(factory);
        }

        public static void UnregisterView(IViewFactory factory)
        {
            _factories.Remove(factory);
        }

        public static IViewFactory FindFactory(IModel model, MvViewHint hint)
        {
            IViewFactory best = null;
            MvRanking bestRanking = MvRanking.None;
            foreach (IViewFactory factory in _factories.ToList())
            {
                MvRanking ranking = factory.GetRanking(model, hint);
                if (ranking > bestRanking)
                {
                    best = factory;
                    bestRanking = ranking;
                }
            }
            return best;
        }

        /// <summary>Creates, binds and initialises the view; null when no factory can show the model.</summary>
        public static IView GetView(IModel model, MvViewHint hint)
        {
            if (model == null)
                return null;
            IViewFactory factory = FindFactory(model, hint);
            if (factory == null)
                return null;
            IView view = factory.Create(model, hint);
            if (view == null)
                return null;
            view.Model = model;
            view.Initialize(new MVCInfo());
            return view;
        }
    }
}
