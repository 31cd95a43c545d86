using System;
using System.Linq;
using System.Reflection;

namespace ARLive.Dynamic.Resolver
{
    public class DynamicAssemblyResolver
    {
        /// <summary>
        /// The assembly already loaded in the AppDomain whose full name is asked for, else null.
        /// </summary>
        public Assembly ResolveEventHandler(object sender, ResolveEventArgs args)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
        }
    }
}
