using System;
using System.Net.Http;
using System.Threading.Tasks;
using Daldevel.Hub.Clients;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources.Authentication;

namespace Daldevel.Launcher.Sources.Hub
{
    public partial class HubWebSource
    {
        /// <summary>
        /// Asks for the Hub's address until one answers its health check; each failure is shown
        /// and logged. A cancelled handler ends the login.
        /// </summary>
        private async Task<string> ConnectAsync(IWebSourceAuthProcessHandler handler)
        {
            while (!handler.CancellationToken.IsCancellationRequested)
            {
                string url = FixUrl(await handler.GetUrlAsync());

                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        await new HubClient(url, httpClient).GetHealthzAsync();
                    }

                    return url;
                }
                catch (CancellationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (handler.CancellationToken.IsCancellationRequested)
                    {
                        throw new CancellationException();
                    }

                    await handler.ShowErrorAsync(ex.Message);
                    LauncherApp.Current.Get<LogManager>().LogException(ex, true);
                }
            }

            throw new CancellationException();
        }

        /// <summary>
        /// The sign-in authority: the HubAuthority setting when it is set, else the given host.
        /// </summary>
        private string GetAuthority(string fixedAuthority)
        {
            var authority = ApplicationSettingsManager.Settings.HubAuthority;
            return string.IsNullOrWhiteSpace(authority) ? fixedAuthority : authority.TrimEnd('/');
        }
    }
}
