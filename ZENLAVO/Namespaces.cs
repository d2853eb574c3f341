// Namespaces the sources name in a using directive only; nothing of them is used.
namespace AR.Telemetry { }
namespace ZENLAVO.AR.Properties { }
namespace ZENLAVO.Backup { }
namespace RalviDor.Utils { }
namespace ZACS { }
namespace ZENLAVO.Presenter { }
namespace ZENLAVO.StateMachine { }
namespace CPTelem { }
namespace ARAPI.ZENLAVOQuarantinedFiles { }
namespace SBA.ZACSTelem { }
