// Stand-in for the instrument host framework: the host namespaces that the project names in
// `using` lines and from which it uses no type. They only have to exist.
namespace Agilent.Sa.System { }
namespace Agilent.SA.Types { }
namespace Agilent.SA.MessageCatalog { }
namespace Agilent.SA.InstInterfaces { }
namespace Common.DR { }
namespace Common.DR.Dependencies { }
namespace Keysight.Ccl.Api.UI.Scpi { }
namespace Keysight.SA.Data { }
namespace Keysight.SA.MeasCore { }
