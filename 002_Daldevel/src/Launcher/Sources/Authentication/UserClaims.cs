/*
 * Validates an OpenID Connect ID token and exposes its claims. FromIdentityToken parses the token
 * and rejects "none" and any algorithm other than RS256, RS384 or RS512. It builds RSA signing
 * keys from the JSON Web Key set and checks the signature, issuer, audience and lifetime. It then
 * requires the iss, sub, iat, aud and exp claims. Every failure yields null rather than an
 * exception, so callers need to test the result before calling GetClaimValue.
 */
using IdentityModel;
using IdentityModel.Jwk;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using JsonWebKey = IdentityModel.Jwk.JsonWebKey;
using JsonWebKeySet = IdentityModel.Jwk.JsonWebKeySet;

namespace Daldevel.Launcher.Sources.Authentication
{
    internal class UserClaims
    {
        private UserClaims(ClaimsPrincipal user, string algorithm)
        {
            User = user;
            Algorithm = algorithm;
        }

        public string Algorithm { get; }
        public ClaimsPrincipal User { get; }

        public static UserClaims FromIdentityToken(string identityToken, string clientId, string issuer, JsonWebKeySet keySet)
        {
            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            // Clearing the map keeps claim types as written in the token, so lookups such as "sub"
            // or "username" match the raw names instead of mapped URIs.
            handler.InboundClaimTypeMap.Clear();
            // The issuer and audience must equal the authority and client ID passed in; expiry and
            // not-before times allow five minutes of clock difference.
            TokenValidationParameters parameters = new TokenValidationParameters
            {
                ValidIssuer = issuer,
                ValidAudience = clientId,
                ValidateIssuer = true,
                NameClaimType = "name",
                RoleClaimType = "role",
                ClockSkew = TimeSpan.FromMinutes(5)
            };

            JwtSecurityToken token;

            try
            {
                // ReadJwtToken only parses and does not verify; malformed input throws, and that
                // becomes null here.
                token = handler.ReadJwtToken(identityToken);
            }
            catch (Exception)
            {
                return null;
            }

            string algorithm = token.Header.Alg;

            // An unsigned token is refused before any key or signature work.
            if (string.Equals(algorithm, "none"))
            {
                return null;
            }

            // Only RSA signatures with SHA-2 are accepted, matching the RSA keys built below; a
            // token signed with HS256 or ES256, for example, returns null.
            if (!ValidSignatureAlgorithms.Contains(algorithm))
            {
                return null;
            }

            ClaimsPrincipal user;

            try
            {
                user = ValidateSignature(identityToken, handler, parameters, keySet);
            }
            catch (Exception)
            {
                return null;
            }

            // CheckRequiredClaim returns null when every required claim exists; otherwise it
            // returns a message naming the first missing one, which is dropped here.
            if (string.IsNullOrWhiteSpace(CheckRequiredClaim(user)))
            {
                return new UserClaims(user, algorithm);
            }

            return null;
        }

        /// <summary>
        /// The HashSet compares algorithm names case-sensitively, so "rs256" is rejected.
        /// </summary>
        private static ICollection<string> ValidSignatureAlgorithms { get; set; } = new HashSet<string>() { "RS256", "RS384", "RS512" };

        /// <summary>
        /// Returns the value of the first claim whose type matches exactly, or null when none
        /// matches or User is null.
        /// </summary>
        public string GetClaimValue(string name)
        {
            IEnumerable<Claim> claims = User?.Claims;
            return claims?.FirstOrDefault(c => c.Type == name)?.Value;
        }

        /// <summary>
        /// Checks claims in the listed order and stops at the first gap; a token lacking both sub
        /// and exp reports only "sub claim is missing".
        /// </summary>
        private static string CheckRequiredClaim(ClaimsPrincipal user)
        {
            foreach (string item in new List<string> { "iss", "sub", "iat", "aud", "exp" })
            {
                Claim subClaim = user.FindFirst(item);

                if (subClaim == null)
                {
                    return item + " claim is missing";
                }
            }
            return null;
        }

        private static ClaimsPrincipal ValidateSignature(string identityToken, JwtSecurityTokenHandler handler, TokenValidationParameters parameters, JsonWebKeySet keySet)
        {
            // RequireSignedTokens defaults to true and FromIdentityToken does not change it, so
            // that caller always gets the key list built.
            if (parameters.RequireSignedTokens)
            {
                List<SecurityKey> issuerSigningKeys = new List<SecurityKey>();
                foreach (JsonWebKey key in keySet.Keys)
                {
                    // Only keys with both an RSA exponent and a modulus can be used. Keys marked
                    // for another use are skipped, and keys with no use are kept.
                    if ((string.IsNullOrWhiteSpace(key.E) == false) && string.IsNullOrWhiteSpace(key.N) == false)
                    {
                        if ((key.Use == "sig") || (key.Use == null))
                        {
                            byte[] exponent = Base64Url.Decode(key.E);
                            byte[] modulus = Base64Url.Decode(key.N);

                            RsaSecurityKey signingKey = new RsaSecurityKey(new RSAParameters
                            {
                                Exponent = exponent,
                                Modulus = modulus
                            })
                            {
                                // Keeping the key ID lets the handler pick the key named by the
                                // token's kid header.
                                KeyId = key.Kid
                            };

                            issuerSigningKeys.Add(signingKey);
                        }
                    }
                }
                parameters.IssuerSigningKeys = issuerSigningKeys;
            }

            // Throws when the signature, issuer, audience or lifetime check fails;
            // FromIdentityToken turns that into null.
            return handler.ValidateToken(identityToken, parameters, out _);
        }
    }
}
