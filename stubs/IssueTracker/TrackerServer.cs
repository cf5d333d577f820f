// Stand-in for the issue tracker server the user report screen posts to: listens on this machine only (127.0.0.1, a free
// port), takes a ticket's JSON and answers its id, takes the files posted to that id, and keeps each ticket and file in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace IssueTracker
{
    /// <summary>
    /// The tracker's paths the game posts to: /rest/api/2/issue (a ticket's JSON; answers {"id":"N"}) and
    /// /rest/api/2/issue/N/attachments (multipart form files). Ticket N is kept as Folder/N/ticket.json, as sent, with its files beside it.
    /// </summary>
    public sealed class TrackerServer : IDisposable
    {
        private const string Issues = "/rest/api/2/issue";
        private readonly HttpListener m_listener = new HttpListener();
        private readonly object m_lock = new object();

        public string Folder { get; }
        // What the game's setting names: http://127.0.0.1:port
        public string Address { get; }

        public TrackerServer(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener.Prefixes.Add(Address + "/");
            m_listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() => m_listener.Close();

        private async Task Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                int status;
                string answer;
                lock (m_lock) answer = Answer(context.Request, body.ToArray(), out status);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request, byte[] body, out int status)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            status = 404;
            if (request.HttpMethod != "POST") return "{\"errorMessages\":[\"Not found\"]}";
            if (path == Issues)
            {
                string id = (Directory.GetDirectories(Folder).Length + 1).ToString();
                Directory.CreateDirectory(Path.Combine(Folder, id));
                File.WriteAllBytes(Path.Combine(Folder, id, "ticket.json"), body);
                status = 201;
                return "{\"id\":\"" + id + "\"}";
            }
            string[] parts = path.Substring(Math.Min(path.Length, Issues.Length)).Split('/');
            if (!path.StartsWith(Issues + "/") || parts.Length != 3 || parts[2] != "attachments" || !uint.TryParse(parts[1], out _) || !Directory.Exists(Path.Combine(Folder, parts[1])))
                return "{\"errorMessages\":[\"Issue does not exist\"]}";
            var saved = new List<string>();
            string boundary = MediaTypeHeaderValue.Parse(request.ContentType).Parameters.First(p => p.Name == "boundary").Value.Trim('"');
            foreach (var (name, data) in Files(body, boundary))
            {
                File.WriteAllBytes(Path.Combine(Folder, parts[1], name), data);
                saved.Add("{\"filename\":\"" + name + "\",\"size\":" + data.Length + "}");
            }
            status = 200;
            return "[" + string.Join(",", saved) + "]";
        }

        // The files of a multipart form body: each part's file name (from its Content-Disposition) and its bytes.
        private static IEnumerable<(string name, byte[] data)> Files(byte[] body, string boundary)
        {
            string text = Encoding.Latin1.GetString(body); // one char a byte, so the parts' bytes come back as they were
            foreach (string part in text.Split("--" + boundary))
            {
                int headEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headEnd < 0) continue; // the closing "--"
                string disposition = null;
                foreach (string line in part.Substring(0, headEnd).Split("\r\n"))
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)) disposition = line.Substring(line.IndexOf(':') + 1).Trim();
                if (disposition == null) continue;
                var header = ContentDispositionHeaderValue.Parse(disposition);
                string name = Path.GetFileName(header.FileNameStar ?? header.FileName?.Trim('"') ?? "file");
                yield return (name, Encoding.Latin1.GetBytes(part.Substring(headEnd + 4, part.Length - headEnd - 6))); // less the CRLF before the next boundary
            }
        }
    }
}
