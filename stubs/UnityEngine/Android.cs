// Stand-in for UnityEngine (Unity): AndroidJavaObject and AndroidJavaClass. There is no Java VM here, so creating
// one throws; the callers catch that. Not Unity's code; written for this project's callers.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { throw NoVm(); }
        internal AndroidJavaObject() { throw NoVm(); }

        internal static Exception NoVm() => new Exception("no Java VM here");

        public T Call<T>(string methodName, params object[] args) { throw NoVm(); }
        public void Call(string methodName, params object[] args) { throw NoVm(); }
        public T CallStatic<T>(string methodName, params object[] args) { throw NoVm(); }
        public T GetStatic<T>(string fieldName) { throw NoVm(); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NoVm(); }
    }
}
