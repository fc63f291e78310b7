/*
 * Declares P/Invoke entry points into the Objective-C runtime library. Each one maps a C#
 * signature onto objc_msgSend or objc_msgSendSuper, so binding code can send a selector with zero
 * or one pointer-sized argument and get back a pointer-sized result. The class also records the
 * assembly that holds these declarations, and bindings compare against it to choose direct or
 * superclass dispatch.
 */
using System;

using Foundation;
using WebKit;
using System.Runtime.InteropServices;
using ObjCRuntime;
using System.Reflection;

namespace ApiDefinition
{
    internal static class Messaging
    {
        internal const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
        // NativeHandle
        [DllImport(LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
        public static extern nint IntPtr_objc_msgSend(nint receiver, nint selector);

        /// <summary>
        /// For objc_msgSendSuper, the runtime reads the first argument as a pointer to a
        /// receiver/superclass pair, not as an object, which is why callers pass SuperHandle here.
        /// </summary>
        [DllImport(LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
        public static extern nint IntPtr_objc_msgSendSuper(nint receiver, nint selector);

        // NativeHandle
        [DllImport(LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
        public static extern nint IntPtr_objc_msgSend_IntPtr(nint receiver, nint selector, nint arg1);

        [DllImport(LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
        public static extern nint IntPtr_objc_msgSendSuper_IntPtr(nint receiver, nint selector, nint arg1);

        // NativeHandle
        [DllImport(LIBOBJC_DYLIB, EntryPoint = "objc_msgSend")]
        public static extern NativeHandle NativeHandle_objc_msgSend_NativeHandle(nint receiver, nint selector, NativeHandle arg1);

        [DllImport(LIBOBJC_DYLIB, EntryPoint = "objc_msgSendSuper")]
        public static extern NativeHandle NativeHandle_objc_msgSendSuper_NativeHandle(nint receiver, nint selector, NativeHandle arg1);

        internal static Assembly this_assembly = typeof(Messaging).Assembly;
    }
}
