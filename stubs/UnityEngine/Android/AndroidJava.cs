// Stand-in for Unity: AndroidJavaObject / AndroidJavaClass. A Java class is the C# class of the same full name in this
// assembly (stubs/Android; a nested class "a.B$C" is a.B+C); members are found by reflection, by name and arguments.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;
        protected readonly Type type;
        protected readonly object instance;

        internal AndroidJavaObject(Type type, object instance) { this.type = type; this.instance = instance; }

        internal static Type Find(string className)
        {
            Type t = typeof(AndroidJavaObject).Assembly.GetType(className.Replace('$', '+'));
            if (t == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
            return t;
        }

        public void Call(string methodName, params object[] args) { Invoke(BindingFlags.Instance, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Convert<T>(Invoke(BindingFlags.Instance, methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(BindingFlags.Static, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Convert<T>(Invoke(BindingFlags.Static, methodName, args)); }
        public T GetStatic<T>(string fieldName) { return Convert<T>(StaticMember(fieldName)); }

        /// <summary>
        /// Does nothing in this stub. In Unity, Dispose releases the reference to the Java object.
        /// </summary>
        public void Dispose() { }

        object Invoke(BindingFlags kind, string name, object[] args)
        {
            object[] a = Unwrap(args ?? new object[] { null });
            MethodInfo m = type.GetMethods(kind | Any | BindingFlags.FlattenHierarchy).FirstOrDefault(x => x.Name == name && Fits(x.GetParameters(), a));
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + type.FullName + "." + name + " for " + a.Length + " arguments");
            try { return m.Invoke(kind == BindingFlags.Static ? null : instance, a); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        object StaticMember(string name)
        {
            FieldInfo f = type.GetField(name, BindingFlags.Static | Any | BindingFlags.FlattenHierarchy);
            PropertyInfo p = f == null ? type.GetProperty(name, BindingFlags.Static | Any | BindingFlags.FlattenHierarchy) : null;
            if (f == null && p == null) throw new Exception("java.lang.NoSuchFieldError: " + type.FullName + "." + name);
            return f != null ? f.GetValue(null) : p.GetValue(null, null);
        }

        static object[] Unwrap(object[] args) { return args.Select(x => x is AndroidJavaObject j ? j.instance : x).ToArray(); }

        static bool Fits(ParameterInfo[] ps, object[] a)
        {
            if (ps.Length != a.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(a[i])) return false;
            return true;
        }

        // an object that is not a primitive or a string comes back wrapped when T is AndroidJavaObject
        static T Convert<T>(object r)
        {
            if (r == null) return default(T);
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) && !(r is AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r.GetType(), r);
            return (T)r;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Find(className), null) { }
    }
}
