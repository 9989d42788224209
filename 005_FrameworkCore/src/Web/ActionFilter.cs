using Microsoft.AspNetCore.Mvc.Filters;

namespace Framework.Core.Web
{
    /// <summary>
    /// 操作过滤器
    /// </summary>
    public class ActionFilter : FilterBase, IActionFilter, IAsyncActionFilter
    {
        /// <summary>
        /// OnActionExecuting
        /// </summary>
        /// <param name="context"></param>
        public void OnActionExecuting(ActionExecutingContext context)
        {
        }

        /// <summary>
        /// OnActionExecuted
        /// </summary>
        /// <param name="context"></param>
        public void OnActionExecuted(ActionExecutedContext context)
        {
        }

        /// <summary>
        /// OnActionExecutionAsync
        /// </summary>
        /// <param name="context"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            OnActionExecuting(context);
            ActionExecutedContext executedContext = await next();
            OnActionExecuted(executedContext);
        }
    }
}
