// Stand-in for the game's web server: the account routes (POST /request: chain and fetch of kids,
// kept in memory per device) and the more-apps spotlight (GET /embed/spot/...). Loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class ServerStandIn
{
	const int TASK_FETCH = 2, TASK_CHAIN = 12;

	public readonly string BaseAddress;
	readonly HttpListener listener = new HttpListener();
	readonly Dictionary<string, Dictionary<string, string>> kidsByDevice = new Dictionary<string, Dictionary<string, string>>();
	readonly string dataDir = Path.Combine(AppContext.BaseDirectory, "Data");

	ServerStandIn(string prefix)
	{
		if (!prefix.EndsWith("/")) prefix += "/";
		BaseAddress = prefix.TrimEnd('/');
		listener.Prefixes.Add(prefix);
		// The game's default serverHost says localhost; HttpListener matches the Host header too.
		if (prefix.Contains("//127.0.0.1:")) listener.Prefixes.Add(prefix.Replace("//127.0.0.1:", "//localhost:"));
	}

	// prefix e.g. "http://127.0.0.1:8080/"
	public static ServerStandIn Start(string prefix)
	{
		ServerStandIn server = new ServerStandIn(prefix);
		server.listener.Start();
		new Thread(server.Loop) { IsBackground = true }.Start();
		return server;
	}

	public void Stop()
	{
		listener.Close();
	}

	void Loop()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			try { Handle(context); }
			catch (Exception) { context.Response.Abort(); }
		}
	}

	void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string path = request.Url.AbsolutePath;
		string[] parts = path.Trim('/').Split('/');
		if (request.HttpMethod == "POST" && path == "/request")
		{
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			string answer = Request(body);
			if (answer == null) Reply(context, 400, "application/json", Encoding.UTF8.GetBytes("{\"status\":\"error\"}"));
			else Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(answer));
		}
		else if (request.HttpMethod == "GET" && path == "/embed/spot/icon.png")
		{
			Reply(context, 200, "image/png", File.ReadAllBytes(Path.Combine(dataDir, "icon.png")));
		}
		else if (request.HttpMethod == "GET" && parts.Length == 5 && parts[0] == "embed" && parts[1] == "spot"
			&& parts[2] == "en" && (parts[3] == "android" || parts[3] == "ipad-hd") && parts[4] != "")
		{
			string spot = File.ReadAllText(Path.Combine(dataDir, "spot.json")).Replace("{host}", BaseAddress);
			Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(spot));
		}
		else
		{
			Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
		}
	}

	// {"task":12|2,"device":"...","kids":[{"id":..,...}]}; null means a bad request.
	string Request(string body)
	{
		JsonElement root;
		try { root = JsonDocument.Parse(body).RootElement; }
		catch (JsonException) { return null; }
		if (root.ValueKind != JsonValueKind.Object
			|| !root.TryGetProperty("task", out JsonElement task) || task.ValueKind != JsonValueKind.Number
			|| !root.TryGetProperty("device", out JsonElement device) || device.ValueKind != JsonValueKind.String)
			return null;
		lock (kidsByDevice)
		{
			if (!kidsByDevice.TryGetValue(device.GetString(), out Dictionary<string, string> kids))
				kids = kidsByDevice[device.GetString()] = new Dictionary<string, string>();
			if (task.GetInt32() == TASK_CHAIN)
			{
				if (!root.TryGetProperty("kids", out JsonElement sent) || sent.ValueKind != JsonValueKind.Array) return null;
				foreach (JsonElement kid in sent.EnumerateArray())
				{
					if (kid.ValueKind != JsonValueKind.Object || !kid.TryGetProperty("id", out JsonElement id)) return null;
					kids[id.GetRawText()] = kid.GetRawText();
				}
				return "{\"status\":\"ok\"}";
			}
			if (task.GetInt32() == TASK_FETCH)
				return "{\"status\":\"ok\",\"kids\":[" + string.Join(",", kids.Values) + "]}";
		}
		return null;
	}

	static void Reply(HttpListenerContext context, int status, string type, byte[] body)
	{
		context.Response.StatusCode = status;
		context.Response.ContentType = type;
		context.Response.ContentLength64 = body.Length;
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}
}

public static class Program
{
	public static void Main(string[] args)
	{
		string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8080";
		ServerStandIn server = ServerStandIn.Start("http://127.0.0.1:" + port + "/");
		Console.WriteLine("Server stand-in listening on " + server.BaseAddress);
		Thread.Sleep(Timeout.Infinite);
	}
}
