/*
 * Signs the launcher in to a hub and reads encrypted entries from it. Login runs in a fixed order.
 * First, the URL from ConnectAsync is assigned to Url, which fetches the identity provider's
 * endpoints and a fresh key pair. Next, the handler gets credentials with those parameters, and
 * they are stored. Finally, HubLoginAsync checks the hub version, pre-logs in and unwraps the hub
 * key. LoadConnectionAsync and ResolveSensitiveData rely on the resulting hubClient and
 * companyKey, so settings and sensitive values can only be read after a complete login.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.RemoteDesktopManager.Business;
using IdentityModel.Client;
using Newtonsoft.Json;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.Launcher.Sources.Hub
{
    public partial class HubWebSource : WebSource, IQuickLaunchWebSource
    {
		public const string InheritedCredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
        public const string CustomCredentialConnectionID = "2904ECF2-D3B5-4912-95DC-93F091CA032D";
        public const string EmbeddedCredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
        public const string NoneCredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
        public const string PersonalCredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
        public const string PrivateVaultSearchCredentialConnectionID = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
        public const string PromptCredentialConnectionID = "45479560-173E-435D-8848-C22F863FDC96";

		/// <summary>
		/// Name under which the serialized credentials are stored at login and deleted again on
		/// logout.
		/// </summary>
		private const string lucidCredentialsKey = "lucidCredential";

        #region Fields

        /// <summary>
        /// Stays null until HubLoginAsync has decrypted the hub key; only then is the client
        /// assigned, together with companyKey.
        /// </summary>
        private HubClient hubClient;

        #endregion


	    #region Properties

        /// <summary>
        /// The decrypted hub key. LoadConnectionAsync uses it to decrypt every entry it loads.
        /// </summary>
        private byte[] companyKey;

        /// <summary>
        /// Credentials from the handler. HubLoginAsync reads their encoded private key and also
        /// passes them to the HTTP delegate.
        /// </summary>
        private DaldevelLoginCredentials daldevelLoginCredentials;
        /// <summary>
        /// Rebuilt on every Url assignment, each time with a new key pair. It must not change
        /// between getting credentials and HubLoginAsync, which decrypts with that pair's private
        /// key.
        /// </summary>
        private DaldevelLoginAuthenticationParameters daldevelLoginParameters;

        public override string DisplayName => "Daldevel Hub";

        private string url;
        public string Url 
        {
	        get => url;
	        private set 
	        {
		        url = value;
		        // Setting Url blocks on fetching the login parameters, and that includes a network
		        // discovery call (on the thread pool, so that a UI thread waiting here is not needed to
		        // finish it). Those parameters must be in place before DaldevelLogin runs.
		        daldevelLoginParameters = Task.Run(() => GetDaldevelLoginParameters(Url)).Result;
	        }
        }
        #endregion

        #region Constructors

        public HubWebSource(ApplicationSettingsManager applicationSettingsManager) : base(applicationSettingsManager)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each step depends on the one before: the credential prompt needs the parameters set
        /// through Url, and the hub login needs both. A null result means failure. By the time the
        /// hub login runs, the credentials are already stored, even if that login then fails.
        /// </summary>
        protected override async Task<WebSourceLoginInfo> LoginCoreAsync(IWebSourceAuthProcessHandler handler)
        {
	        Url = await ConnectAsync(handler);

	        daldevelLoginCredentials = DaldevelLogin(handler);
	        if (daldevelLoginCredentials == null)
	        {
		        return null;
	        }

	        if (!await HubLoginAsync(handler))
	        {
		        return null;
	        }

	        // The returned info carries the hub URL, plus the avatar URL and email from the
	        // credentials.
	        return new WebSourceLoginInfo(Url, daldevelLoginCredentials.GravatarImageUrl, daldevelLoginCredentials.Email, LoginMethod.DaldevelLogin);
        }

        protected override Task LogoutCoreAsync()
        {
	        // Deletes the credentials that DaldevelLogin saved.
	        LauncherApp.Current.Get<CredentialManager>().TryDeletePassword(lucidCredentialsKey);
	        return Task.CompletedTask;
        }

        public override async Task<Result<SessionSettings>> GetSettingsAsync(Guid id, Guid vaultId)
        {
            // Reading needs the hub client and key from a completed login, so any other state gets
            // an error result at once.
            if (State != WebSourceState.LoggedIn)
                return Result<SessionSettings>.FromError(UIResources.lblError, MsgResources.NotConnectedToHub);

            try
            {
                var connection = await LoadConnectionAsync(id, vaultId);
                Connection credConnection = null;

                // A blank or non-GUID credential reference means no separate credential entry is
                // loaded, and credConnection stays null.
                if (!(String.IsNullOrWhiteSpace(connection.CredentialConnectionID)) && Guid.TryParse(connection.CredentialConnectionID, out var credConnectionId))
                {
	                // If the credential entry cannot be loaded, a message is shown and the
	                // settings are still converted, only without credentials.
	                try
	                {
		                credConnection = await LoadConnectionAsync(credConnectionId, vaultId);
	                }
	                catch (Exception)
	                {
						await LauncherApp.Current.Get<UIManager>().ShowMessageAsync("Unsupported credential resolving method.", "Error resolving credentials");
					}
                }

                return await HubModelConverter.Instance.ConvertSettings(connection, credConnection, vaultId);
            }
            catch (Exception ex)
            {
	            // Any other failure, such as loading or decrypting the main entry, becomes an
	            // error result carrying the exception message.
	            return Result<SessionSettings>.FromError(MsgResources.ErrorOpeningSession, ex.Message);
            }
        }

        public async Task<string> ResolveSensitiveData(Connection connection, Guid vaultId, string value)
        {
	        // Uses the connection's ID as the entry whose keys decrypt the value.
	        return await ResolveSensitiveData(connection.ID, vaultId, value);
        }

        public async Task<string> ResolveSensitiveData(Guid id, Guid vaultId, string value)
        {
	        // Blank input gives an empty string without any hub call.
	        if (string.IsNullOrWhiteSpace(value))
	        {
		        return String.Empty;
	        }

	        SensitiveProperty model;
	        // A value that is not SensitiveProperty JSON, or that deserializes to null, is treated
	        // as raw encrypted data of the Property type.
	        try
	        {
		        model = JsonManager.LoadObjectFromString<SensitiveProperty>(value) ?? new SensitiveProperty(value, SensitivePropertyType.Property);
	        }
	        catch
	        {
		        model = new SensitiveProperty(value, SensitivePropertyType.Property);
	        }

	        byte[] key;
	        // The type decides which key the hub returns for this entry: Property uses the
	        // sensitive key, and every other type uses the password key. A missing key yields an
	        // empty string instead of an error.
	        if (model.Type == SensitivePropertyType.Property)
	        {
		        var sensitive = await this.hubClient.GetEntrySensitiveKeyAsync(vaultId, id);
		        if (sensitive.SensitiveKey == null)
		        {
			        return String.Empty;
		        }

		        // Keys arrive base64-encoded.
		        key = Convert.FromBase64String(sensitive.SensitiveKey);
	        }
	        else
	        {
		        var password = await this.hubClient.GetEntryPasswordKeyAsync(vaultId, id);
		        if (password.PasswordKey == null)
		        {
			        return String.Empty;
		        }

		        key = Convert.FromBase64String(password.PasswordKey);
	        }
	        
            // Data is decrypted with the fetched key and read as UTF-8.
            return Managed.DecryptWithKeyAsUtf8String(model.Data, key, null);
        }

        public string CreateQuickLaunchArgument(Guid sessionID)
        {
	        // The session ID becomes the id query parameter of the quick-launch URI.
	        return $"launcher://open/hub?id={sessionID}";
        }

        public Task<QuickLaunchQueryResult> MultiRepoSearch(string searchTerm)
        {
	        return Task.FromResult(new QuickLaunchQueryResult());
        }
        
        private async Task<bool> HubLoginAsync(IWebSourceAuthProcessHandler handler)
        {
	        // The HTTP client goes through a HubClientDelegate built from the login parameters and
	        // credentials. The HubClient stays local until the hub key is recovered.
	        var httpClient = new HttpClient(new HubClientDelegate(daldevelLoginParameters, daldevelLoginCredentials));
            var hubClient = new HubClient(url, httpClient);

            var healthz = await hubClient.GetHealthzAsync();
            // The health version must have a major part of at least 2020: for example, 2019.4 is
            // rejected as an invalid source while 2020.1 passes. A version string that Version
            // cannot parse throws here.
            var hubVersion = new Version(healthz.Version);
            if (hubVersion.Major < 2020)
            {
                await handler.ShowErrorAsync("Invalid hub data source");
                return false;
            }

            AuthenticationResult preLoginResult;
            try
            {
	            preLoginResult = await hubClient.PreLoginAsync();
            }
            catch (ApiException e)
            {
	            // An API error at pre-login is shown to the user and ends the login; other
	            // exceptions propagate to the caller.
	            await HandlePreLoginExceptionAsync(e);
	            return false;
            }

            // A missing user, a missing encrypted hub key or a disabled user fails quietly,
            // without a message.
            if (preLoginResult?.AuthenticatedUser == null || preLoginResult.EncryptedHubKey == null || !preLoginResult.AuthenticatedUser.IsEnabled)
            {
	            return false;
            }

            // The keys are unwrapped in two steps. The credentials' base64url value is decrypted
            // with the private half of the key pair generated with the login parameters, giving
            // the user's private key. That key then decrypts the base64 hub key.
            var derivationKey = Daldevel.Cryptography.Utils.DecodeFromBase64Url(daldevelLoginCredentials.PrivateKey);
            var userPrivateKey = Managed.DecryptAsymmetric(derivationKey, daldevelLoginParameters.Keys.PrivateKey);

            var encryptedHubKey = Daldevel.Cryptography.Utils.DecodeFromBase64(preLoginResult.EncryptedHubKey);
            var hubKey = Managed.DecryptAsymmetric(encryptedHubKey, userPrivateKey);

            if (hubKey == null)
	            return false;

            // The fields are set only once the hub key is known, and before the final login call.
            this.hubClient = hubClient;
            this.companyKey = hubKey;

            var loginResult = await hubClient.LoginAsync();
            // Only HTTP 200 counts as success.
            return loginResult.StatusCode == 200;
        }

        private async Task HandlePreLoginExceptionAsync(ApiException e)
        {
	        var uiManager = LauncherApp.Current.Get<UIManager>();

	        // Only 403 and 500 show a message; other status codes end the login silently.
	        switch (e.StatusCode)
	        {
		        case 403:

			        // The response body is parsed as a reason name, ignoring case. If parsing
			        // fails, forbidResult keeps the enum's default value.
			        System.Enum.TryParse<ForbidResultReason>(e.Response, true, out var forbidResult);

			        switch (forbidResult)
			        {
				        case ForbidResultReason.TwoFARequired:
					        await uiManager.ShowMessageAsync(UIResources.lbl2FARequiredMessage, MsgResources.LoginFailed);
					        break;
				        
				        case ForbidResultReason.UserIsDisabled:
					        await uiManager.ShowMessageAsync(MsgResources.UserIsDisabledPleaseContactYourAdministratorToEnableYourAccount, MsgResources.LoginFailed);
					        break;
				        
						case ForbidResultReason.InvitationStateInvalid:
					        await uiManager.ShowMessageAsync(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation, MsgResources.LoginFailed);
					        break;
				        
				        case ForbidResultReason.FirstLoginMustBeDoneOnTheWeb:
					        await uiManager.ShowMessageAsync(MsgResources.YouMustDoTheInitialSetupViaTheWeb, MsgResources.LoginFailed);
					        break;
				        
				        default:
					        // Defaults to the most generic message
					        await uiManager.ShowMessageAsync(MsgResources.AccessDenied, MsgResources.LoginFailed);
					        break;
			        }
			        
			        break;

		        case 500:
			        await uiManager.ShowMessageAsync(MsgResources.UnknownError, MsgResources.LoginFailed);
			        break;
	        }
        }

        private DaldevelLoginCredentials DaldevelLogin(IWebSourceAuthProcessHandler handler)
        {
	        // The handler obtains the credentials using the parameters from the Url assignment, so
	        // Url must be set first. The credentials are then stored as JSON in a secure string
	        // under lucidCredentialsKey before being returned.
	        var credentials = handler.GetDaldevelLoginCredentials(daldevelLoginParameters);

			// Store crendentialManager (lucidCredentialsKey)
			LauncherApp.Current.Get<CredentialManager>().TryStorePassword(lucidCredentialsKey, SecureStringHelper.FromString(JsonConvert.SerializeObject(credentials)));

	        return credentials;
        }

        private async Task<DaldevelLoginAuthenticationParameters> GetDaldevelLoginParameters(string url)
        {
	        // A URL that cannot be parsed falls back to the production parameters.
	        if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var result))
	        {
		        return await CreateDaldevelLoginProdParameters();
	        }
			
	        // Only a host name ending in .xyz selects staging; every other host uses production.
	        if (result.Host.EndsWith(".xyz"))
	        {
		        return await CreateDaldevelLoginStagingParameters();
	        }
			
	        return await CreateDaldevelLoginProdParameters();
        }

        /// <summary>
        /// Reads the staging authority's discovery document with the default policy and takes the
        /// device and token endpoints and the signing key set from it. Each call also generates a
        /// new key pair.
        /// </summary>
        private async Task<DaldevelLoginAuthenticationParameters> CreateDaldevelLoginStagingParameters()
        {
	        var httpClient = new HttpClient();
	        var discoveryRequest = new DiscoveryDocumentRequest
	        {
		        Address = GetAuthority("https://login-staging.vendor.example"),
		        Policy = new DiscoveryPolicy()
	        };

	        var discoveryDocument = await httpClient.GetDiscoveryDocumentAsync(discoveryRequest);
	        
	        return new DaldevelLoginAuthenticationParameters
	        {
		        Authority = GetAuthority("https://login-staging.vendor.example"),
		        DeviceEndpoint = discoveryDocument.DeviceAuthorizationEndpoint,
		        TokenEndpoint = discoveryDocument.TokenEndpoint,
		        ClientID = "<staging-client-id>",
		        RedirectUri = "https://login.vendor.example/op/success",
		        Scope = new []{ "openid", "profile", "email", "hub", "offline_access" },
		        JwtKeys = discoveryDocument.KeySet,
		        Keys = Managed.GenerateKeyPair()
	        };
        }
        
        /// <summary>
        /// Works the same as the staging version, differing only in the authority and client ID.
        /// </summary>
        private async Task<DaldevelLoginAuthenticationParameters> CreateDaldevelLoginProdParameters()
        {
	        var httpClient = new HttpClient();
	        var discoveryRequest = new DiscoveryDocumentRequest
	        {
		        Address = GetAuthority("https://login.vendor.example"),
		        Policy = new DiscoveryPolicy()
	        };

	        var discoveryDocument = await httpClient.GetDiscoveryDocumentAsync(discoveryRequest);
	        
	        return new DaldevelLoginAuthenticationParameters
	        {
		        Authority = GetAuthority("https://login.vendor.example"),
		        DeviceEndpoint = discoveryDocument.DeviceAuthorizationEndpoint,
		        TokenEndpoint = discoveryDocument.TokenEndpoint,
		        ClientID = "<client-id>",
		        RedirectUri = "https://login.vendor.example/op/success",
		        Scope = new []{ "openid", "profile", "email", "hub", "offline_access" },
		        JwtKeys = discoveryDocument.KeySet,
		        Keys = Managed.GenerateKeyPair()
	        };
        }

        private static string FixUrl(string url)
        {
            if (!url.StartsWith("http"))
                return "https://" + url;
            else
                return url;
        }
        
        private async Task<Connection> LoadConnectionAsync(Guid connectionID, Guid repositoryID)
        {
            // The synchronous GetEntry call runs on the thread pool so the caller's thread does
            // not wait on it.
            var entry = await Task.Run(() =>
            {
                return this.hubClient.GetEntry(repositoryID, connectionID);
            });
            // Entry data is decrypted with companyKey, so this works only after HubLoginAsync has
            // set it.
            var connection = JsonConvert.DeserializeObject<Connection>(Managed.DecryptWithKeyAsUtf8String(entry.Data, this.companyKey, null));
            // ID and RepositoryID come from the entry and the argument, overriding whatever the
            // decrypted JSON held.
            connection.ID = entry.Id;
            connection.RepositoryID = repositoryID.ToString();
            return connection;
        }

        #endregion

    }
}
