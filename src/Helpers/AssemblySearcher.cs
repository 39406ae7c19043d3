using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using Ixdalin.Ace.SignIn;

namespace Ixdalin.Ace.ManagedDialogs.Helpers
{
    /// <summary>
    /// Finds the sign-in service's access-token providers among the assemblies loaded in this
    /// application domain.
    /// </summary>
    public class AssemblySearcher
    {
        /// <summary>
        /// One instance of each concrete provider type found; empty when there is none.
        /// </summary>
        public IObservable<IAccessTokenProvider> GetTellazaAccess()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(GetLoadableTypes)
                .Where(t => typeof(IAccessTokenProvider).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (IAccessTokenProvider)Activator.CreateInstance(t))
                .ToObservable();
        }

        private static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
