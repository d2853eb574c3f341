// Namespaces the parts import without using a type from them; one placeholder each, since a
// using of an empty namespace does not compile.
namespace EPNetUtils.Common { static class Placeholder { } }
namespace EPNetUtils.Common.FlurorLog { static class Placeholder { } }
namespace EPNetUtils.Common.FlurorLog.Enum { static class Placeholder { } }
namespace EPNetUtils.Helper.Cache { static class Placeholder { } }
namespace EPNetUtils.Helper.Message { static class Placeholder { } }
