// Stand-in for WebKit's header: only WKWebsiteDataStore, as stubs/objc/objc.m implements it.
#import <Foundation/Foundation.h>

@interface WKWebsiteDataStore : NSObject
+ (WKWebsiteDataStore *)dataStoreForIdentifier:(NSUUID *)identifier;
@end
