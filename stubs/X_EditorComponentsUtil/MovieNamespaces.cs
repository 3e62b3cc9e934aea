// Stand-in for the host's editor-component assemblies: namespaces that the movie-editor part
// imports and takes nothing from; each holds a marker type so that its using directive resolves.
namespace Braveren.NGStudio.EditorComponents.AssetBrowser { public class AssetBrowserPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.AssetCaps { public class AssetCapsPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.Clip { public class ClipPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.ClipColoring { public class ClipColoringPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.ClipPropertyModel { public class ClipPropertyModelPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.Common { public class CommonPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.Common.BackgroundTask { public class BackgroundTaskPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.EditModeMessageArgs { public class EditModeMessageArgsPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.EffectEditorComponents { public class EffectEditorComponentsPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.MediaBrowserComponents { public class MediaBrowserComponentsPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.MediaBrowserComponents.ES { public class ESPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.MediaEditor { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.Sequence { public class SequencePlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.Service { public class ServicePlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.WorkspaceComponents { public class WorkspaceComponentsPlaceholder { } }
