namespace ServiceLocation
{
    /// <summary>
    /// Registers types and instances and resolves them; SimpleServiceLocator hands out the
    /// provider that implements it.
    /// </summary>
    public interface ISimpleServiceLocator
    {
        T Get<T>();

        object Get(System.Type type);

        T Get<T>(string key);

        void Inject<T>(T instance);

        void InjectAsSingleton<T>(T instance);

        void Register<TInterface, TImplementor>()
            where TImplementor : TInterface;

        void Register<TInterface, TImplementor>(string key)
            where TImplementor : TInterface;

        void RegisterAsSingleton<TInterface, TImplementor>()
            where TImplementor : TInterface;
    }
}
