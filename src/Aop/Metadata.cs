/*
 * Four holders, each wrapping one value behind a virtual get/set property; InvokeContext builds a
 * new one on each setter call and exposes them to aspects.
 */
using System;

namespace CybeTia.Aop
{
    /// <summary>
    /// 异常元数据
    /// </summary>
    public class ExceptionMetadata
    {
        private Exception _ex;

        public ExceptionMetadata(Exception ex)
        {
            _ex = ex;
        }

        public virtual Exception Ex
        {
            get
            {
                return _ex;
            }
            set
            {
                _ex = value;
            }
        }
    }

    /// <summary>
    /// 方法元数据
    /// </summary>
    public class MethodMetadata
    {
        private string _methodName;

        public MethodMetadata(string methodName)
        {
            _methodName = methodName;
        }

        public virtual string MethodName
        {
            get
            {
                return _methodName;
            }
            set
            {
                _methodName = value;
            }
        }
    }

    /// <summary>
    /// 参数元数据
    /// </summary>
    public class ParameterMetadata
    {
        private object _para;

        public ParameterMetadata(object para)
        {
            _para = para;
        }

        /// <summary>
        /// The proxy passes arguments to the base method straight from its own argument slots, so
        /// setting Para in a pre aspect does not change what the base method receives.
        /// </summary>
        public virtual object Para
        {
            get
            {
                return _para;
            }
            set
            {
                _para = value;
            }
        }
    }

    /// <summary>
    /// 结果元数据
    /// </summary>
    public class ResultMetadata
    {
        private object _result;

        public ResultMetadata(object result)
        {
            _result = result;
        }

        /// <summary>
        /// The proxy returns its own stored result, so setting Result in a post aspect does not
        /// change the value returned to the caller.
        /// </summary>
        public virtual object Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }
    }
}
