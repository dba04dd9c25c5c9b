/*
 * Per-call record that each generated proxy method creates. The method name and arguments are set
 * before the pre aspects run, and the result or caught exception after the base call. The record
 * is then handed to every aspect's Action.
 */
using System;
using System.Collections.Generic;

namespace CybeTia.Aop
{
    public class InvokeContext
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        private ResultMetadata _result;

        /// <summary>
        /// 异常数据对象
        /// </summary>
        private ExceptionMetadata _ex;

        /// <summary>
        /// 参数类型
        /// </summary>
        private List<ParameterMetadata> _parameters;

        /// <summary>
        /// 方法元数据
        /// </summary>
        private MethodMetadata _method;

        /// <summary>
        /// 方法执行结果
        /// </summary>
        public ResultMetadata Result
        {
            get
            {
                return _result;
            }
        }
        /// <summary>
        /// 异常数据
        /// </summary>
        public ExceptionMetadata Ex
        {
            get
            {
                return _ex;
            }
        }
        /// <summary>
        /// 方法参数
        /// </summary>
        public ParameterMetadata[] Parameters
        {
            get
            {
                // Each read copies the list into a new array, so changing that array leaves the
                // stored parameters alone; null means SetParameter was never called, as for a
                // method without parameters.
                if (_parameters != null)
                {
                    return _parameters.ToArray();
                }
                return null;
            }
        }
        /// <summary>
        /// 方法元数据
        /// </summary>
        public MethodMetadata Method
        {
            get
            {
                return _method;
            }
        }
        /// <summary>
        /// 注入方法参数
        /// </summary>
        /// <param name="parameter"></param>
        public void SetParameter(object parameter)
        {
            // The list is created on first use; the proxy calls SetParameter once per argument in
            // declaration order, so Parameters[0] is the first argument.
            if (_parameters == null)
            {
                lock(this)
                {
                    if (_parameters == null)
                    {
                        _parameters = new List<ParameterMetadata>();
                    }
                }
            }
            _parameters.Add(new ParameterMetadata(parameter));
        }       
        /// <summary>
        /// 注入执行异常
        /// </summary>
        /// <param name="e"></param>
        public void SetError(Exception e)
        {
            // A later call replaces the earlier exception; the proxy calls this only in its catch
            // block, so Ex stays null after a successful call.
            _ex = new ExceptionMetadata(e);
        }
        /// <summary>
        /// 注入执行结果
        /// </summary>
        /// <param name="result"></param>
        public void SetResult(object result)
        {
            // The proxy calls this only after the base method returns a value normally, so Result
            // stays null after an exception.
            _result = new ResultMetadata(result);
        }
        /// <summary>
        /// 注入方法名称
        /// </summary>
        /// <param name="methodName"></param>
        public void SetMethod(string methodName)
        {
            _method = new MethodMetadata(methodName);
        }
    }
}
