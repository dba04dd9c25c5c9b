/*
 * Exception that carries the failing SQL text and its parameter values as strings; the exception
 * aspect prints Sql when the caught exception is of this type.
 */
using System;
using System.Collections.Generic;

namespace CybeTia.Aop
{
    public class EFException : ApplicationException
    {
        public string Sql { get; set; }
        public List<string> ParamsStrValueCollection { get; set; }

        public EFException(string message=null, string sql=null, List<string> paramsStrValueCollection=null)
            : base(message)
        {
            Sql = sql;
            ParamsStrValueCollection = paramsStrValueCollection;
        }

        /// <summary>
        /// This overload leaves Sql and ParamsStrValueCollection null.
        /// </summary>
        public EFException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
