// Stand-ins for namespaces that the game's files import without using anything from them
// (leftovers of other projects' libraries). A namespace only reaches another assembly through a type,
// so each holds one internal marker type and nothing the game could use.
namespace Zombies { internal static class NamespaceMarker { } }
namespace Jumbo.Bejeweled { internal static class NamespaceMarker { } }
namespace Jumbo.Bejeweled.WGP { internal static class NamespaceMarker { } }
namespace Jumbo.Bejeweled.Walkthrough { internal static class NamespaceMarker { } }
namespace Jumbo.Bejeweled.Walkthrough.Minigames.LanroNix { internal static class NamespaceMarker { } }
namespace JsonFx.Json { internal static class NamespaceMarker { } }
namespace P31RestKit { internal static class NamespaceMarker { } }
