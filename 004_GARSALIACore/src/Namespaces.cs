// Namespaces that files name in a using but that hold no types of their own.
namespace Blur { }
namespace GARSALIA.Serialization { }
namespace GARSALIA.OLD { }
namespace GARSALIA.Core.Blur { }
namespace GARSALIA.Core.Graphing { }
namespace GARSALIA.Core.Measurements { }
namespace GARSALIA.Core.Exceptions { }
namespace GARSALIA.Core.Tolerance.Constants { }
