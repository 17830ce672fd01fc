// Engine stand-in for Unity's AndroidJavaClass/AndroidJavaObject: a device stand-in; every call is logged (Debug and
// AndroidJavaObject.calls) and answers the default of its type (an object-typed answer is a blank AndroidJavaObject).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>"Class.method(args)" of every call, for tests.</summary>
        public static readonly List<string> calls = new List<string>();
        public readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; Record("new", args); }

        protected void Record(string method, object[] args)
        {
            var s = className + "." + method + "(" + string.Join(", ", args ?? new object[0]) + ")";
            lock (calls) calls.Add(s);
            Debug.Log("Android: " + s);
        }
        static T Answer<T>(string method) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(method) : default;

        public void Call(string methodName, params object[] args) => Record(methodName, args);
        /// <summary>
        /// Unity runs the Java method and returns its result; this stub only logs the call and
        /// returns the type's default, or a blank AndroidJavaObject named after the method.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) { Record(methodName, args); return Answer<T>(methodName); }
        public void CallStatic(string methodName, params object[] args) => Record(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) { Record(methodName, args); return Answer<T>(methodName); }
        public T Get<T>(string fieldName) { Record("get " + fieldName, null); return Answer<T>(fieldName); }
        public void Set<T>(string fieldName, T value) => Record("set " + fieldName, new object[] { value });
        public void Dispose() => GC.SuppressFinalize(this);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
