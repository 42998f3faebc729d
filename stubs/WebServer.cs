// Stand-in for the web on this machine: one loopback HTTP server for the sites the browser visits, the ad
// server (wp7.adserver.example) and the maker's about page (wp7.appmaker.example). It serves the pages it is
// given by path, to browsers and to requests sent to it as a proxy; everything else gets 404.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public class WebServer
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, string[]> pages = new Dictionary<string, string[]>();
        private readonly List<string> requests = new List<string>();

        public WebServer()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Answer(client));
                }
            });
        }

        public int Port { get; }

        // Each request line received so far, such as "GET http://wp7.adserver.example/ads?age=0 HTTP/1.1".
        public List<string> Requests
        {
            get { lock (pages) return new List<string>(requests); }
        }

        // The page at this path; a cookie such as "id=1" is set with it.
        public void Serve(string path, string html, string cookie = null)
        {
            lock (pages)
                pages[path] = new[] { html, cookie };
        }

        private void Answer(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream);
                string request = reader.ReadLine() ?? "- -";
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                string target = request.Split(' ')[1];
                // The host is ignored, so the same path gives the same page on every site.
                string path = (target.StartsWith("http") ? new System.Uri(target).AbsolutePath : target).Split('?')[0];
                string[] page;
                lock (pages)
                {
                    requests.Add(request);
                    pages.TryGetValue(path, out page);
                }
                byte[] body = Encoding.UTF8.GetBytes(page?[0] ?? "");
                string head = page == null ? "HTTP/1.1 404 Not Found\r\n" : "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\n";
                if (page?[1] != null)
                    head += "Set-Cookie: " + page[1] + "\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                stream.Write(body);
            }
        }
    }
}
