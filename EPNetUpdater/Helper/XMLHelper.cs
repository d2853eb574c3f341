using System.Collections.Generic;
using System.Linq;
using EPNetUpdater.Entities;
using EpNetUpdater.Entities;

namespace EPNetUpdater.Helper
{
    public static class XMLHelper
    {
        /// <summary>
        /// The message that tells each service which files of the update it must reload.
        /// </summary>
        public static MessageXML CreateMsg(UpdateXml update, IEnumerable<string> serviceNames)
        {
            var message = new MessageXML();
            foreach (var serviceName in serviceNames)
            {
                var service = new ReloadServiceXML { Name = serviceName };
                foreach (var task in update.Archives.SelectMany(archive => archive.Tasks)
                    .Where(task => task.Services.Any(taskService => taskService.Name == serviceName && taskService.ServiceAction == ServiceActionXml.Reload)))
                {
                    service.Files.Add(new ReloadFileXML { Name = task.DestPath });
                }
                message.ReloadServices.Add(service);
            }
            return message;
        }
    }
}
