// Stand-in for the host application's framework: the registries of published implementations
// (interface -> type) and published instances (interface -> object).
using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
    /// <summary>Marks an object that the host may publish and hand out by interface.</summary>
    public interface IPublicInterface { }

    /// <summary>Maps an interface to the type that an extender published for it, and creates it.</summary>
    public static class ClassTypeImplementingInterface
    {
        static readonly Dictionary<Type, List<Type>> _types = new Dictionary<Type, List<Type>>();

        public static void Publish<T>(Type implementation)
        {
            if (implementation == null || !typeof(T).IsAssignableFrom(implementation))
                throw new ArgumentException(implementation + " does not implement " + typeof(T));
            List<Type> list;
            if (!_types.TryGetValue(typeof(T), out list))
                _types[typeof(T)] = list = new List<Type>();
            if (!list.Contains(implementation))
                list.Add(implementation);
        }

        public static IList<Type> GetTypes<T>()
        {
            List<Type> list;
            return _types.TryGetValue(typeof(T), out list) ? list.AsReadOnly() : (IList<Type>)new Type[0];
        }

        /// <summary>Creates the first type published for T; null when none is.</summary>
        public static T CreateInstance<T>() where T : class
        {
            List<Type> list;
            if (!_types.TryGetValue(typeof(T), out list) || list.Count == 0)
                return null;
            return (T)Activator.CreateInstance(list[0], true);
        }

        /// <summary>Creates the first type published for T with the constructor arguments; null when none is.</summary>
        public static T CreateInstance<T>(params object[] args) where T : class
        {
            List<Type> list;
            if (!_types.TryGetValue(typeof(T), out list) || list.Count == 0)
                return null;
            return (T)Activator.CreateInstance(list[0], args);
        }

        public static void Clear()
        {
            _types.Clear();
        }
    }

    /// <summary>Keeps the instances published under their interfaces.</summary>
    public static class PublicInterface
    {
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static void Publish<T>(T instance) where T : class
        {
            _instances[typeof(T)] = instance;
        }

        public static void Unpublish<T>()
        {
            _instances.Remove(typeof(T));
        }

        /// <summary>The instance published under T; null when none is.</summary>
        public static T Get<T>() where T : class
        {
            object instance;
            return _instances.TryGetValue(typeof(T), out instance) ? (T)instance : null;
        }

        public static void Clear()
        {
            _instances.Clear();
        }
    }

    /// <summary>Base of the host's extenders: the host calls GetDependencies, Init, PostInit and ShutDown.</summary>
    public abstract class ExtenderRegistration
    {
        public enum Error { OK = 0, Failed = 1 }

        public abstract Error GetDependencies(out string[] depending, out string[] publishing);

        public abstract Error Init();

        public virtual Error PostInit()
        {
            return Error.OK;
        }

        public virtual Error ShutDown()
        {
            return Error.OK;
        }
    }
}
