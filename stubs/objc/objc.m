// Stand-in for Apple's libobjc entry points objc_msgSend/objc_msgSendSuper, over GCC's runtime,
// and for WebKit's WKWebsiteDataStore, which keeps one store per identifier.
#import <WebKit/WebKit.h>
#include <objc/message.h>

typedef id (*Imp3)(id, SEL, id);
static __thread BOOL hasPool;

static void EnsurePool(void)
{
    if (!hasPool)
    {
        hasPool = YES;
        [NSAutoreleasePool new];
    }
}

id objc_msgSend(id receiver, SEL selector, id arg1)
{
    EnsurePool();
    return ((Imp3)objc_msg_lookup(receiver, selector))(receiver, selector, arg1);
}

id objc_msgSendSuper(struct objc_super *super, SEL selector, id arg1)
{
    EnsurePool();
    return ((Imp3)objc_msg_lookup_super(super, selector))(super->self, selector, arg1);
}

@implementation WKWebsiteDataStore
+ (WKWebsiteDataStore *)dataStoreForIdentifier:(NSUUID *)identifier
{
    static NSMutableDictionary *stores;
    @synchronized(self)
    {
        if (stores == nil)
        {
            stores = [NSMutableDictionary new];
        }
        WKWebsiteDataStore *store = [stores objectForKey:identifier];
        if (store == nil)
        {
            store = [[WKWebsiteDataStore new] autorelease];
            [stores setObject:store forKey:identifier];
        }
        return store;
    }
}
@end
