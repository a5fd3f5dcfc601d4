/*
 * Gives static code access to the signed-in user. App.User wraps the current request's
 * ClaimsPrincipal in a new UserInfo on each read, so HttpContextAccessor must be assigned at
 * startup before the first read.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace DORDEBEX_Core
{
    public static class App
    {
        public static IHttpContextAccessor HttpContextAccessor { get; set; }

        /// <summary>
        /// 当前登录用户; UserId 0 and no name outside a request or when nobody signed in.
        /// </summary>
        public static UserInfo User => new UserInfo(HttpContextAccessor?.HttpContext?.User);
    }

    public class UserInfo
    {
        public UserInfo(ClaimsPrincipal principal)
        {
            // A non-numeric identifier such as "abc" gives 0, the same as a missing one.
            UserId = int.TryParse(principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out int id) ? id : 0;
            UserName = principal?.FindFirst(ClaimTypes.Name)?.Value;
            IsSuperAdmin = principal?.IsInRole("SuperAdmin") == true;
        }

        public int UserId { get; }
        public string UserName { get; }
        public bool IsSuperAdmin { get; }
    }
}
