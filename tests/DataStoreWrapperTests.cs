/*
 * Checks the store wrapper against the live Objective-C runtime: init gives a native object, the
 * factory returns the same native store for equal identifiers, a different one otherwise, and
 * rejects null, and a managed subclass is not a direct binding yet still gets a handle.
 */
using System;
using Daldevel.DataStoreWrapper;
using Foundation;
using Xunit;

public class DataStoreWrapperTests
{
    private class Subclass : DataStoreWrapper
    {
        public bool Direct => IsDirectBinding;
    }

    [Fact]
    public void InitGivesANativeObject() => Assert.NotEqual(0, (nint)new DataStoreWrapper().Handle);

    [Fact]
    public void OneStorePerIdentifier()
    {
        var id = Guid.NewGuid();
        var store = DataStoreWrapper.dataStoreForIdentifier(new NSUuid(id));

        Assert.Equal((nint)store.Handle, (nint)DataStoreWrapper.dataStoreForIdentifier(new NSUuid(id)).Handle);
        Assert.NotEqual((nint)store.Handle, (nint)DataStoreWrapper.dataStoreForIdentifier(new NSUuid(Guid.NewGuid())).Handle);
        Assert.Throws<ArgumentNullException>(() => DataStoreWrapper.dataStoreForIdentifier(null));
    }

    [Fact]
    public void SubclassInitsThroughSuper()
    {
        var subclass = new Subclass();

        Assert.False(subclass.Direct);
        Assert.NotEqual(0, (nint)subclass.Handle);
    }
}
