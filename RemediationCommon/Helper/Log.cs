// Imported by 019's handlers; nothing in it is used.
namespace RemediationCommon.Helper.Log { static class Placeholder { } }
