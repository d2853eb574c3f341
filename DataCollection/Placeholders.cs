// Namespaces the files import without using a type from them; one placeholder each, since a
// using of an empty namespace does not compile.
namespace DataCollection.Entities.TaskResults { static class Placeholder { } }
namespace DataCollection.Settings.TC { static class Placeholder { } }
namespace DataCollection.Enitities.Interfaces { static class Placeholder { } }
namespace FR.Entities.Enums { static class Placeholder { } }
