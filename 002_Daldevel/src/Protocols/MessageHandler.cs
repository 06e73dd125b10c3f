/*
 * Declares a delegate that runs an Action it is given, and a callback that answers whether a named
 * file exists.
 */
namespace Daldevel.Protocols
{
    public delegate void ExecuteHandler(System.Action methodInvoker);
    public delegate FileExistsResponse FileExistsEventHandler(object sender, string fileName);
}
