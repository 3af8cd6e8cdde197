using System.Collections.Generic;

namespace MELROREN.Controller
{
    /// <summary>
    /// Keeps what the web service last answered about this player.
    /// </summary>
    public class WebController : IController
    {
        public WebController()
        {
            LastUserPropsResponse = new Dictionary<string, string>();
        }

        /// <summary>
        /// The user properties last downloaded; empty until a download succeeds.
        /// </summary>
        public Dictionary<string, string> LastUserPropsResponse { get; set; }

        public void Delete() { }
    }
}
