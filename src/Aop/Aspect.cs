/*
 * Build-time bookkeeping for Proxy. Aspect holds the proxy's aspect fields, one per distinct
 * aspect attribute type, and one MIAspect per intercepted method. Each MIAspect's lists point into
 * those shared fields.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace CybeTia.Aop
{
    public class Aspect
    {
        public List<FieldBuilder> AspectFieldCollection { get; set; }

        public List<MIAspect> MIAspectCollection { get; set; }

        public Aspect()
        {
            AspectFieldCollection = new List<FieldBuilder>();
            MIAspectCollection = new List<MIAspect>();
        }
    }

    public class MIAspect
    {
        public List<FieldBuilder> PreAspectFieldCollection { get; set; }
        public List<FieldBuilder> PostAspectFieldCollection { get; set; }

        /// <summary>
        /// Null when the method has no exception aspect, and then no try/catch is emitted for it.
        /// </summary>
        public FieldBuilder ExAspectField { get; set; }

        public MethodInfo MI { get; set; }

        public MIAspect()
        {
            PreAspectFieldCollection = new List<FieldBuilder>();
            PostAspectFieldCollection = new List<FieldBuilder>();
        }
        
    }
}
