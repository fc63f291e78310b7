/*
 * Binds the Objective-C class registered as DataStoreWrapper, so C# code can create instances and
 * call its class method that returns a WKWebsiteDataStore for an NSUuid. The class and selector
 * handles are looked up once in static fields and then reused by every call. Each constructor sets
 * IsDirectBinding by comparing the runtime type's assembly with the one Messaging records. Managed
 * subclasses from other assemblies therefore initialize through objc_msgSendSuper. The static
 * method sends its message straight to the class handle.
 */
using System.ComponentModel;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace Daldevel.DataStoreWrapper
{
    // @interface DataStoreWrapper : NSObject
    [Register("DataStoreWrapper", true)]
    public class DataStoreWrapper : NSObject
    {
        [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        private const string selDataStoreForIdentifier_X = "dataStoreForIdentifier:";

        private static readonly NativeHandle selDataStoreForIdentifier_XHandle = Selector.GetHandle(selDataStoreForIdentifier_X);

        [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        private static readonly NativeHandle class_ptr = Class.GetHandle("DataStoreWrapper");

        public override NativeHandle ClassHandle
        {
            get { return class_ptr; }
        }

        [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Export("init")]
        public DataStoreWrapper() : base(NSObjectFlag.Empty)
        {
            // A plain DataStoreWrapper is in the same assembly, so this is true and init goes to
            // Handle; a subclass defined in another assembly gets false and sends init to the
            // superclass instead.
            IsDirectBinding = GetType().Assembly == ApiDefinition.Messaging.this_assembly;
            if (IsDirectBinding)
            {
                InitializeHandle(ApiDefinition.Messaging.IntPtr_objc_msgSend(Handle, Selector.GetHandle("init")), "init");
            }
            else
            {
                InitializeHandle(ApiDefinition.Messaging.IntPtr_objc_msgSendSuper(SuperHandle, Selector.GetHandle("init")), "init");
            }
        }

        [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected DataStoreWrapper(NSObjectFlag t) : base(t)
        {
            // Only sets the dispatch flag and never sends init, leaving the handle for the caller
            // to create.
            IsDirectBinding = GetType().Assembly == ApiDefinition.Messaging.this_assembly;
        }

        [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected internal DataStoreWrapper(NativeHandle handle) : base(handle)
        {
            IsDirectBinding = GetType().Assembly == ApiDefinition.Messaging.this_assembly;
        }

        // +(WKWebsiteDataStore * _Nonnull)dataStoreForIdentifier:(NSUUID * _Nonnull)identifier;
        [Export("dataStoreForIdentifier:")]
        [BindingImpl(BindingImplOptions.GeneratedCode | BindingImplOptions.Optimizable)]
        public static WKWebsiteDataStore dataStoreForIdentifier(NSUuid identifier)
        {
            // A null identifier fails here, before any message is sent.
            NativeHandle identifierHandle = identifier.GetNonNullHandle(nameof(identifier));
            // The returned native pointer is wrapped as a managed WKWebsiteDataStore by the
            // runtime.
            return Runtime.GetNSObject<WKWebsiteDataStore>(ApiDefinition.Messaging.NativeHandle_objc_msgSend_NativeHandle(class_ptr, selDataStoreForIdentifier_XHandle, identifierHandle));
        }
    }
}
