using Daldevel.Launcher.Api;
using Daldevel.Protocols;
using Xunit;

namespace Daldevel.Tests.Protocols
{
    public class DaldevelProtocolsHelperTests
    {
        [Fact]
        public void AConnectionFailureNamesTheSessionAndTheCodeWhileOtherCodesGetTheBareMessage()
        {
            string bare = CompletionCode.SSH_FAIL_KEY_DUPLICATE.CompletionCodeToErrorMessage("srv01");
            Assert.DoesNotContain("srv01", bare);

            // A listed code, and the last code of the SSH range that also gets the details.
            foreach (CompletionCode code in new[] { CompletionCode.FAIL_TIMEOUT, CompletionCode.SSH_FAIL_NO_MEDIA })
            {
                string message = code.CompletionCodeToErrorMessage("srv01");
                Assert.StartsWith(bare + " srv01\n", message);
                Assert.EndsWith(": " + code, message);
            }
        }

        [Fact]
        public void ARefusalAsksToCheckTheCredentials()
        {
            string refused = CompletionCode.FAIL_CONNECTION_REFUSED.CompletionCodeToErrorMessage("srv01");

            Assert.DoesNotContain("srv01", refused);
            Assert.NotEqual(CompletionCode.SSH_FAIL_KEY_DUPLICATE.CompletionCodeToErrorMessage("srv01"), refused);
            Assert.Equal(refused, CompletionCode.FTP_FAIL_LOGGIN_DENIED.CompletionCodeToErrorMessage("srv01"));
        }

        [Fact]
        public void EachTunnelTypeGoesToItsProxyTypeAndAnUnknownOneToHttp()
        {
            Assert.Equal(ProxyType.PROXY_TYPE_HTTP, ProxyTunnelType.Http.ConvertProxyType());
            Assert.Equal(ProxyType.PROXY_TYPE_SOCKS4, ProxyTunnelType.Socks4.ConvertProxyType());
            Assert.Equal(ProxyType.PROXY_TYPE_SOCKS4A, ProxyTunnelType.Socks4A.ConvertProxyType());
            Assert.Equal(ProxyType.PROXY_TYPE_SOCKS5, ProxyTunnelType.Socks5.ConvertProxyType());
            Assert.Equal(ProxyType.PROXY_TYPE_HTTP, ((ProxyTunnelType)9).ConvertProxyType());
        }
    }
}
