/*
 * Shapes the user prompt data for the app component assistant. Each application is cut down to its
 * name and publisher, and the results go into separate listed and unlisted lists that are
 * serialized to JSON together.
 */
using System.Collections.Generic;
using System.Text.Json;
using Elretra.Pcmover.Contracts;

namespace AiModule.AiClasses.Assistants.AppComponents
{
    public class AppNp
    {
        public AppNp(ApplicationData app)
        {
            Name = app.Name; 
            Publisher = app.Publisher;
        }

        public string Name { get; set; }
        public string Publisher { get; set; }   
    }

    internal class AiAppComponentInfo
    {
        public List<AppNp> ListedApps { get; set; } = new List<AppNp>();
        public List<AppNp> UnlistedApps { get; set; } = new List<AppNp>();
    }
}
