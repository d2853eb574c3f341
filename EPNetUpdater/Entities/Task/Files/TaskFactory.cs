/*
 * Maps XML task descriptions to runnable ITask objects. File-system entries are dispatched first
 * on their runtime type and then on TaskAction, while registry entries are dispatched on
 * TaskAction alone. Any combination without a case yields null, so callers must check the result
 * before running it.
 */
using EPNetUpdater.Entities.Task.Dir;
using EPNetUpdater.Entities.Task.Registry;

namespace EPNetUpdater.Entities.Task.Files
{
    public static class TaskFactory
    {
        #region Static Method
        public static ITask CreateTask(FileSystemTask taskXML)
        {
            // A null argument fails both type tests and returns null, as does any other
            // FileSystemTask subtype.
            if (taskXML is FileTaskXML)
                return CreateFileTask((FileTaskXML)taskXML);
            else if (taskXML is DirTaskXML)
                return CreateDirTask((DirTaskXML)taskXML);
            else
                return null;
        }

        static ITask CreateFileTask(FileTaskXML taskXML)
        {
            switch (taskXML.TaskAction)
            {
                case TaskActionXml.Update:
                    return new UpdateFileTask(taskXML);                    
                case TaskActionXml.Add:
                    return new AddFileTask(taskXML);
                case TaskActionXml.Delete:
                    return new DeleteFileTask(taskXML);
                // Files handle only Update, Add and Delete, so a FileTaskXML marked Replace ends
                // up here and returns null.
                default:
                    return null;
            }
        }

        static ITask CreateDirTask(DirTaskXML taskXML)
        {
            switch (taskXML.TaskAction)
            {
                case TaskActionXml.Delete :
                    return new DeleteDirTask(taskXML);                 
                case TaskActionXml.Replace :
                    return new ReplaceDirTask(taskXML);               
                // A DirTaskXML marked Add or Update returns null here.
                default:
                    return null;
            }
        }

        public static ITask CreateTask(RegistrysTaskXml taskXML)
        {
            // Because TaskAction is read at once, a null argument throws here instead of returning
            // null as the other overload does.
            switch (taskXML.TaskAction)
            {
                case TaskActionXml.Update:
                    return new UpdateRegistryTask(taskXML);
                case TaskActionXml.Add:
                    return new AddRegistryTask(taskXML);
                case TaskActionXml.Delete:
                    return new DeleteRegistryTask(taskXML);
                default:
                    return null;
            }
        }
        #endregion
    }
}
