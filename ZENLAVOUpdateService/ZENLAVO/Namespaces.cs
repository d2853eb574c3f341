// Namespaces Utils/Telemetry.cs imports without using a type from them.
namespace ZENLAVO.Diagnostics { static class Placeholder { } }
namespace ZENLAVO.Network { static class Placeholder { } }
namespace ZENLAVO.Processes { static class Placeholder { } }
