/*
 * Checks two global behaviours of the running backend over HTTP. The first is the answer to a CORS
 * preflight request. The second is the error-log row written when an action fails. The log row is
 * read straight from PostgreSQL through the psql client.
 */
using System.Diagnostics;
using System.Net.Http;
using Xunit;

namespace Backend.Tests;

// Start and errors: Global.Application_Start (routes, CORS, JSON dates), Application_Error, CommonController.WriteErroLog
[Collection("api")]
public class StartTests(Api api)
{
    [Fact]
    public void CorsIsOpenToEveryOrigin()
    {
        using var http = new HttpClient();
        // The preflight names an origin, a method and a header. The assertions below expect a
        // wildcard origin and the requested header echoed back.
        var preflight = new HttpRequestMessage(HttpMethod.Options, api.BaseUrl + "api/LoadingChannels/QueryLoadingChannels");
        preflight.Headers.Add("Origin", "http://front.example");
        preflight.Headers.Add("Access-Control-Request-Method", "POST");
        preflight.Headers.Add("Access-Control-Request-Headers", "content-type");
        var response = http.SendAsync(preflight).Result;
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("content-type", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
    }

    [Fact]
    public void AFailedActionIsWrittenToTheErrorLog()
    {
        // The random six-character suffix keeps the name unique across runs against the same
        // database. Only the second, identical add is expected to fail.
        string token = Api.Token(8, 61), name = "dup " + Guid.NewGuid().ToString("N")[..6];
        api.Post("LoadingChannels/AddLoadingChannels", new { Token = token, Name = name, CompanyId = 61 });
        api.Post("LoadingChannels/AddLoadingChannels", new { Token = token, Name = name, CompanyId = 61 });
        // Exactly one matching row means the first add logged nothing and the repeated add logged
        // its duplicate-name failure under user 8.
        string count = Psql($"select count(*) from t_sys_errorlog where fuserid = 8 and fbillnumber = '{name}' and foperatetype = '新增配载渠道' and fmessage like '%不允许重复%'");
        Assert.Equal("1", count);
    }

    static string Psql(string sql)
    {
        // The -tAc flags run one command and print bare, unaligned values without headers. A count
        // therefore comes back as just "1" after Trim.
        var info = new ProcessStartInfo("psql", new[] { "-h", "127.0.0.1", "-p", "54329", "-U", "postgres", "-d", "mirovia", "-tAc", sql }) { RedirectStandardOutput = true };
        using var p = Process.Start(info);
        // Standard output is read to the end before WaitForExit so that a full pipe buffer cannot
        // block the child process.
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        return output;
    }
}
