// Stands in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaRunnable):
// a Java class name resolves to the C# stand-in class marked [JavaClass(name)] (stubs/Android),
// and members are called by name through reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    [AttributeUsage(AttributeTargets.Class)]
    public class JavaClassAttribute : Attribute
    {
        public string JavaName { get; }
        public JavaClassAttribute(string javaName) { JavaName = javaName; }
    }

    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, Type> s_classes = new Dictionary<string, Type>();
        internal Type m_type;
        public object Instance { get; internal set; }

        internal AndroidJavaObject() { }
        public AndroidJavaObject(string className, params object[] args)
        {
            m_type = Resolve(className);
            object[] a = args ?? new object[] { null };
            // Constructors here, like methods in Invoke, are picked by argument count alone (first
            // match wins). Unity's bridge matches a Java signature built from the argument types,
            // so equal-length overloads that Unity tells apart can be mixed up here.
            ConstructorInfo ctor = m_type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == a.Length);
            // Failures throw a plain Exception whose message imitates Java's, where Unity throws
            // AndroidJavaException.
            if (ctor == null) { throw new Exception("java.lang.NoSuchMethodError: <init> of " + className + " with " + a.Length + " arguments"); }
            Instance = ctor.Invoke(Convert(ctor.GetParameters(), a));
        }

        /// <summary>
        /// Unity's AndroidJavaObject has no Wrap or Instance. Here they let a C# object stand as
        /// the Java object a call returns.
        /// </summary>
        public static AndroidJavaObject Wrap(object instance)
        {
            return instance == null ? null : new AndroidJavaObject { Instance = instance, m_type = instance.GetType() };
        }

        internal static Type Resolve(string className)
        {
            lock (s_classes)
            {
                if (!s_classes.TryGetValue(className, out Type t))
                {
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type[] types;
                        try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                        t = types.FirstOrDefault(x => x.GetCustomAttribute<JavaClassAttribute>()?.JavaName == className);
                        if (t != null) { break; }
                    }
                    if (t == null) { throw new Exception("java.lang.ClassNotFoundException: " + className); }
                    s_classes[className] = t;
                }
                return t;
            }
        }

        private static object[] Convert(ParameterInfo[] ps, object[] args)
        {
            object[] r = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                object a = args[i] is AndroidJavaObject j ? j.Instance : args[i];
                Type pt = ps[i].ParameterType;
                if (a != null && !pt.IsInstanceOfType(a) && a is IConvertible) { a = System.Convert.ChangeType(a, pt); }
                r[i] = a;
            }
            return r;
        }

        private static object Invoke(Type type, object target, string name, object[] args)
        {
            args = args ?? new object[] { null };
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo m = type.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m == null) { throw new Exception("java.lang.NoSuchMethodError: " + name + " in " + type.Name + " with " + args.Length + " arguments"); }
            try { return m.Invoke(target, Convert(m.GetParameters(), args)); }
            catch (TargetInvocationException ex) { throw ex.InnerException ?? ex; }
        }

        private static object Read(Type type, object target, string name)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            FieldInfo f = type.GetField(name, flags);
            if (f != null) { return f.GetValue(target); }
            PropertyInfo p = type.GetProperty(name, flags);
            if (p != null) { return p.GetValue(target); }
            throw new Exception("java.lang.NoSuchFieldError: " + name + " in " + type.Name);
        }

        private static T As<T>(object v)
        {
            if (typeof(T) == typeof(AndroidJavaObject) || typeof(T) == typeof(AndroidJavaClass)) { return (T)(object)Wrap(v); }
            if (v == null) { return default(T); }
            if (v is T t) { return t; }
            return (T)System.Convert.ChangeType(v, typeof(T));
        }

        public void Call(string methodName, params object[] args) { Invoke(m_type, Instance, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return As<T>(Invoke(m_type, Instance, methodName, args)); }
        public T Get<T>(string fieldName) { return As<T>(Read(m_type, Instance, fieldName)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(m_type, null, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return As<T>(Invoke(m_type, null, methodName, args)); }
        public T GetStatic<T>(string fieldName) { return As<T>(Read(m_type, null, fieldName)); }
        /// <summary>
        /// Dispose does nothing in this stub; Unity's releases the Java reference the object holds.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { m_type = Resolve(className); }
    }
}
