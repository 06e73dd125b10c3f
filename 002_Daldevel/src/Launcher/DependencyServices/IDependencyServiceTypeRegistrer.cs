/*
 * Declares one parameterless method that registers services and returns nothing.
 */
namespace Daldevel.Launcher.DependencyServices
{
    public interface IDependencyServiceTypeRegistrer
    {
        void RegisterServices();
    }
}
