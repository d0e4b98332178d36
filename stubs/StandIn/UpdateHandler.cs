// Stand-in: placeholder until its issue lands.
using System.Net;

namespace StandIn
{
    public class UpdateHandler : IStandInHandler
    {
        private readonly string dataPath;
        public UpdateHandler(string dataPath) { this.dataPath = dataPath; }
        public string Prefix => "/update/";
        public void Handle(HttpListenerContext context, string path) => StandInServer.Reply(context, 501, "text/plain", "not yet");
    }
}
