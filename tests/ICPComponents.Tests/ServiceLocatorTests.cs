/*
 * Checks SimpleServiceLocator backed by a Unity provider: plain and keyed registrations,
 * new-instance and singleton lifetimes, and instances handed in ready-made.
 */
using ServiceLocation.Silverlight.Unity;
using Xunit;

namespace ICPComponents.Tests
{
    public interface IShape { }
    public class Square : IShape { }
    public class Circle : IShape { }

    public class ServiceLocatorTests
    {
        /// <summary>
        /// A new UnityServiceLocator provider is installed before the static Instance is read. Each
        /// test therefore registers into its own container.
        /// </summary>
        private static ServiceLocation.ISimpleServiceLocator NewLocator()
        {
            SimpleServiceLocator.SetServiceLocatorProvider(new UnityServiceLocator());
            return SimpleServiceLocator.Instance;
        }

        [Fact]
        public void PlainAndKeyedRegistrationsResolveSeparately()
        {
            var locator = NewLocator();
            locator.Register<IShape, Square>();
            locator.Register<IShape, Circle>("round");

            Assert.IsType<Square>(locator.Get<IShape>());
            Assert.IsType<Circle>(locator.Get<IShape>("round"));
            // A plain registration builds a new object on every Get.
            Assert.NotSame(locator.Get<IShape>(), locator.Get<IShape>());
        }

        [Fact]
        public void GetByTypeReturnsTheResolvedInstance()
        {
            var locator = NewLocator();
            locator.Register<IShape, Circle>();

            Assert.IsType<Circle>(locator.Get(typeof(IShape)));
        }

        [Fact]
        public void SingletonRegistrationResolvesOneInstance()
        {
            var locator = NewLocator();
            locator.RegisterAsSingleton<IShape, Square>();

            Assert.Same(locator.Get<IShape>(), locator.Get<IShape>());
        }

        [Fact]
        public void InjectedInstancesAreResolved()
        {
            var locator = NewLocator();
            var owned = new Square();
            var shared = new Circle();
            locator.InjectAsSingleton<IShape>(owned);
            // Inject registers the instance under its own type, Circle, so it is resolved by that
            // type.
            locator.Inject(shared);

            Assert.Same(owned, locator.Get<IShape>());
            Assert.Same(shared, locator.Get<Circle>());
        }
    }
}
