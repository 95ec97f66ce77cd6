// Stand-in for the game's server (which is not rebuilt): a plain local HTTP program that lets the
// client's code run. It listens on 127.0.0.1 at the port GAME_SERVER_PORT (default 8085, the
// client's default GAME_SERVER_URL), keeps what the clients send as JSON files in GAME_SERVER_DATA
// (default <temp>/game-server-data) and answers from them and from data.json (Api.cs), and serves
// the files under files/ at /files/<name>. One request at a time, one line on stdout for each.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

public static class Program
{
	public static void Main()
	{
		string folder = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServerFolder").Value;
		string port = Setting("GAME_SERVER_PORT", "8085");
		var api = new Api(Setting("GAME_SERVER_DATA", Path.Combine(Path.GetTempPath(), "game-server-data")), folder);
		string files = Path.Combine(folder, "files");

		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("game server stand-in: http://127.0.0.1:{0}/ data {1}", port, api.DataFolder);
		while (true)
		{
			HttpListenerContext ctx = listener.GetContext();
			string path = ctx.Request.Url.AbsolutePath;
			int status = 200;
			byte[] answer;
			try
			{
				var body = new MemoryStream();
				ctx.Request.InputStream.CopyTo(body);
				answer = path.StartsWith("/files/")
					? ServeFile(files, Uri.UnescapeDataString(path.Substring(7)))
					: Utf8(api.Answer(path, body.ToArray()));
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				status = 500;
				answer = Utf8(e.Message);
			}
			if (answer == null)
			{
				status = 404;
				answer = new byte[0];
			}
			ctx.Response.StatusCode = status;
			ctx.Response.ContentLength64 = answer.Length;
			ctx.Response.OutputStream.Write(answer, 0, answer.Length);
			ctx.Response.Close();
			Console.WriteLine("{0:HH:mm:ss} {1} {2} {3} {4}B", DateTime.Now, ctx.Request.HttpMethod, path, status, answer.Length);
		}
	}

	private static string Setting(string name, string fallback)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}

	private static byte[] Utf8(string text)
	{
		return text == null ? null : Encoding.UTF8.GetBytes(text);
	}

	/// <summary>
	/// A file under files/ as it is; else a folder, named as asked or so without its extension
	/// (packages/hw/5/zeus.2x.android for packages/hw/5/zeus.2x.android.unity3d), zipped on the fly
	/// into an asset bundle, which for the engine stand-in is a zip of named entries.
	/// </summary>
	private static byte[] ServeFile(string root, string name)
	{
		root = Path.GetFullPath(root);
		string path = Path.GetFullPath(Path.Combine(root, name));
		if (!path.StartsWith(root + Path.DirectorySeparatorChar))
		{
			return null;
		}
		if (File.Exists(path))
		{
			return File.ReadAllBytes(path);
		}
		string dir = Directory.Exists(path) ? path : Path.ChangeExtension(path, null);
		if (!Directory.Exists(dir))
		{
			return null;
		}
		var bundle = new MemoryStream();
		using (var zip = new ZipArchive(bundle, ZipArchiveMode.Create, true))
		{
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				zip.CreateEntryFromFile(file, Path.GetRelativePath(dir, file).Replace('\\', '/'));
			}
		}
		return bundle.ToArray();
	}
}
