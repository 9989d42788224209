using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Framework.Core.Web
{
    /// <summary>
    /// 结果过滤器
    /// </summary>
    public class ResultFilter : FilterBase, IResultFilter, IAsyncResultFilter
    {
        /// <summary>
        /// OnResultExecuting
        /// </summary>
        /// <param name="context"></param>
        public void OnResultExecuting(ResultExecutingContext context)
        {
            // Only ObjectResult is rewritten; other results such as ViewResult or StatusCodeResult
            // pass through untouched.
            if (context.Result is ObjectResult objectResult)
            {
                // Content negotiation is dropped, so the response is always JSON; the status code
                // of the ObjectResult is kept.
                context.Result = new JsonResult(objectResult.Value) { StatusCode = objectResult.StatusCode };
            }
        }

        /// <summary>
        /// OnResultExecuted
        /// </summary>
        /// <param name="context"></param>
        public void OnResultExecuted(ResultExecutedContext context)
        {
        }

        /// <summary>
        /// OnResultExecutionAsync
        /// </summary>
        /// <param name="context"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
        {
            // MVC prefers the async interface, so the sync hooks are reached only through this
            // wrapper and must stay called here.
            OnResultExecuting(context);
            ResultExecutedContext executedContext = await next();
            OnResultExecuted(executedContext);
        }
    }
}
