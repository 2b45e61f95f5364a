/*
 * Runs the ISimpleServiceLocator calls against the Unity-backed provider, which it sets before it
 * takes Instance. It registers a default and an "fr"-keyed IGreeter mapping and resolves them by
 * generic type, by key and by Type object. It then prints whether singleton registration and
 * Inject make later Get calls hand back one shared object.
 */
using System;
using ServiceLocation.Silverlight.Unity;

namespace ServiceLocation.Example
{
    public interface IGreeter
    {
        string Greet();
    }

    public class EnglishGreeter : IGreeter
    {
        public string Greet() { return "Hello"; }
    }

    public class FrenchGreeter : IGreeter
    {
        public string Greet() { return "Bonjour"; }
    }

    /// <summary>
    /// Sets the Unity provider, registers greeters, and prints what SimpleServiceLocator.Instance
    /// resolves.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            SimpleServiceLocator.SetServiceLocatorProvider(new UnityServiceLocator());
            var locator = SimpleServiceLocator.Instance;

            locator.Register<IGreeter, EnglishGreeter>();
            locator.Register<IGreeter, FrenchGreeter>("fr");
            Console.WriteLine("plain:     " + locator.Get<IGreeter>().Greet());
            Console.WriteLine("keyed fr:  " + locator.Get<IGreeter>("fr").Greet());
            Console.WriteLine("by Type:   " + ((IGreeter)locator.Get(typeof(IGreeter))).Greet());

            locator.RegisterAsSingleton<EnglishGreeter, EnglishGreeter>();
            Console.WriteLine("singleton: same instance " + ReferenceEquals(locator.Get<EnglishGreeter>(), locator.Get<EnglishGreeter>()));

            var french = new FrenchGreeter();
            // The object is built outside the locator and handed to Inject. The next line prints
            // True only if a later Get for the concrete FrenchGreeter type returns that very
            // object.
            locator.Inject(french);
            Console.WriteLine("injected:  same instance " + ReferenceEquals(french, locator.Get<FrenchGreeter>()));
        }
    }
}
