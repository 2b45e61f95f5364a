/*
 * Holds one process-wide ISimpleServiceLocator in a static field: callers install it through
 * SetServiceLocatorProvider, then read it via Instance, which stays null until set.
 */
namespace ServiceLocation.Silverlight.Unity
{
    public class SimpleServiceLocator
    {
        private static ISimpleServiceLocator simpleServiceLocator;

        public static void SetServiceLocatorProvider(ISimpleServiceLocator simpleServiceLocator)
        {
            Instance = simpleServiceLocator;
        }

        public static ISimpleServiceLocator Instance
        {
            get { return simpleServiceLocator; }
            private set { simpleServiceLocator = value; }
        }
    }
}
