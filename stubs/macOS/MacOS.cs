// Stand-in for the .NET-for-macOS types (ObjCRuntime, Foundation, WebKit) that the binding in
// 001_ApiDefinition calls; it reaches the Objective-C runtime through /usr/lib/libobjc.dylib.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
    public readonly record struct NativeHandle(nint Handle)
    {
        public static implicit operator nint(NativeHandle value) => value.Handle;

        public static implicit operator NativeHandle(nint value) => new NativeHandle(value);
    }

    [Flags]
    public enum BindingImplOptions
    {
        GeneratedCode = 1,
        Optimizable = 2,
    }

    public sealed class BindingImplAttribute : Attribute
    {
        public BindingImplAttribute(BindingImplOptions options)
        {
        }
    }

    internal static class LibObjC
    {
        internal const string Path = "/usr/lib/libobjc.dylib";

        [DllImport(Path)]
        internal static extern nint sel_registerName(string name);

        [DllImport(Path)]
        internal static extern nint objc_getClass(string name);

        [DllImport(Path)]
        internal static extern nint objc_msgSend(nint receiver, nint selector, nint arg1);
    }

    public static class Selector
    {
        public static NativeHandle GetHandle(string name) => LibObjC.sel_registerName(name);
    }

    public static class Class
    {
        public static NativeHandle GetHandle(string name) => LibObjC.objc_getClass(name);
    }

    public static class Runtime
    {
        public static T GetNSObject<T>(NativeHandle handle) where T : NSObject
        {
            // Builds a new wrapper on every call; the platform runtime returns the managed object
            // already bound to the handle when one exists.
            return handle == 0 ? null : (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle }, null);
        }
    }

    public static class NSObjectExtensions
    {
        public static NativeHandle GetNonNullHandle(this NSObject value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            return value.Handle;
        }
    }
}

namespace Foundation
{
    using ObjCRuntime;

    public sealed class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = null;
    }

    public sealed class RegisterAttribute : Attribute
    {
        /// <summary>
        /// Discards both arguments, which the platform's RegisterAttribute keeps as Name and
        /// IsWrapper.
        /// </summary>
        public RegisterAttribute(string name, bool isWrapper)
        {
        }
    }

    public sealed class ExportAttribute : Attribute
    {
        /// <summary>
        /// Discards the selector, which the platform's ExportAttribute keeps in Selector for its
        /// registrar to expose the member to Objective-C.
        /// </summary>
        public ExportAttribute(string selector)
        {
        }
    }

    public class NSObject
    {
        private nint superHandle;

        protected NSObject(NSObjectFlag flag) => Handle = LibObjC.objc_msgSend(ClassHandle, Selector.GetHandle("alloc"), 0);

        protected NSObject(NativeHandle handle) => Handle = handle;

        public NativeHandle Handle { get; private set; }

        public virtual NativeHandle ClassHandle => Class.GetHandle("NSObject");

        protected bool IsDirectBinding { get; set; }

        // A native objc_super: the receiver, and the class where method lookup starts.
        protected NativeHandle SuperHandle
        {
            get
            {
                if (superHandle == 0)
                {
                    superHandle = Marshal.AllocHGlobal(2 * IntPtr.Size);
                    Marshal.WriteIntPtr(superHandle, Handle);
                    Marshal.WriteIntPtr(superHandle, IntPtr.Size, ClassHandle);
                }

                return superHandle;
            }
        }

        protected void InitializeHandle(NativeHandle handle, string initSelector)
        {
            if (handle == 0)
            {
                throw new InvalidOperationException(initSelector + " returned nil for " + GetType());
            }

            Handle = handle;
        }
    }

    public class NSUuid : NSObject
    {
        public NSUuid(Guid uuid) : base(NSObjectFlag.Empty)
        {
            var text = Marshal.StringToCoTaskMemUTF8(uuid.ToString());
            var nsString = LibObjC.objc_msgSend(Class.GetHandle("NSString"), Selector.GetHandle("stringWithUTF8String:"), text);
            Marshal.FreeCoTaskMem(text);
            InitializeHandle(LibObjC.objc_msgSend(Handle, Selector.GetHandle("initWithUUIDString:"), nsString), "initWithUUIDString:");
        }

        public override NativeHandle ClassHandle => Class.GetHandle("NSUUID");
    }
}

namespace WebKit
{
    using Foundation;
    using ObjCRuntime;

    public class WKWebsiteDataStore : NSObject
    {
        protected internal WKWebsiteDataStore(NativeHandle handle) : base(handle)
        {
        }
    }
}
