/*
 * Common base for the framework's filters, giving each a name that only subclasses can set and an
 * overridable order.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace Framework.Core.Web
{
    /// <summary>
    /// 过滤器基类
    /// </summary>
    public abstract class FilterBase : IOrderedFilter
    {
        /// <summary>
        /// 过滤器名称
        /// </summary>
        public string Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// 顺序
        /// </summary>
        public virtual int Order
        {
            get
            {
                // The default order, 1073741823, sits mid-range, so overrides can order a filter
                // on either side of it.
                return int.MaxValue / 2;
            }
        }
    }
}
