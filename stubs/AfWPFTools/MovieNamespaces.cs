// Stand-in for the host application's framework: namespaces that the movie-editor part imports
// and takes nothing from; each holds a marker type so that its using directive resolves.
namespace Braveren.AppFramework.EventSystem { public class EventSystemPlaceholder { } }
namespace Braveren.AppFramework.Base { public class BasePlaceholder { } }
namespace Braveren.AppFramework.Tools { public class ToolsPlaceholder { } }
namespace Braveren.AppFramework.WPF.DragAndDrop { public class DragAndDropPlaceholder { } }
namespace Braveren.AppFramework.WPF.NotificationService { public class NotificationServicePlaceholder { } }
