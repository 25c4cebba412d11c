// Stand-in for every web site the library reads (none can be reached from here): a small HTTP
// proxy that answers each request from a folder of files. Plain requests come in absolute form;
// CONNECT host:443 is answered with TLS under a certificate for that host, issued by a CA that is
// made at start and written as PEM, so that SSL_CERT_FILE can point at it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace WebStandIn
{
    public class StandIn
    {
        private readonly string m_root;
        private readonly X509Certificate2 m_ca;
        private readonly RSA m_hostKey = RSA.Create(2048);
        private readonly ConcurrentDictionary<string, X509Certificate2> m_hostCertificates = new ConcurrentDictionary<string, X509Certificate2>();
        private readonly TcpListener m_listener;

        /// <summary>
        /// Serves files under root on 127.0.0.1:port and writes its CA certificate to caPemPath.
        /// </summary>
        public static StandIn Start(string root, int port, string caPemPath)
        {
            StandIn standIn = new StandIn(root, port, caPemPath);
            Task.Run(standIn.AcceptLoop);
            return standIn;
        }

        private StandIn(string root, int port, string caPemPath)
        {
            m_root = Path.GetFullPath(root);
            using (RSA caKey = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=ValriNo web stand-in CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                m_ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
            File.WriteAllText(caPemPath, m_ca.ExportCertificatePem() + "\n");
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client = await m_listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    (string method, string target, Dictionary<string, string> headers) = await ReadHead(stream);
                    string host;
                    if (method == "CONNECT")
                    {
                        host = target.Split(':')[0];
                        await Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                        SslStream tls = new SslStream(stream);
                        // Every host is answered with a certificate issued by the CA made at start
                        // rather than the site's own, so a client accepts it only when it trusts
                        // that CA's PEM file.
                        await tls.AuthenticateAsServerAsync(HostCertificate(host));
                        stream = tls;
                        (method, target, headers) = await ReadHead(stream);
                    }
                    else
                    {
                        Uri uri = new Uri(target);
                        host = uri.Host;
                        target = uri.PathAndQuery;
                    }
                    string body = await ReadBody(stream, headers);
                    if (body.Length > 0)
                    {
                        // The request body is folded into the query, so a POST is answered from
                        // the same file as a GET carrying those parameters. A real server would
                        // receive the body separately.
                        target += (target.Contains('?') ? "&" : "?") + body;
                    }
                    string status = await Answer(stream, host, target);
                    Console.WriteLine($"{method} {host}{target} -> {status}");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"connection failed: {e.Message}");
                }
            }
        }

        private async Task<string> Answer(Stream stream, string host, string target)
        {
            int query = target.IndexOf('?');
            string path = query < 0 ? target : target.Substring(0, query);
            if (path.EndsWith("/"))
            {
                path += "index";
            }
            string file = Path.Combine(m_root, host, path.TrimStart('/') + (query < 0 ? "" : target.Substring(query)));
            if (!File.Exists(file))
            {
                // Any path with no matching file gets an empty 404, whatever the real site would
                // answer there.
                await Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return "404";
            }

            byte[] content = File.ReadAllBytes(file);
            List<string> head = new List<string> { "HTTP/1.1 200 OK" };
            int bodyStart = 0;
            if (Encoding.ASCII.GetString(content, 0, Math.Min(7, content.Length)) == "HTTP/1.")
            {
                // A whole response: its status line and headers as written, the body after the
                // first blank line; the length and the closing are this stand-in's.
                head.Clear();
                for (int i = 0, lineStart = 0; i < content.Length && bodyStart == 0; i++)
                {
                    if (content[i] == '\n')
                    {
                        string line = Encoding.UTF8.GetString(content, lineStart, i - lineStart).TrimEnd('\r');
                        if (line.Length == 0)
                        {
                            bodyStart = i + 1;
                        }
                        else if (!line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase))
                        {
                            head.Add(line);
                        }
                        lineStart = i + 1;
                    }
                }
            }
            head.Add($"Content-Length: {content.Length - bodyStart}");
            // Every answer closes the connection, and Serve reads only one request per connection.
            // A site that keeps connections open would serve more requests on the same one.
            head.Add("Connection: close");
            await Write(stream, Encoding.UTF8.GetBytes(string.Join("\r\n", head) + "\r\n\r\n"));
            await stream.WriteAsync(content, bodyStart, content.Length - bodyStart);
            await stream.FlushAsync();
            return head[0].Split(' ')[1];
        }

        private X509Certificate2 HostCertificate(string host)
        {
            return m_hostCertificates.GetOrAdd(host, h =>
            {
                CertificateRequest request = new CertificateRequest("CN=" + h, m_hostKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(h);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(m_ca, true, false));
                byte[] serial = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
                using (X509Certificate2 certificate = request.Create(m_ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial))
                {
                    return certificate.CopyWithPrivateKey(m_hostKey);
                }
            });
        }

        /// <summary>
        /// The request line and headers, read byte by byte up to the blank line.
        /// </summary>
        private static async Task<(string, string, Dictionary<string, string>)> ReadHead(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            byte[] one = new byte[1];
            while (bytes.Count < 4 || bytes[bytes.Count - 1] != '\n' || bytes[bytes.Count - 3] != '\n')
            {
                if (await stream.ReadAsync(one, 0, 1) == 0)
                {
                    throw new IOException("the request ended early");
                }
                bytes.Add(one[0]);
            }
            string[] lines = Encoding.ASCII.GetString(bytes.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines[0].Split(' ');
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return (requestLine[0], requestLine[1], headers);
        }

        private static async Task<string> ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            if (!headers.TryGetValue("Content-Length", out string lengthText) || int.Parse(lengthText) == 0)
            {
                return "";
            }
            if (headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                await Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            }
            byte[] body = new byte[int.Parse(lengthText)];
            int read = 0;
            while (read < body.Length)
            {
                int n = await stream.ReadAsync(body, read, body.Length - read);
                if (n == 0)
                {
                    break;
                }
                read += n;
            }
            return Encoding.UTF8.GetString(body, 0, read);
        }

        private static async Task Write(Stream stream, byte[] bytes)
        {
            await stream.WriteAsync(bytes, 0, bytes.Length);
            await stream.FlushAsync();
        }
    }
}
