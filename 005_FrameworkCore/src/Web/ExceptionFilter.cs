/*
 * Turns unhandled MVC exceptions into JSON responses. FluentValidation failures become a 400
 * listing each error's property name and message. Any other exception becomes a 500 with a fixed
 * message. Every exception this filter handles is logged as an error. The async entry point
 * delegates to the synchronous one.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace Framework.Core.Web
{
    /// <summary>
    /// 异常过滤器
    /// </summary>
    public class ExceptionFilter : FilterBase, IExceptionFilter, IAsyncExceptionFilter
    {
        private readonly ILogger<ExceptionFilter> _logger;

        public ExceptionFilter(ILogger<ExceptionFilter> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// OnException
        /// </summary>
        /// <param name="context"></param>
        public void OnException(ExceptionContext context)
        {
            // Skips exceptions another filter already handled, so neither the response nor the log
            // entry is produced twice.
            if (context.ExceptionHandled)
                return;

            context.ExceptionHandled = true;
            Exception ex = context.Exception;

            // This is an exact type match, so subclasses of ValidationException fall through to
            // the 500 branch.
            if (ex.GetType() == typeof(FluentValidation.ValidationException))
            {
                if (context.Exception is FluentValidation.ValidationException vaEx)
                {
                    context.Result = new JsonResult(vaEx.Errors.Select(p => new { p.PropertyName, Msg = p.ErrorMessage })) { StatusCode = StatusCodes.Status400BadRequest };
                }
            }
            else
            {
                context.Result = new JsonResult("内部错误,未处理的异常。") { StatusCode = StatusCodes.Status500InternalServerError };
            }

            // Validation failures are logged here too, under the same fixed message.
            _logger.LogError(ex, "系统内部错误");
        }

        /// <summary>
        /// OnExceptionAsync
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Task OnExceptionAsync(ExceptionContext context)
        {
            this.OnException(context);
            return Task.CompletedTask;
        }
    }
}
