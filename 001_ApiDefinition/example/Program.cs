/*
 * Creates a DataStoreWrapper and prints its native handle. It then asks twice for the store of one
 * new UUID so the two printed handles can be compared, and once for a second UUID. Last, it passes
 * a null identifier, which the catch expects to raise ArgumentNullException.
 */
using System;
using Daldevel.DataStoreWrapper;
using Foundation;

var wrapper = new DataStoreWrapper();
Console.WriteLine("DataStoreWrapper: 0x{0:x}", (nint)wrapper.Handle);

var first = new NSUuid(Guid.NewGuid());
var second = new NSUuid(Guid.NewGuid());
Console.WriteLine("store of the first UUID:  0x{0:x}", (nint)DataStoreWrapper.dataStoreForIdentifier(first).Handle);
Console.WriteLine("store of the first UUID:  0x{0:x}", (nint)DataStoreWrapper.dataStoreForIdentifier(first).Handle);
Console.WriteLine("store of the second UUID: 0x{0:x}", (nint)DataStoreWrapper.dataStoreForIdentifier(second).Handle);

try
{
    // A null identifier is expected to throw here; the handler prints the exception type and
    // message instead of letting the program end.
    DataStoreWrapper.dataStoreForIdentifier(null);
}
catch (ArgumentNullException e)
{
    Console.WriteLine("null identifier: " + e.GetType().Name + ": " + e.Message);
}
