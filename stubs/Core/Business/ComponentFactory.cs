// Working replacement of the platform framework (stubs/, see README): creating components by moniker.
using System;
using System.Linq;
using System.Reflection;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>A component or collection that works against a database for a user.</summary>
    public interface IBusinessObject
    {
        Database Database { get; set; }
        WelririxUser User { get; set; }
    }

    /// <summary>
    /// Creates components: a moniker is a full class name; an interface names the class of the same name
    /// without its leading I, in the interface's namespace.
    /// </summary>
    public static class ComponentFactory
    {
        public static Type FindType(string fullName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
            // Not loaded yet: try the assemblies named like the namespaces of the class, innermost first.
            for (int dot = fullName.LastIndexOf('.'); type == null && dot > 0; dot = fullName.LastIndexOf('.', dot - 1))
            {
                try { type = Assembly.Load(fullName.Substring(0, dot)).GetType(fullName, false); }
                catch (System.IO.IOException) { }
            }
            return type;
        }

        /// <summary>Creates the component named by the moniker, or null when there is no such class.</summary>
        public static object Create(string moniker, Database database, WelririxUser user)
        {
            Type type = FindType(moniker);
            if (type == null || type.IsAbstract) return null;
            object component = Activator.CreateInstance(type);
            IBusinessObject bound = component as IBusinessObject;
            if (bound != null)
            {
                bound.Database = database;
                bound.User = user;
            }
            return component;
        }

        public static T Create<T>(Database database, WelririxUser user) where T : class
        {
            Type i = typeof(T);
            string name = i.IsInterface && i.Name.StartsWith("I") ? i.Name.Substring(1) : i.Name;
            return Create(i.Namespace + "." + name, database, user) as T;
        }
    }
}
