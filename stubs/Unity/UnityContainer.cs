// Stand-in for the Unity 4 dependency-injection container (Microsoft.Practices.Unity: IUnityContainer,
// UnityContainer, LifetimeManager, ContainerControlledLifetimeManager), with only the members this
// project calls. The work is handed on to the served Unity 5.11.10 container (namespace Unity).
using System;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer
    {
        T Resolve<T>();
        object Resolve(Type type);
        IUnityContainer RegisterInstance<T>(T instance);
        IUnityContainer RegisterInstance(Type type, object instance);
        IUnityContainer RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom;
    }

    /// <summary>How long a registered type's instances live.</summary>
    public abstract class LifetimeManager
    {
        internal abstract global::Unity.Lifetime.ITypeLifetimeManager Create();
    }

    /// <summary>One instance per container, made on first resolve.</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.ITypeLifetimeManager Create() => new global::Unity.Lifetime.ContainerControlledLifetimeManager();
    }

    /// <summary>
    /// Builds objects by constructor injection: registered instances and types are handed out as
    /// registered, concrete types that were not registered are built, and the container resolves itself.
    /// </summary>
    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _inner = new global::Unity.UnityContainer();

        public UnityContainer()
        {
            RegisterInstance<IUnityContainer>(this);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type) => _inner.Resolve(type, null);

        public IUnityContainer RegisterInstance<T>(T instance) => RegisterInstance(typeof(T), instance);

        public IUnityContainer RegisterInstance(Type type, object instance)
        {
            _inner.RegisterInstance(type, null, instance, new global::Unity.Lifetime.ContainerControlledLifetimeManager());
            return this;
        }

        public IUnityContainer RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom
        {
            _inner.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager?.Create());
            return this;
        }
    }
}
