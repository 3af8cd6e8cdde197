namespace MELROREN.Controller
{
    /// <summary>
    /// A controller held by RootController; Delete lets go of what it subscribed to.
    /// </summary>
    public interface IController
    {
        void Delete();
    }
}
