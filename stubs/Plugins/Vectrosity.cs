// Stand-in for the Vectrosity line-drawing plug-in: UiManager imports the namespace but uses nothing
// of it; a type keeps the namespace visible.
namespace Vectrosity
{
	internal static class NamespaceMarker
	{
	}
}
