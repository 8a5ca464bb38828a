// Stand-in for Xamarin.Forms' DependencyService (not served here): platform implementations registered by the head
// (or the host) and handed out as one shared instance each.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public static class DependencyService
    {
        private static readonly List<(Type Service, Type Impl)> Registered = new List<(Type, Type)>();
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

        /// <summary>Registers an implementation; Get finds it under any interface or base type it has.</summary>
        public static void Register<TImpl>() where TImpl : class => Register<TImpl, TImpl>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (Instances) { Registered.Add((typeof(T), typeof(TImpl))); Instances.Remove(typeof(T)); }
        }

        /// <summary>The shared instance of the registered implementation, or null when none is registered.</summary>
        public static T Get<T>() where T : class
        {
            lock (Instances)
            {
                if (Instances.TryGetValue(typeof(T), out var instance)) return (T)instance;
                var impl = Registered.LastOrDefault(r => typeof(T).IsAssignableFrom(r.Service)).Impl;
                if (impl == null) return null;
                var created = (T)Activator.CreateInstance(impl);
                Instances[typeof(T)] = created;
                return created;
            }
        }
    }
}
