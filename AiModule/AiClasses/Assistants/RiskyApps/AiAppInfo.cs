/*
 * Flattens a RiskyApp into a plain record of its name, publisher, id and services, reading the
 * values once when constructed.
 */
using PCmover.Infrastructure;
using System.Collections.Generic;

namespace AiModule.AiClasses.Assistants.RiskyApps
{
    internal class AiAppInfo
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public ulong Id { get; set; }
        public IEnumerable<string> Services { get; set; }

        /// <summary>
        /// riskyApp, its App and App.Data must be non-null, or construction throws a
        /// NullReferenceException.
        /// </summary>
        public AiAppInfo(RiskyApp riskyApp)
        {
            Name = riskyApp.App.AppName;
            Publisher = riskyApp.App.Data.Publisher;
            Id = riskyApp.App.Id;
            Services = riskyApp.Services;
        }
    }
}
