// Stand-in for Rhino (RhinoCommon): namespaces src/ imports without using any of their types.
// Written from the callers in src/, not from RhinoCommon's code; one placeholder type each so the
// `using` directives resolve.

namespace Rhino.Collections { public sealed class CollectionsPlaceholder { private CollectionsPlaceholder() { } } }
namespace Rhino.NodeInCode { public sealed class NodeInCodePlaceholder { private NodeInCodePlaceholder() { } } }
namespace Rhino.ApplicationSettings { public sealed class ApplicationSettingsPlaceholder { private ApplicationSettingsPlaceholder() { } } }
namespace Rhino.Runtime.InteropWrappers { public sealed class InteropWrappersPlaceholder { private InteropWrappersPlaceholder() { } } }
namespace Rhino.UI.Controls { public sealed class ControlsPlaceholder { private ControlsPlaceholder() { } } }
