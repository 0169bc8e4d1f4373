using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calmenia.BookEngine.TeddyDay
{
	/**
	 * this file contains indirection for System.Reflection data types.  this indirection is to allow
	 * for reflection usage on platforms where both reflection and reflection-like behaviors (eg, Metro)
	 * need to be equally well supported here.
	 */



	public static class TypeInfoUtils
	{
		/// <summary>
		/// Compares only the directly listed interfaces of t for exact equality, so a generic
		/// interface must match its full closed type.
		/// </summary>
		public static bool ImplementsInterface<TInterface>(Type t)
		{
			Type interfaceType = typeof(TInterface);

			Type[] interfaceTypes = t.GetInterfaces();
			foreach (Type type in interfaceTypes)
			{
				if (interfaceType.Equals(type))
				{
					return true;
				}
			}
			return false;
		}

        public static bool IsAssignableFrom(Type t, Type assignableFrom)
        {
            return t.IsAssignableFrom(assignableFrom);
        }

		public static bool IsClass(Type t)
		{
			return t.IsClass;
		}

		public static bool IsEnum(Type t)
		{
			return t.IsEnum;
		}

		/// <summary>
		/// Yields lazily, so the property list is read from t only when the result is enumerated.
		/// </summary>
		public static IEnumerable<PropertyInfo> GetPublicProperties(Type t)
		{
			foreach (PropertyInfo curProp in t.GetProperties())
			{
				yield return curProp;
			}
		}

		/// <summary>
		/// GetFields with no flags returns only public instance and static fields, inherited ones
		/// included.
		/// </summary>
		public static IEnumerable<FieldInfo> GetPublicFields(Type t)
		{
			foreach (FieldInfo curField in t.GetFields())
			{
				yield return curField;
			}
		}

		public static MethodInfo GetMethod(Type t, string methodName, Type[] paramTypes)
		{
			return t.GetMethod(methodName, paramTypes);
		}
	}
}
