using MELROREN.Properties;

namespace MELROREN.Controller
{
    /// <summary>
    /// Holds the game's controllers. Instance is set before any controller is made, since their
    /// constructors reach the others through it.
    /// </summary>
    public class RootController
    {
        private RootController()
        {
            Instance = this;
            PropertiesManager = new PropertiesManager();
        }

        public static RootController Instance { get; private set; }

        public IPropertiesManager PropertiesManager { get; private set; }

        public static RootController Create()
        {
            return new RootController();
        }
    }
}
