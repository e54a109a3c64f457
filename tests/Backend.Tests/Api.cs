using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

/// <summary>Starts the program once per run with the README's start script and talks HTTP to it.</summary>
public sealed class Api : IDisposable
{
    public static readonly string Root = FindRoot();
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly ConcurrentDictionary<string, string> tokens = new();
    readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
    public readonly string BaseUrl;

    public Api()
    {
        BaseUrl = Run("bash", Path.Combine(Root, "start.sh")).Trim().Split('\n').Last();
    }

    public void Dispose() => Run("bash", Path.Combine(Root, "stop.sh"));

    /// <summary>A staff token from the sign-in stand-in (stock: a warehouse id; post: a post name such as 管理员), made once a run
    /// for the same arguments: a token holds for the day it is made.</summary>
    public static string Token(long userId, long companyId, string loginType = "staff", long? stock = null, string post = null)
    {
        var args = new List<string> { Path.Combine(Root, "stubs/SignIn/bin/SignIn.exe"), userId.ToString(), companyId.ToString(), loginType };
        if (stock != null || post != null) args.AddRange(new[] { companyId.ToString(), stock?.ToString() ?? "" });
        if (post != null) args.Add(post);
        return tokens.GetOrAdd(string.Join(" ", args), _ => Run("mono", args.ToArray()).Trim());
    }

    /// <summary>POST api/{controller}/{action} with a JSON body, as the front end sends it (characters as they are, not \u escapes);
    /// host: the name the request is addressed to (a company's domain name picks the login company).</summary>
    public JsonNode Post(string route, object body, string host = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "api/" + route) { Content = new StringContent(JsonSerializer.Serialize(body, Json), Encoding.UTF8, "application/json") };
        if (host != null) request.Headers.Host = host + ":" + new Uri(BaseUrl).Port;
        var response = http.SendAsync(request).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, $"{route}: {(int)response.StatusCode} {text}");
        return JsonNode.Parse(text);
    }

    /// <summary>POST api/{route} a file as multipart form data, as the upload pages do (fileName: the form's FileName field,
    /// where the page sends one); answers the parsed answer.</summary>
    public JsonNode Upload(string route, string name, byte[] content, string fileName = null)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", name } };
        if (fileName != null) form.Add(new StringContent(fileName), "FileName");
        var response = http.PostAsync(BaseUrl + "api/" + route, form).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, $"{route}: {(int)response.StatusCode} {text}");
        return JsonNode.Parse(text);
    }

    static string Run(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Root };
        foreach (var a in args) info.ArgumentList.Add(a);
        using var p = Process.Start(info);
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0) throw new Exception($"{file} {string.Join(" ", args)} failed: {output}{err.Result}");
        return output;
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "start.sh"))) dir = dir.Parent;
        return dir?.FullName ?? throw new Exception("start.sh not found above " + AppContext.BaseDirectory);
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<Api> { }
