// Stand-in: the update server the program asks at start: {url}/version.txt and {url}/update.zip, served from {data}/update/.
using System.IO;
using System.Net;

namespace StandIn
{
    /// <summary>Serves the files of {data}/update/ by name; anything else is 404.</summary>
    public class UpdateHandler : IStandInHandler
    {
        private readonly string dataPath;
        public UpdateHandler(string dataPath) { this.dataPath = dataPath; }
        public string Prefix => "/update/";

        public void Handle(HttpListenerContext context, string path)
        {
            var file = Path.Combine(dataPath, "update", Path.GetFileName(path));
            if (File.Exists(file))
                StandInServer.Reply(context, 200, path.EndsWith(".zip") ? "application/zip" : "text/plain", File.ReadAllBytes(file));
            else
                StandInServer.Reply(context, 404, "text/plain", "not found");
        }
    }
}
