using Microsoft.AspNetCore.Mvc.Filters;

namespace Framework.Core.Web
{
    /// <summary>
    /// 资源过滤器
    /// </summary>
    public class ResourceFilter : FilterBase, IResourceFilter, IAsyncResourceFilter
    {
        /// <summary>
        /// OnResourceExecuting
        /// </summary>
        /// <param name="context"></param>
        public void OnResourceExecuting(ResourceExecutingContext context)
        {
        }

        /// <summary>
        /// OnResourceExecuted
        /// </summary>
        /// <param name="context"></param>
        public void OnResourceExecuted(ResourceExecutedContext context)
        {
        }

        /// <summary>
        /// OnResourceExecutionAsync
        /// </summary>
        /// <param name="context"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public async Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
        {
            // Both the sync and async interfaces are implemented, so MVC calls only this async
            // method; the sync hooks run solely through these calls.
            OnResourceExecuting(context);
            ResourceExecutedContext executedContext = await next();
            // The executed context comes from next(), so anything done after awaiting it sees the
            // finished resource pipeline.
            OnResourceExecuted(executedContext);
        }
    }
}
