// STAND-IN: a loopback SMTP relay standing in for the mail service the server sends through
// (Brevo's SMTP relay cannot be had here). It speaks enough SMTP for System.Net.Mail.SmtpClient:
// EHLO, STARTTLS with a self-signed certificate (written to <dir>/relay.cer for the server to
// trust), AUTH (any credentials), MAIL, RCPT, DATA, QUIT. Each message is written to
// <dir>/<time>-<n>.eml. Usage: MailRelay [--port 2525] [--dir mail]
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

int port = 2525;
string dir = "mail";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--dir") dir = args[i + 1];
}
dir = Path.GetFullPath(dir);
Directory.CreateDirectory(dir);

using var rsa = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var san = new SubjectAlternativeNameBuilder();
san.AddDnsName("localhost");
san.AddIpAddress(IPAddress.Loopback);
request.CertificateExtensions.Add(san.Build());
using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
var certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
File.WriteAllBytes(Path.Combine(dir, "relay.cer"), certificate.Export(X509ContentType.Cert));

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Mail relay stand-in on 127.0.0.1:{port}, writing to {dir}");
int count = 0;
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        try { await Session(client); }
        catch (Exception ex) { Console.WriteLine("Session ended: " + ex.Message); }
        finally { client.Dispose(); }
    });
}

async Task Session(TcpClient client)
{
    Stream stream = client.GetStream();
    var reader = new StreamReader(stream, Encoding.ASCII);
    var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
    bool secure = false;
    string from = "";
    var to = new List<string>();
    await writer.WriteLineAsync("220 localhost stand-in relay");
    while (await reader.ReadLineAsync() is string line)
    {
        string verb = line.Split(' ')[0].ToUpperInvariant();
        switch (verb)
        {
            case "EHLO":
                await writer.WriteLineAsync("250-localhost");
                await writer.WriteLineAsync(secure ? "250 AUTH LOGIN PLAIN" : "250 STARTTLS");
                break;
            case "STARTTLS":
                await writer.WriteLineAsync("220 ready to start TLS");
                var ssl = new SslStream(stream, false);
                await ssl.AuthenticateAsServerAsync(certificate);
                stream = ssl;
                reader = new StreamReader(stream, Encoding.ASCII);
                writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                secure = true;
                break;
            case "AUTH":
                var parts = line.Split(' ');
                if (parts.Length > 1 && parts[1].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
                {
                    if (parts.Length < 3)
                    {
                        await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                        await reader.ReadLineAsync();
                    }
                    await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                    await reader.ReadLineAsync();
                }
                await writer.WriteLineAsync("235 authenticated");
                break;
            // MAIL and RCPT are accepted even when no STARTTLS or AUTH has come first, whereas an
            // authenticated relay such as Brevo's refuses to take mail from a session that has not
            // logged in.
            case "MAIL":
                from = line.Substring(line.IndexOf(':') + 1).Trim();
                to.Clear();
                await writer.WriteLineAsync("250 ok");
                break;
            case "RCPT":
                to.Add(line.Substring(line.IndexOf(':') + 1).Trim());
                await writer.WriteLineAsync("250 ok");
                break;
            case "DATA":
                await writer.WriteLineAsync("354 end with <CRLF>.<CRLF>");
                var body = new StringBuilder();
                while (await reader.ReadLineAsync() is string data && data != ".")
                    body.Append(data.StartsWith("..") ? data.Substring(1) : data).Append("\r\n");
                string name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Interlocked.Increment(ref count)}.eml";
                await File.WriteAllTextAsync(Path.Combine(dir, name),
                    $"X-Relay-From: {from}\r\nX-Relay-To: {string.Join(", ", to)}\r\n{body}");
                await writer.WriteLineAsync("250 queued");
                break;
            case "QUIT":
                await writer.WriteLineAsync("221 bye");
                return;
            // HELO, RSET, NOOP and VRFY also land here and get 502, although RFC 5321 requires an
            // SMTP server to implement them.
            default:
                await writer.WriteLineAsync("502 not implemented");
                break;
        }
    }
}
