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
        Model FindRootModel();
        void Initialize(MVCInfo info);
        bool Shutdown();
    }

    public interface IView : INotifyPropertyChanged
    {
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        string ViewName { get; }
        IModel Model { get; set; }
        FrameworkElement UIElement { get; }
        IList<IView> NestedViews { get; }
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

        public Model FindRootModel()
        {
            Model root = this;
            while (root.ParentModel != null)
                root = root.ParentModel;
            return root;
        }

        /// <summary>This model or the first nested one, depth first, that is of the type; null when none is.</summary>
        public IModel FindModel(Type type, bool includeSelf)
        {
            if (includeSelf && type.IsInstanceOfType(this))
                return this;
            foreach (IModel nested in _nested)
            {
                if (type.IsInstanceOfType(nested))
                    return nested;
                Model model = nested as Model;
                IModel found = model == null ? null : model.FindModel(type, false);
                if (found != null)
                    return found;
            }
            return null;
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

    /// <summary>A view that can be undocked into a window of its own.</summary>
    public interface IFloatView : INotifyPropertyChanging
    {
        bool IsFloat { get; set; }
        string FloatTitle { get; }
    }

    public abstract class View : IView, INotifyPropertyChanged, INotifyPropertyChanging, IFloatView
    {
        readonly List<IView> _nestedViews = new List<IView>();
        IModel _model;
        IView _parentView;
        protected bool _isFloatMode;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>The hint the view was made for.</summary>
        public MvViewHint MvViewHint { get; set; }

        /// <summary>Whether the view is undocked into a window of its own.</summary>
        public virtual bool IsFloat
        {
            get { return _isFloatMode; }
            set
            {
                if (_isFloatMode == value)
                    return;
                OnPropertyChanging("IsFloat");
                _isFloatMode = value;
                OnPropertyChanged("IsFloat");
            }
        }

        public virtual string FloatTitle { get { return ViewName; } set { } }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract string ViewName { get; }

        public abstract FrameworkElement UIElement { get; }

        public IList<IView> NestedViews { get { return _nestedViews; } }

        /// <summary>The shown model; the view follows its PropertyChanged through OnModelPropertyChanged and raises "Model" when it changes.</summary>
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
                OnPropertyChanged("Model");
            }
        }

        public virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public virtual void Initialize(MVCInfo info)
        {
            _parentView = info == null ? null : info.ParentView;
            CreateChildViews();
        }

        public virtual void CreateChildViews() { }

        /// <summary>The outermost view above this one, through the parents the views were nested in or initialized with.</summary>
        public View FindRootView()
        {
            View view = this;
            while (view._parentView is View)
                view = (View)view._parentView;
            return view;
        }

        /// <summary>The nested view of the name; with recursive, also among the nested views' own.</summary>
        public IView FindView(string viewName, bool recursive)
        {
            foreach (IView view in _nestedViews)
            {
                if (view.ViewName == viewName)
                    return view;
                View nested = view as View;
                IView found = recursive && nested != null ? nested.FindView(viewName, true) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Nests the view under this one, which becomes the parent FindRootView climbs to.</summary>
        public void AddNestedView(IView view)
        {
            if (view != null && !_nestedViews.Contains(view))
                _nestedViews.Add(view);
            View nested = view as View;
            if (nested != null)
                nested._parentView = this;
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

        /// <summary>The view for the default hint.</summary>
        public static IView GetView(IModel model)
        {
            return GetView(model, new MvViewHint(MvExpertLevel.Default));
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
            View withHint = view as View;
            if (withHint != null)
                withHint.MvViewHint = hint;
            view.Model = model;
            view.Initialize(new MVCInfo());
            return view;
        }
    }
}
