extern alias v5;
// 004's names for the types 005 holds under other names.
global using DeletedEventArgs = RangeEventArgs;
global using ViewSettings = RenderWorker;
global using LayoutState = ViewerSettings;
global using ViewerHost = ViewerCanvas;
global using ToolEventArgs = BookmarkEventArgs;
global using PageSection = v5::PageLayout;
