// Stand-in for the Microsoft identity platform: a plain OpenID Connect provider (authorization code with
// PKCE) that signs the one user of office365.json in at once, with RS256-signed tokens.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace Office365Stub
{
    public class SignIn
    {
        private const string Session = "stand-in-session";
        private readonly RSA key = RSA.Create(2048);
        private readonly ConcurrentDictionary<string, Dictionary<string, string>> codes = new();
        private readonly GraphStore store;

        public SignIn(GraphStore store)
        {
            this.store = store;
        }

        private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

        public static void Map(WebApplication app)
        {
            app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
            {
                var issuer = Issuer(request);
                return Results.Json(new Dictionary<string, object>
                {
                    ["issuer"] = issuer,
                    ["authorization_endpoint"] = issuer + "/authorize",
                    ["token_endpoint"] = issuer + "/token",
                    ["userinfo_endpoint"] = issuer + "/userinfo",
                    ["end_session_endpoint"] = issuer + "/logout",
                    ["jwks_uri"] = issuer + "/jwks",
                    ["response_types_supported"] = new[] { "code" },
                    ["subject_types_supported"] = new[] { "public" },
                    ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                    ["code_challenge_methods_supported"] = new[] { "S256" },
                    ["scopes_supported"] = new[] { "openid", "profile", "email", "offline_access" }
                });
            });

            app.MapGet("/jwks", (SignIn signIn) =>
            {
                var parameters = signIn.key.ExportParameters(false);
                return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = "stand-in", n = WebEncoders.Base64UrlEncode(parameters.Modulus), e = WebEncoders.Base64UrlEncode(parameters.Exponent) } } });
            });

            // Signs the user in at once: no form, straight back to the client with a code. A silent sign-in
            // (prompt=none) succeeds only while the session that the last sign-in started lasts.
            app.MapGet("/authorize", (HttpRequest request, HttpResponse response, SignIn signIn) =>
            {
                var query = request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                if (query.GetValueOrDefault("prompt") == "none" && !request.Cookies.ContainsKey(Session))
                {
                    return Results.Redirect(QueryHelpers.AddQueryString(query["redirect_uri"], new Dictionary<string, string> { ["error"] = "login_required", ["state"] = query.GetValueOrDefault("state", "") }));
                }
                response.Cookies.Append(Session, "signed-in", new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax });
                var code = Guid.NewGuid().ToString("N");
                signIn.codes[code] = query;
                var back = QueryHelpers.AddQueryString(query["redirect_uri"], new Dictionary<string, string> { ["code"] = code, ["state"] = query.GetValueOrDefault("state", "") });
                return Results.Redirect(back);
            });

            app.MapPost("/token", async (HttpRequest request, SignIn signIn) =>
            {
                var form = await request.ReadFormAsync();
                // This stub accepts only the authorization_code grant and issues no refresh token
                // even when offline_access is asked for; the Microsoft identity platform also
                // takes refresh_token grants. Codes are single-use here but never expire, and the
                // token request's redirect_uri and client_id are not compared with those sent to
                // /authorize.
                if (form["grant_type"] != "authorization_code" || !signIn.codes.TryRemove(form["code"].ToString(), out var asked))
                {
                    return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                }
                // PKCE is checked only when /authorize was given a code_challenge. Without one,
                // any code_verifier or none is accepted.
                if (asked.TryGetValue("code_challenge", out var challenge)
                    && WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))) != challenge)
                {
                    return Results.Json(new { error = "invalid_grant", error_description = "PKCE check failed" }, statusCode: 400);
                }
                var user = signIn.store.User;
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var claims = new Dictionary<string, object>
                {
                    ["iss"] = Issuer(request), ["sub"] = (string)user["id"], ["aud"] = asked["client_id"], ["iat"] = now, ["nbf"] = now, ["exp"] = now + 3600,
                    ["name"] = (string)user["displayName"], ["preferred_username"] = (string)user["userPrincipalName"], ["email"] = (string)user["mail"]
                };
                if (asked.TryGetValue("nonce", out var nonce))
                {
                    claims["nonce"] = nonce;
                }
                var idToken = signIn.Sign(claims);
                claims["aud"] = "https://graph.microsoft.com";
                claims.Remove("nonce");
                return Results.Json(new Dictionary<string, object>
                {
                    ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = asked.GetValueOrDefault("scope", "openid profile"),
                    ["id_token"] = idToken, ["access_token"] = signIn.Sign(claims)
                });
            });

            app.MapGet("/userinfo", (HttpRequest request, SignIn signIn) =>
            {
                // Only the "Bearer " prefix is checked, and the token is neither decoded nor
                // verified. The answer is always the single user from the store, whoever the token
                // names.
                if (!request.Headers.Authorization.ToString().StartsWith("Bearer "))
                {
                    return Results.Unauthorized();
                }
                var user = signIn.store.User;
                return Results.Json(new { sub = (string)user["id"], name = (string)user["displayName"], preferred_username = (string)user["userPrincipalName"], email = (string)user["mail"] });
            });

            app.MapGet("/logout", (HttpRequest request, HttpResponse response) =>
            {
                response.Cookies.Delete(Session);
                string back = request.Query["post_logout_redirect_uri"];
                return back == null ? Results.Ok() : Results.Redirect(QueryHelpers.AddQueryString(back, "state", request.Query["state"].ToString()));
            });
        }

        private string Sign(Dictionary<string, object> claims)
        {
            var header = WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = "stand-in" }));
            var payload = WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(claims));
            var signature = key.SignData(Encoding.ASCII.GetBytes(header + "." + payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return header + "." + payload + "." + WebEncoders.Base64UrlEncode(signature);
        }
    }
}
