using System;
using System.Reflection;

namespace GARSALIA.Core
{
    public static class CopyExtensions
    {
        /// <summary>
        /// A new instance made by the copy constructor of the object's own (run-time) type, so a
        /// derived object copies as itself; null gives null.
        /// </summary>
        public static T MakeCopy<T>(this T source) where T : class
        {
            if (source == null)
                return null;
            Type type = source.GetType();
            ConstructorInfo copyConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { type }, null);
            if (copyConstructor == null)
                throw new InvalidOperationException($"{type} has no copy constructor.");
            return (T)copyConstructor.Invoke(new object[] { source });
        }
    }
}
