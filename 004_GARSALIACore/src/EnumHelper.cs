/*
 * Generic helpers over enum types: GetAttribute reads a custom attribute placed on an enum member
 * through reflection, and GetEnumValues lists every declared value of an enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GARSALIA.Core
{
    public static class EnumHelper
    {
        public static TAttribute GetAttribute<TAttribute, TEnumType>(this TEnumType enumValue)
            where TAttribute : Attribute
        {
            var type = typeof(TEnumType);

            if (!type.IsEnum || enumValue == null)
                return null;

            var attributeType = typeof(TAttribute);

            // GetField looks the member up by its ToString name, so an undefined or combined value
            // finds no field and yields null.
            var attribute = type.GetField(enumValue.ToString())?.GetCustomAttributes(attributeType, false).FirstOrDefault() as TAttribute;

            return attribute;
        }

        public static List<TEnum> GetEnumValues<TEnum>() where TEnum : Enum
            => Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToList();
    }
}
