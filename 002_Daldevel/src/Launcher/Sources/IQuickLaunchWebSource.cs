/*
 * Builds a quick-launch argument from a session ID, and runs an asynchronous search returning a
 * QuickLaunchQueryResult.
 */
using System;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;

namespace Daldevel.Launcher.Sources
{
    public interface IQuickLaunchWebSource
    {
        string CreateQuickLaunchArgument(Guid sessionID);
		Task<QuickLaunchQueryResult> MultiRepoSearch(string search);
    }
}
