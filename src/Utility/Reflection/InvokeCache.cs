/*
 * Holds one process-wide cache of method invokers keyed by string, read by
 * ReflectionHelper.FastInvoke through a method's token.
 */
using CybeTia.Utility.Cache;

namespace CybeTia.Utility.Reflection
{
    public class InvokeCache
    {
        private static Cache<string, FastInvokeHandler> _cache;

        public static Cache<string, FastInvokeHandler> Cache
        {
            get
            {
                return _cache;
            }
        }
        static InvokeCache()
        {
            _cache = new Cache<string, FastInvokeHandler>();
        }
    }
}
