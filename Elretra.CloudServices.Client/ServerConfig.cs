using Elretra.Tools.Helpers;
using System;

namespace Elretra.CloudServices.Client {
    public class ServerConfig {
        /// <summary>
        /// For testing purposes it's possible that a different server is in use
        /// This method will modify the URL based on the content of the specified environment settings.
        /// If the content is not empty we'll modify the URL by inserting a "-" followed by the content of the environment variable, before the first instance of "."
        /// For example, if the environment variable is set to "test" the url "CloudApi.example" will be modified to "CloudApi-test.example"
        /// this allows multiple servers to run tests side-by-side without conflicting.
        /// </summary>
        public static string SetSlot(string url, string environmentSetting) {
            // A null or empty url comes back unchanged, and so does any url when the variable is
            // unset or empty.
            if (!string.IsNullOrEmpty(url)) {
                var slot = Environment.GetEnvironmentVariable(environmentSetting);
                if (!string.IsNullOrEmpty(slot)) {
                    var index = url.IndexOf('.');
                    if (index != -1) {
                        url = url.Insert(index, "-" + slot);
                    }
                }
            }
            return url;
        }


        /// <summary>
        /// Read once, when the class is first used; a missing appSettings entry gives the default.
        /// </summary>
        public static string APIServer { get; } = ConfigHelper.GetStringSetting("AIAPIServer", "https://aiapi.example");
        internal static string APISecret { get; } = ConfigHelper.GetStringSetting("APISecret", @"YOUR_API_SECRET");
        
    }
}
