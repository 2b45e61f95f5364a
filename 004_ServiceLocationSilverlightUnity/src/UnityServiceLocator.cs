/*
 * Wraps a private Unity container behind ISimpleServiceLocator. The Register and Inject methods
 * add types or existing objects to that container, and the Get overloads resolve from it, so each
 * Get depends on an earlier matching registration.
 */
using Unity;
using Unity.Lifetime;
using ServiceLocation;

namespace ServiceLocation.Silverlight.Unity
{
    public class UnityServiceLocator : ISimpleServiceLocator
    {
        private readonly UnityContainer unityContainer;
        public UnityServiceLocator()
        {
            unityContainer = new UnityContainer();
        }
        public T Get<T>()
        {
            return unityContainer.Resolve<T>();
        }

        public object Get(System.Type type)
        {
            return unityContainer.Resolve(type);
        }

        public T Get<T>(string key)
        {
            return unityContainer.Resolve<T>(key);
        }
        public void Inject<T>(T instance)
        {
            // ExternallyControlledLifetimeManager keeps only a weak reference and never disposes
            // the instance, so the caller keeps ownership and must hold it alive.
            unityContainer.RegisterInstance(instance, new ExternallyControlledLifetimeManager());
        }
        // Injects taking ownership of instance i.e. calling dispose on the container will dispose of the instance
        public void InjectAsSingleton<T>(T instance)
        {
            unityContainer.RegisterInstance(instance);
        }

        public void Register<TInterface, TImplementor>()
            where TImplementor : TInterface
        {
            unityContainer.RegisterType<TInterface, TImplementor>();
        }

        public void Register<TInterface, TImplementor>(string key)
            where TImplementor : TInterface
        {
            unityContainer.RegisterType<TInterface, TImplementor>(key); 
        }

        public void RegisterAsSingleton<TInterface, TImplementor>()
            where TImplementor : TInterface
        {
            // The container creates TImplementor once and returns that same object on each later
            // resolve; plain Register creates a new object every time.
            unityContainer.RegisterType<TInterface, TImplementor>(new ContainerControlledLifetimeManager());
        }
    }
}
