/*
 * Logs when a session opens and closes. The Guid returned on opening is passed back as logID when
 * closing.
 */
using System;
using System.Threading.Tasks;

namespace Daldevel.Launcher.Sources
{
    public interface ILogSessionStateWebSource
    {
        Task<Guid> LogSessionOpenedAsync(Guid id);
        Task LogSessionClosedAsync(Guid logID, int activeTime);
    }
}
