using Microsoft.AspNetCore.Mvc.Filters;

namespace Framework.Core.Web
{
    /// <summary>
    /// 鉴权过滤器
    /// </summary>
    public class AuthorizationFilter : FilterBase, IAuthorizationFilter, IAsyncAuthorizationFilter
    {
        /// <summary>
        /// OnAuthorization
        /// </summary>
        /// <param name="context"></param>
        public void OnAuthorization(AuthorizationFilterContext context)
        {
        }

        /// <summary>
        /// OnAuthorizationAsync
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            // MVC calls only the async method when both are implemented; this forwards to the sync
            // hook so overriding it is enough.
            this.OnAuthorization(context);
            return Task.CompletedTask;
        }
    }
}
