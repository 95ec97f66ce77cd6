// Stand-in for the FeatherSdk and DeviceKit SDK namespaces: game files import them but use nothing
// of them by name; a type in each keeps the namespace visible.
namespace FeatherSdk
{
	internal static class NamespaceMarker
	{
	}
}

namespace DeviceKit
{
	internal static class NamespaceMarker
	{
	}
}

namespace DeviceKit.Experimental
{
	internal static class NamespaceMarker
	{
	}
}
