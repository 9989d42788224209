using Microsoft.AspNetCore.Mvc;

namespace Framework.Core.Web
{
    /// <summary>
    /// 基础控制器
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [TypeFilter(typeof(ExceptionFilter))]
    [TypeFilter(typeof(ResultFilter))]
    [TypeFilter(typeof(AuthorizationFilter))]
    [TypeFilter(typeof(ActionFilter))]
    [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None)]
    public abstract class BaseController : Controller
    { }
}
