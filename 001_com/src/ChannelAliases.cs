// The base Channel names the licence it holds and its transaction lock by these names.
global using ChannelSession = ProductLicense;
global using ChannelState = ReentrantAsyncLock;
