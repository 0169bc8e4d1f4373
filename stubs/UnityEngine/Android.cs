// Part of the stand-in of the Unity engine: Android Java interop, answered by C# objects the Player registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The phone is a host: a Java class name resolves to what <see cref="Register"/> put under it. A
    /// registered System.Type stands for a Java class whose objects `new AndroidJavaObject(name, args)`
    /// constructs (its static members are the class's static side); any other registered object stands
    /// for the class's static side itself (e.g. com.unity3d.player.UnityPlayer with a currentActivity
    /// member). Members are found by their Java name (exactly, else ignoring case): Call/CallStatic a
    /// method, Get/GetStatic a field or property. Arguments that are AndroidJavaObjects are passed as the
    /// C# objects they wrap; results asked as AndroidJavaObject (or an array of them) are wrapped;
    /// primitives and strings convert. An unknown class or member, or an exception thrown by the C#
    /// side, comes back as an AndroidJavaException, as a Java error would.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, object> registry = new Dictionary<string, object>();

        /// <summary>Puts a C# object (or a System.Type) under a Java class name; null removes it.</summary>
        public static void Register(string javaClassName, object target)
        {
            if (target == null) registry.Remove(javaClassName); else registry[javaClassName] = target;
        }

        /// <summary>The C# object behind this Java object (null for a class whose registration is a Type).</summary>
        public object Target { get; private set; }
        readonly Type type;

        public AndroidJavaObject(string className, params object[] args)
        {
            object registered = Lookup(className);
            Type t = registered as Type;
            if (t == null) { Target = registered; type = registered.GetType(); return; }
            try { Target = Activator.CreateInstance(t, Unwrap(args)); }
            catch (TargetInvocationException e) { throw Java(e.InnerException); }
            catch (MissingMethodException) { throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + args.Length + " arguments"); }
            type = t;
        }

        internal AndroidJavaObject(object target, Type type) { Target = target; this.type = type; }

        internal static object Lookup(string className)
        {
            object registered;
            if (className == null || !registry.TryGetValue(className, out registered))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return registered;
        }

        static AndroidJavaException Java(Exception e)
        {
            return e as AndroidJavaException ?? new AndroidJavaException(e.GetType().FullName + ": " + e.Message, e);
        }

        static object[] Unwrap(object[] args)
        {
            return (args ?? new object[0]).Select(a => a is AndroidJavaObject j ? j.Target : a).ToArray();
        }

        const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        object Invoke(string methodName, object[] args)
        {
            object[] values = Unwrap(args);
            foreach (bool ignoreCase in new[] { false, true })
                foreach (MethodInfo m in type.GetMethods(Members))
                {
                    if (!string.Equals(m.Name, methodName, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != values.Length || (!m.IsStatic && Target == null)) continue;
                    object[] converted = new object[values.Length];
                    bool fits = true;
                    for (int i = 0; i < ps.Length && fits; i++) fits = TryConvert(values[i], ps[i].ParameterType, out converted[i]);
                    if (!fits) continue;
                    try { return m.Invoke(m.IsStatic ? null : Target, converted); }
                    catch (TargetInvocationException e) { throw Java(e.InnerException); }
                }
            if (values.Length == 0 && Target != null && (methodName == "name" || methodName == "toString")) return Target.ToString();
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName + " in " + type.FullName);
        }

        object Field(string fieldName)
        {
            foreach (bool ignoreCase in new[] { false, true })
            {
                BindingFlags flags = Members | (ignoreCase ? BindingFlags.IgnoreCase : 0);
                FieldInfo f = type.GetField(fieldName, flags);
                if (f != null && (f.IsStatic || Target != null)) return f.GetValue(f.IsStatic ? null : Target);
                PropertyInfo p = type.GetProperty(fieldName, flags);
                if (p != null && p.GetGetMethod() != null && (p.GetGetMethod().IsStatic || Target != null))
                {
                    try { return p.GetValue(p.GetGetMethod().IsStatic ? null : Target, null); }
                    catch (TargetInvocationException e) { throw Java(e.InnerException); }
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName + " in " + type.FullName);
        }

        static bool TryConvert(object value, Type to, out object result)
        {
            result = value;
            if (value == null) return !to.IsValueType;
            if (to.IsInstanceOfType(value)) return true;
            if (value is IConvertible && (to.IsPrimitive || to == typeof(string) || to == typeof(decimal)))
            {
                try { result = Convert.ChangeType(value, to); return true; }
                catch (Exception) { return false; }
            }
            return false;
        }

        static T Result<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return value == null ? default(T) : (T)(object)new AndroidJavaObject(value, value.GetType());
            if (typeof(T) == typeof(AndroidJavaObject[]))
                return value == null ? default(T) : (T)(object)((IEnumerable)value).Cast<object>().Select(v => v == null ? null : new AndroidJavaObject(v, v.GetType())).ToArray();
            if (typeof(T) == typeof(string)) return (T)(object)value?.ToString();
            object converted;
            if (!TryConvert(value, typeof(T), out converted)) throw new AndroidJavaException("java.lang.ClassCastException: " + (value == null ? "null" : value.GetType().FullName) + " to " + typeof(T).Name);
            return (T)converted;
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Result<T>(Invoke(methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(Invoke(methodName, args)); }
        public T Get<T>(string fieldName) { return Result<T>(Field(fieldName)); }
        public T GetStatic<T>(string fieldName) { return Result<T>(Field(fieldName)); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Static(className), Lookup(className) as Type ?? Lookup(className).GetType()) { }

        static object Static(string className)
        {
            object registered = Lookup(className);
            return registered is Type ? null : registered;
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
        public AndroidJavaException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>JNI local reference frames: nothing to reserve or free on this host.</summary>
    public class AndroidJNI
    {
        public static int PushLocalFrame(int capacity) { return 0; }
        public static IntPtr PopLocalFrame(IntPtr ptr) { return ptr; }
        public static void ExceptionClear() { }
    }
}
