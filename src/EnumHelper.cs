/*
 * Converts between enum values and their text: each value maps to its DescriptionAttribute text,
 * or to its name when it has none. GetValue reverses that by scanning the enum's fields. GetLength
 * counts the declared names.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace WayfinderConfig
{
    public static class EnumHelper
    {
        /// <summary>
        /// Get the array length of an enumerator
        /// </summary>
        public static int GetLength<T>() where T : struct
        {
            // Counts names, not distinct values, so two names sharing one value count as two.
            return Enum.GetNames(typeof(T)).Length;
        }

        /// <summary>
        /// Get the description attribute of an enumerator
        /// </summary>
        public static string GetDescription<T>(this T enumerationValue)
            where T : struct
        {
            Type type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }

            // A combined flags value such as "A, B" matches no member, so the method falls through
            // and returns that text unchanged.
            MemberInfo[] memberInfo = type.GetMember(enumerationValue.ToString());
            if (null != memberInfo && memberInfo.Length > 0)
            {
                object[] attrs = memberInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

                if (null != attrs && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }

            // Members without a DescriptionAttribute fall back to their declared name.
            return enumerationValue.ToString();
        }

        /// <summary>
        /// Get the enumerator value of an enumerator description
        /// </summary>
        public static T GetValue<T>(string description)
        {
            var enumType = typeof(T);

            if (!enumType.IsEnum)
            {
                throw new InvalidOperationException();
            }

            // A field that has a DescriptionAttribute is matched only on that text, never on its
            // name. The comparison is case-sensitive.
            foreach (var field in enumType.GetFields())
            {
                if (Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }

            // When nothing matches, the zero value of T is returned, which may not be a declared
            // member.
            return default;
        }
    }

}
