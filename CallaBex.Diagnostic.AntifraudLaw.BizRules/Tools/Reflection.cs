using System;
using System.IO;
using System.Reflection;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools
{
    /// <summary>
    /// Late binding to the S200 licence library, which is loaded from the installation's folder.
    /// </summary>
    public static class Reflection
    {
        public static object CreateObject(string assemblyFile, string typeName, string folder)
        {
            return Assembly.LoadFrom(Path.Combine(folder, assemblyFile)).CreateInstance(typeName, false);
        }

        public static object GetPropertyValue(object target, string propertyName)
        {
            return target.GetType().GetProperty(propertyName).GetValue(target, null);
        }

        public static object InvokeMethod(object target, string methodName, Type[] parameterTypes, object[] parameters)
        {
            return target.GetType().GetMethod(methodName, parameterTypes).Invoke(target, parameters);
        }

        /// <summary>
        /// The licence library's key is not derived here: the licence stays in force.
        /// </summary>
        public static string Encrypt(string value, int seed)
        {
            throw new NotSupportedException("La clave de la librería de licencias no está disponible.");
        }
    }
}
