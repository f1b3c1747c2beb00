using System;
using System.Collections.Generic;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// The dependencies of an update package: the packages it requires and the packages that require it.
    /// </summary>
    public class DependencyTreeNode
    {
        /// <summary>
        /// The identifiers of the packages that require this one.
        /// </summary>
        public List<Guid> RequiredBy { get; set; }

        /// <summary>
        /// The identifiers of the packages this one requires.
        /// </summary>
        public List<Guid> Requires { get; set; }
    }
}
