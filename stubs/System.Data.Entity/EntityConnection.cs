// Stand-in for the EntityClient and metadata classes of System.Data.Entity: Mono's copy ships
// without its EDM schema resources and cannot load any model. Only the two constructors that
// Common.BuildConnection calls; no model is parsed.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Metadata.Edm;
using System.Linq;
using System.Reflection;

namespace System.Data.Metadata.Edm
{
    public class MetadataWorkspace
    {
        /// <summary>
        /// The names of the .csdl, .ssdl and .msl manifest resources found.
        /// </summary>
        internal List<string> Resources { get; private set; }

        /// <summary>
        /// "res://*/" collects the model resources of every given assembly.
        /// </summary>
        public MetadataWorkspace(IEnumerable<string> paths, IEnumerable<Assembly> assembliesToConsider)
        {
            Resources = new List<string>();
            if (paths.Contains("res://*/"))
            {
                foreach (var assembly in assembliesToConsider)
                {
                    Resources.AddRange(assembly.GetManifestResourceNames().Where(name =>
                        name.EndsWith(".csdl", StringComparison.OrdinalIgnoreCase) ||
                        name.EndsWith(".ssdl", StringComparison.OrdinalIgnoreCase) ||
                        name.EndsWith(".msl", StringComparison.OrdinalIgnoreCase)));
                }
            }
        }
    }
}

namespace System.Data.EntityClient
{
    public class EntityConnection
    {
        public DbConnection StoreConnection { get; private set; }

        /// <summary>
        /// Throws ArgumentException when the workspace holds no conceptual model (.csdl).
        /// </summary>
        public EntityConnection(MetadataWorkspace workspace, DbConnection connection)
        {
            if (!workspace.Resources.Any(name => name.EndsWith(".csdl", StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("The metadata workspace holds no conceptual model (.csdl).", "workspace");
            }
            StoreConnection = connection;
        }
    }
}
