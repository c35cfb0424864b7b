// Stands in for the game's user endpoint (user.php): a loopback HTTP responder that answers an access token with a password and a permission.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace SignIn;

/// <summary>Answers GET ...?access_token=T (relative or absolute URI, as through a proxy) with {"password": ..., "permission": "1"|"0"}; 400 without a token.</summary>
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
				NetworkStream stream = c.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				// The request line's target, relative or absolute; the headers are not needed.
				string[] request = (reader.ReadLine() ?? "").Split(' ');
				while (!string.IsNullOrEmpty(reader.ReadLine()))
				{
				}
				string token = request.Length > 1 ? HttpUtility.ParseQueryString(new Uri(new Uri("http://localhost/"), request[1]).Query)["access_token"] : null;
				string head = "HTTP/1.1 400 Bad Request\r\nContent-Type: text/plain", body = "access_token missing";
				if (request[0] == "GET" && !string.IsNullOrEmpty(token))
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
}
