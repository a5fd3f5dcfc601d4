// Stand-in for the sign-in service, which is not part of this program: signs a request in as the user
// that the header "X-User" names, as "id;name;true|false" (the last part: super admin or not).
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DORDEBEX_WMSServer.SignIn
{
    public class HeaderSignInHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "HeaderSignIn";

        public HeaderSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder) : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string[] parts = Request.Headers["X-User"].ToString().Split(';');
            if (parts.Length < 2)
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            List<Claim> claims = new List<Claim> { new Claim(ClaimTypes.NameIdentifier, parts[0]), new Claim(ClaimTypes.Name, parts[1]) };
            if (parts.Length > 2 && bool.TryParse(parts[2], out bool superAdmin) && superAdmin)
            {
                claims.Add(new Claim(ClaimTypes.Role, "SuperAdmin"));
            }
            ClaimsPrincipal principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
        }
    }
}
