/*
 * Issues a locally signed HMAC-SHA256 JWT for one generated player identity. The Guid is fixed per
 * instance, so every token from the same instance carries the same subject and display name.
 */
namespace Elbevo.Services.Implementations.Local
{
    using Elbevo.Services.Interfaces;
    using Microsoft.IdentityModel.Tokens;
    using System;
    using System.IdentityModel.Tokens.Jwt;
    using System.Security.Claims;
    using System.Text;
    using System.Threading.Tasks;

    public class LocalPlatformApiClient : IPlatformApiClient
    {
        private Guid _id = Guid.NewGuid();

        public Task<string> GetAccessToken()
        {
            // Для локалки - тестовый JWT

            string key = "YOUR_LOCAL_DEV_SIGNING_KEY_AT_LEAST_32_BYTES";

            var securityKey = new SymmetricSecurityKey(
                Encoding.UTF8.GetBytes(key)
            );

            var credentials = new SigningCredentials(
                securityKey,
                SecurityAlgorithms.HmacSha256
            );

            // With an id starting "a1b2c3d4", the name claim becomes "Player a1b2", because the
            // range takes the first four characters.
            var claims = new[]
            {
                new Claim("sub", _id.ToString()), // NameIdentifier == "sub"
                new Claim("name", $"Player {_id.ToString()[0..4]}") // Name == "name"
            };

            // A new token is built on each call and is valid for one hour from that moment. No
            // issuer or audience is set.
            var token = new JwtSecurityToken(
                claims: claims,
                expires: DateTime.UtcNow.AddHours(1),
                signingCredentials: credentials
            );

            return Task.FromResult(
                new JwtSecurityTokenHandler().WriteToken(token)
            );
        }
    }
}
