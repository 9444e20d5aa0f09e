using System;
using System.Collections;
using System.Collections.Generic;

namespace VelviNex.BuildTool.Core
{
    /// <summary>
    /// Contains useful type extension methods.
    /// </summary>
    public static class TypeExtensionMethods
    {
        /// <summary>
        /// Determines if a type is a collection, and if so, what is the item type.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <param name="itemType">The collection item type, when the requested type is a collection.</param>
        /// <returns><c>true</c> for collections, <c>false</c> otherwise.</returns>
        public static bool IsCollectionType(this Type type, out Type itemType)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Arrays are checked first and report their element type, so int[][] gives int[].
            if (type.IsArray)
            {
                itemType = type.GetElementType();
                return true;
            }

            var mappingFunctions = new Dictionary<Type, Func<Type, Type>>
            {
                { typeof(IDictionary<,>), t => typeof(KeyValuePair<,>).MakeGenericType(t.GetGenericArguments()) },
                { typeof(IDictionary), _ => typeof(KeyValuePair<object, object>) },
                { typeof(IList<>), t => t.GetGenericArguments()[0] },
                { typeof(ICollection<>), t => t.GetGenericArguments()[0] },
                { typeof(IList), _ => typeof(object) },
                { typeof(IEnumerable<>), t => t.GetGenericArguments()[0] },
                { typeof(ICollection), _ => typeof(object) },
                { typeof(IEnumerable), _ => typeof(object) },
            };

            // The type itself is tried first. A closed generic such as List<int> maps through its
            // definition, which is not in the table, so it falls through to its interfaces. Each
            // mapper gets the closed type so it can read its arguments.
            if (mappingFunctions.TryGetValue(type.IsGenericType ? type.GetGenericTypeDefinition() : type, out var mapper))
            {
                itemType = mapper(type);
                return true;
            }

            // The first implemented interface with a mapping decides the item type, and
            // GetInterfaces follows no fixed order. A string counts as a collection here.
            foreach (var interfaceType in type.GetInterfaces())
            {
                if (mappingFunctions.TryGetValue(interfaceType.IsGenericType ? interfaceType.GetGenericTypeDefinition() : interfaceType, out mapper))
                {
                    itemType = mapper(interfaceType);
                    return true;
                }
            }

            itemType = typeof(object);
            return false;
        }
    }
}
