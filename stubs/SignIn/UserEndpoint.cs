// Stands in for the game's user endpoint (user.php): a loopback HTTPS responder, reached as a proxy's tunnel, that answers an access token with a password and a permission.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace SignIn;

/// <summary>Answers, over TLS inside a CONNECT tunnel, GET ...?access_token=T with {"password": ..., "permission": "1"|"0"}; 400 without a token, 403 outside TLS.</summary>
public class UserEndpoint
{
	readonly TcpListener listener;
	readonly bool permission;

	/// <summary>Makes a responder for 127.0.0.1 on the port (0: any free one); permission is what every user gets.</summary>
	public UserEndpoint(int port = 0, bool permission = false)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		this.permission = permission;
	}

	/// <summary>The authority that issues each tunnel's certificate, for its host; a client that trusts it reaches the responder.</summary>
	public static readonly X509Certificate2 Authority = MakeAuthority();

	/// <summary>The port listened on, once started.</summary>
	public int Port => ((IPEndPoint) listener.LocalEndpoint).Port;

	/// <summary>The password that a token gets: the first 16 hex digits of its SHA-256.</summary>
	public static string Password(string token) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(token))).Substring(0, 16);

	/// <summary>Starts answering on a background thread.</summary>
	public void Start()
	{
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	/// <summary>Stops listening.</summary>
	public void Stop() => listener.Stop();

	void Accept()
	{
		try
		{
			while (true)
			{
				TcpClient c = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem(_ => Answer(c));
			}
		}
		catch (Exception)
		{
			// The listener has stopped.
		}
	}

	void Answer(TcpClient c)
	{
		using (c)
		{
			try
			{
				Stream stream = c.GetStream();
				string[] request = ReadHead(new StreamReader(stream, Encoding.ASCII));
				bool secure = request[0] == "CONNECT" && request.Length > 1;
				if (secure)
				{
					// The tunnel opens, TLS starts under a certificate for the host it names, and the request follows inside.
					stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
					SslStream tls = new SslStream(stream);
					tls.AuthenticateAsServer(Issue(request[1].Substring(0, request[1].LastIndexOf(':'))));
					stream = tls;
					request = ReadHead(new StreamReader(stream, Encoding.ASCII));
				}
				string token = request.Length > 1 ? HttpUtility.ParseQueryString(new Uri(new Uri("http://localhost/"), request[1]).Query)["access_token"] : null;
				string head = "HTTP/1.1 400 Bad Request\r\nContent-Type: text/plain", body = "access_token missing";
				if (!secure)
				{
					head = "HTTP/1.1 403 Forbidden\r\nContent-Type: text/plain";
					body = "HTTPS only";
				}
				else if (request[0] == "GET" && !string.IsNullOrEmpty(token))
				{
					head = "HTTP/1.1 200 OK\r\nContent-Type: application/json";
					body = "{\"password\": \"" + Password(token) + "\", \"permission\": \"" + (permission ? "1" : "0") + "\"}";
				}
				byte[] content = Encoding.UTF8.GetBytes(body);
				stream.Write(Encoding.ASCII.GetBytes(head + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n"));
				stream.Write(content);
			}
			catch (Exception)
			{
				// A broken request: the connection just closes.
			}
		}
	}

	/// <summary>The request line's parts, the headers read past, as they are not needed.</summary>
	static string[] ReadHead(StreamReader reader)
	{
		string[] request = (reader.ReadLine() ?? "").Split(' ');
		while (!string.IsNullOrEmpty(reader.ReadLine()))
		{
		}
		return request;
	}

	static X509Certificate2 MakeAuthority()
	{
		CertificateRequest request = new CertificateRequest("CN=Sign-in stand-in authority", ECDsa.Create(ECCurve.NamedCurves.nistP256), HashAlgorithmName.SHA256);
		request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
		request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
		return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(30));
	}

	/// <summary>A server certificate for the host, issued by the authority.</summary>
	static X509Certificate2 Issue(string host)
	{
		ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
		CertificateRequest request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
		SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
		names.AddDnsName(host);
		request.CertificateExtensions.Add(names.Build());
		using X509Certificate2 issued = request.Create(Authority, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(1), RandomNumberGenerator.GetBytes(8));
		return issued.CopyWithPrivateKey(key);
	}
}
