#import <Foundation/Foundation.h>
#import <WebKit/WebKit.h>

@interface DataStoreWrapper : NSObject
+ (WKWebsiteDataStore *)dataStoreForIdentifier:(NSUUID *)identifier;
@end

@implementation DataStoreWrapper
+ (WKWebsiteDataStore *)dataStoreForIdentifier:(NSUUID *)identifier
{
    return [WKWebsiteDataStore dataStoreForIdentifier:identifier];
}
@end
