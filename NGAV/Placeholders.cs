// Namespaces the files import without using a type from them; one placeholder each, since a
// using of an empty namespace does not compile.
namespace NGAV.Core.DataAggregation.Enrichment { static class Placeholder { } }
namespace NGAV.Core.Notification { static class Placeholder { } }
namespace NGAV.Core.Connectors.DiagToolKit { static class Placeholder { } }
namespace NGAV.YARA.Reader { static class Placeholder { } }
