// Stand-in for the device's Java plugin (not rebuilt): each call is recorded in AndroidJavaClass.calls,
// and CallStatic<T> answers from AndroidJavaClass.answers (by method name), which a test or the start
// sets as the device would answer; else default(T), so a purchase check answers unpaid.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        public static List<string> calls = new List<string>();
        public static Dictionary<string, object> answers = new Dictionary<string, object>();
        private string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        internal static void Record(string className, string methodName, object[] args)
        {
            string[] texts = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
                texts[i] = args[i] is string[] ? "[" + string.Join(",", (string[])args[i]) + "]" : Convert.ToString(args[i]);
            calls.Add(className + "." + methodName + "(" + string.Join(", ", texts) + ")");
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Record(className, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Record(className, methodName, args);
            object answer;
            return answers.TryGetValue(methodName, out answer) ? (T)answer : default(T);
        }
    }

    public struct jvalue
    {
        public IntPtr l;
    }

    // Handles are indexes into the names that FindClass, GetStaticMethodID and NewStringUTF were given.
    public static class AndroidJNI
    {
        private static List<string> names = new List<string> { string.Empty };

        private static IntPtr Handle(string name)
        {
            names.Add(name);
            return new IntPtr(names.Count - 1);
        }

        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static IntPtr FindClass(string name)
        {
            return Handle(name);
        }

        public static IntPtr GetStaticMethodID(IntPtr classHandle, string name, string signature)
        {
            return Handle(name);
        }

        public static IntPtr NewStringUTF(string text)
        {
            return Handle(text);
        }

        public static void CallStaticVoidMethod(IntPtr classHandle, IntPtr methodHandle, jvalue[] args)
        {
            object[] texts = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                texts[i] = names[args[i].l.ToInt32()];
            AndroidJavaClass.Record(names[classHandle.ToInt32()], names[methodHandle.ToInt32()], texts);
        }
    }
}
