// Stand-in for the Reflex dependency injection package (not here): a container of singletons
// built from installers, and [Inject] fields filled on scene objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflex.Attributes;
using Reflex.Core;
using Reflex.Enums;
using UnityEngine;

namespace Reflex.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }
}

namespace Reflex.Enums
{
    public enum Lifetime
    {
        Singleton
    }

    public enum Resolution
    {
        Eager
    }
}

namespace Reflex.Core
{
    public interface IInstaller
    {
        void InstallBindings(ContainerBuilder builder);
    }

    /// <summary>
    /// Collects registrations; the last registration of a contract wins. Every registration is
    /// resolved when the container is built (Resolution.Eager, the only resolution here).
    /// </summary>
    public class ContainerBuilder
    {
        private readonly List<(Type[] contracts, Func<Container, object> factory)> _registrations = new();

        public void RegisterType(Type concrete, Type[] contracts, Lifetime lifetime, Resolution resolution)
        {
            _registrations.Add((contracts, c => c.Construct(concrete)));
        }

        public void RegisterFactory<T>(Func<Container, T> factory, Lifetime lifetime, Resolution resolution)
        {
            _registrations.Add((new[] { typeof(T) }, c => factory(c)));
        }

        public Container Build()
        {
            var container = new Container();
            foreach (var (contracts, factory) in _registrations)
            {
                var lazy = new Lazy<object>(() => factory(container));
                foreach (var contract in contracts)
                {
                    container.Bindings[contract] = lazy;
                }
            }

            foreach (var (contracts, _) in _registrations)
            {
                container.Resolve(contracts[0]);
            }

            return container;
        }
    }

    /// <summary>
    /// Holds one instance per registration, made on first resolve.
    /// </summary>
    public class Container
    {
        internal readonly Dictionary<Type, Lazy<object>> Bindings = new();

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (!Bindings.TryGetValue(contract, out var binding))
            {
                throw new InvalidOperationException($"Nothing is registered for {contract.Name}");
            }

            return binding.Value;
        }

        internal object Construct(Type concrete)
        {
            var constructor = concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}

namespace Reflex.Injectors
{
    public static class GameObjectInjector
    {
        /// <summary>
        /// Fills the [Inject] fields of every component on the object and its children.
        /// </summary>
        public static void InjectRecursive(GameObject gameObject, Container container)
        {
            foreach (var component in gameObject.GetComponents<Component>())
            {
                for (var type = component.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsDefined(typeof(InjectAttribute)))
                        {
                            field.SetValue(component, container.Resolve(field.FieldType));
                        }
                    }
                }
            }

            foreach (Transform child in gameObject.transform)
            {
                InjectRecursive(child.gameObject, container);
            }
        }
    }
}
