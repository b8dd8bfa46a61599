// Stand-in for the host: namespaces that the plug-ins name only in a using line. Each holds one
// empty type so that the line compiles; nothing calls them.
namespace Autodesk.AutoCAD.GraphicsInterface { public class Drawable { } }
namespace Autodesk.Gis.Map.MapException { public class MapException { } }
namespace Autodesk.Gis.Map.DisplayManagement { public class DisplayManager { } }
namespace Topobase.Data { public class Connection { } }
// Topobase.Graphic: the vertex interpretation type that SCTBVertex holds.
namespace Topobase.Graphic { public class Interpretations { } }
