// Namespaces the game's files import without using any name from them; a namespace only exists in
// C# when it declares a type, so each holds one internal placeholder.
namespace FC.ClientGifts { internal static class NamespaceAnchor { } }
namespace FC.CompressAndEncode { internal static class NamespaceAnchor { } }
namespace FC.Reels { internal static class NamespaceAnchor { } }
namespace FC.Saves { internal static class NamespaceAnchor { } }
namespace CalroNo { internal static class NamespaceAnchor { } }
namespace ClientModel { internal static class NamespaceAnchor { } }
namespace CommonFramework { internal static class NamespaceAnchor { } }
namespace DorroVex { internal static class NamespaceAnchor { } }
namespace GameSpecific { internal static class NamespaceAnchor { } }
namespace SimpleDateFormatObjects { internal static class NamespaceAnchor { } }
namespace SpinResolver { internal static class NamespaceAnchor { } }
namespace Wellezo.Core.Util { internal static class NamespaceAnchor { } }
namespace Com.Ixreria.Wheelhouse.ClientData { internal static class NamespaceAnchor { } }
namespace Com.JalteRio.DataPersistence { internal static class NamespaceAnchor { } }
namespace Com.JalteRio.EchoNest { internal static class NamespaceAnchor { } }
namespace Com.JalteRio.Economy { internal static class NamespaceAnchor { } }
namespace Com.JalteRio.Infrastructure { internal static class NamespaceAnchor { } }
namespace Com.JalteRio.Wheelhouse { internal static class NamespaceAnchor { } }
namespace com.FenleRex.FromSlotsFw.DataPersistance { internal static class NamespaceAnchor { } }
namespace com.JalteRio.Slots { internal static class NamespaceAnchor { } }
namespace com.MitaNex.LunaNova.Json { internal static class NamespaceAnchor { } }
namespace HTTP { internal static class NamespaceAnchor { } }
namespace it { internal static class NamespaceAnchor { } }
