// Stand-in for Java.Lang and Java.Util of Mono.Android (Xamarin.Android): only what the app calls.
using System;

namespace Java.Lang
{
    /// <summary>Base of every Java-backed object; Dispose does nothing, as the app keeps using disposed views and preferences.</summary>
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class Void : Object { }

    public class Class : Object
    {
        public string Name { get; private set; }
        public Type Type { get; private set; }
        /// <summary>
        /// Name is the .NET type's full name here, not the Java class name Mono.Android reports.
        /// </summary>
        public static Class FromType(Type type) => new Class { Name = type.FullName, Type = type };
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class SecurityException : Exception { }

    public static class JavaSystem
    {
        /// <summary>Ends the app's process (recorded by the phone), never the program hosting it.</summary>
        public static void Exit(int status) => Android.StandIn.Phone.Current.ExitProcess(status);
    }
}

namespace Java.Util
{
    internal static class Placeholder { }
}

namespace Android.Media
{
    internal static class Placeholder { }
}
