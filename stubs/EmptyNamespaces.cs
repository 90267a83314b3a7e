// Stand-in for namespaces that src imports but uses nothing from; a namespace is only seen from another assembly through a type in it, hence one internal marker each.
namespace ITSUtils { internal static class Marker { } }
namespace Stores { internal static class Marker { } }
namespace ThemedElements { internal static class Marker { } }
namespace ProgressBar.Examples { internal static class Marker { } }
namespace Facebook.MiniJSON { internal static class Marker { } }
namespace Assets.Scripts.Towns_158_204__DragonLine.GameScripts.GUI { internal static class Marker { } }
