/*
 * Tests the WxPay sign-in actions, in which a login code names a WeChat user and each flow finds
 * or creates a customer for it. The mini-program, web, official-account and PC-scan logins, and
 * binding an account to the official account, are each checked. Reusing a code reaches the same
 * customer, while different codes give different customers. Further tests check the refusals, the
 * JS-SDK signature and the PNG that the test action serves.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// WeChat sign-in: WxPay/WxXiaoChengXvLogin WxLogin WxGzhLogin BindWxGzhLogin CheckIsFollow WxPcLogin GetWXInfo test
[Collection("api")]
public class WeChatSignInTests(Api api)
{
    // The WeChat API is the HTTP stand-in: a login code names a WeChat user (the same code, the same openid).
    JsonNode Call(string action, object body) => api.Post("WxPay/" + action, body);

    /// <summary>
    /// Gives the MD5 as uppercase hex; it signs WxLogin's access_token and hashes the bound
    /// account's password.
    /// </summary>
    static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));

    [Fact]
    public void WeChatUsersSignInAsCustomers()
    {
        // Six hex characters of a new GUID make each run's codes and names unique, so no earlier
        // customer is found.
        string tag = Guid.NewGuid().ToString("N")[..6];
        // Only userName varies between calls, so a second call with the same code shows whether
        // the stored name is updated.
        object MiniProgram(string name) => new { tjdsz提交的数组 = new[] { new { Code = "mp" + tag, Company = "1", type = "0", avatarUrl = $"https://thirdwx.qlogo.cn/mmopen/vi_32/{tag}/132", userName = name } } };
        var applet = Call("WxXiaoChengXvLogin", MiniProgram("Budi " + tag))["data"];
        // The avatar URL comes back with its last path segment changed from 132 to 0.
        Assert.Equal(("Budi " + tag, "微信小程序", $"https://thirdwx.qlogo.cn/mmopen/vi_32/{tag}/0"), ((string)applet["Name"], (string)applet["Remarks"], (string)applet["ImageUrl"]));
        Assert.False(string.IsNullOrEmpty((string)applet["Token"]));
        // Signing in again keeps the customer and takes the name the user now has.
        var again = Call("WxXiaoChengXvLogin", MiniProgram("Budi Santoso " + tag))["data"];
        // Same code, same customer Id, but the new name replaces the old one.
        Assert.Equal(((long)applet["Id"], "Budi Santoso " + tag), ((long)again["Id"], (string)again["Name"]));

        string code = "wl" + tag, nick = "Siti " + tag;
        // access_token is the MD5 of code, nickname and salt joined; a token that doesn't match is
        // refused with 非法请求！, as the theory below shows.
        var login = Call("WxLogin", new { Code = code, nickName = nick, Company = "1", access_token = Md5(code + nick + "<sign-salt>") });
        Assert.Equal("登录授权成功！", (string)login["msg"]);
        Assert.Equal(nick, (string)login["data"]["Name"]);

        var official = Call("WxGzhLogin", new { Code = "oa" + tag, Company = "1" })["data"];
        // IsFirst is "1" only on a customer's first official-account login; the repeat login below
        // answers an empty IsFirst for the same Id.
        Assert.Equal(("1", "微信公众号用户", "1"), ((string)official["IsFirst"], (string)official["Remarks"], (string)official["Company"]));
        var officialAgain = Call("WxGzhLogin", new { Code = "oa" + tag, Company = "1" })["data"];
        Assert.Equal(((long)official["Id"], ""), ((long)officialAgain["Id"], (string)officialAgain["IsFirst"]));
        // A stored openid or mini-program openid sent without a login code signs no one in.
        JsonNode Stored(JsonNode customer) => api.Post("Currency/GetDataList", new { Token = Api.Token(1, 1), bm表名 = "T_BD_CUSTOMER", fhdtj返回的条件 = $" and FID={customer["Id"]}" })["data"][0];
        // Sending a stored openid or APPOPENID instead of a login code gives code 1.
        Assert.Equal(1, (int)Call("WxGzhLogin", new { Company = "1", openid = (string)Stored(official)["FOPENID"] })["code"]);
        Assert.Equal(1, (int)Call("WxGzhLogin", new { Company = "1", type = "小程序", APPOPENID = (string)Stored(applet)["FAPPOPENID"] })["code"]);

        var pc = Call("WxPcLogin", new { Code = "pc" + tag, Company = "1" });
        Assert.Equal("微信扫码用户", (string)pc["data"]["Remarks"]);
        Assert.Equal((long)pc["data"]["Id"], (long)Call("WxPcLogin", new { Code = "pc" + tag, Company = "1" })["data"]["Id"]);
        // Four flows with four different codes produce four distinct customer Ids.
        Assert.Equal(4, new[] { applet, login["data"], official, pc["data"] }.Select(c => (long)c["Id"]).Distinct().Count());
    }

    [Fact]
    public void ACustomerBindsTheOfficialAccountAndIsToldWhetherHeFollows()
    {
        string staff = Api.Token(1, 1), number = "WX" + Guid.NewGuid().ToString("N")[..6].ToUpper();
        // The customer is created with an uppercase number, and the bind below sends it lowercased
        // as Email, which still signs in.
        new Kit(api).AddCustomer(number);
        // A new customer's password is 888888; the page sends its MD5.
        var bound = Call("BindWxGzhLogin", new { Email = number.ToLower(), Pwd = Md5("888888"), Company = "1", Code = "bind" + number });
        Assert.Equal("登录授权成功！", (string)bound["msg"]);
        long id = (long)bound["data"]["Id"];
        string token = Uri.EscapeDataString((string)bound["data"]["Token"]);

        // subscribe "0" means the user does not follow the account; the openid returned must equal
        // the FOPENID that the bind stored.
        var follow = Call("CheckIsFollow", new { Token = token, CustomerId = id.ToString() })["data"];
        Assert.Equal("0", (string)follow["subscribe"]);
        Assert.Equal("http://127.0.0.1:8080/oss/gzh_qrcode.png", (string)follow["publicImg"]);
        var stored = api.Post("Currency/GetDataList", new { Token = staff, bm表名 = "T_BD_CUSTOMER", fhdtj返回的条件 = $" and FID={id}" })["data"][0];
        Assert.Equal((string)follow["openid"], (string)stored["FOPENID"]);
        // The same WeChat user signing in through the official account is now that customer.
        Assert.Equal(id, (long)Call("WxGzhLogin", new { Code = "bind" + number, Company = "1" })["data"]["Id"]);
    }

    [Theory]
    [InlineData("WxLogin", """{"Code":"071abc","nickName":"Budi","Company":"1","access_token":"0123456789ABCDEF0123456789ABCDEF"}""", "非法请求！")]
    [InlineData("BindWxGzhLogin", """{"Email":"XS0001","Pwd":"E10ADC3949BA59ABBE56E057F20F883E"}""", "登录失败：账号密码不正确！")]
    [InlineData("WxGzhLogin", """{"Company":"1"}""", "登录失败：微信授权登录失败！请重新授权！！")]
    [InlineData("WxGzhLogin", """{"Code":"071abc"}""", "请传入登录的公司！")]
    public void AForgedOrFailedSignInIsRefused(string action, string body, string message)
    {
        // Parsing the raw body lets each case leave fields out; every case expects code 1 with its
        // message.
        var answer = Call(action, JsonNode.Parse(body));
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal(message, (string)answer["msg"]);
    }

    [Fact]
    public void TheJsSdkSignatureIsMadeOverATicket()
    {
        string url = "https://h5.example.id/group?id=" + Guid.NewGuid().ToString("N")[..6];
        var info = Call("GetWXInfo", new { Token = Api.Token(1, 1), tjdsz提交的数组 = new[] { new { Company = "1", url, FGROUPNUMBER = "PT0007", TZ = "Budi", imgUrl = "https://h5.example.id/logo.png" } } })["data"];
        Assert.Equal(("wxlocalgzh", url, "PT0007"), ((string)info["appId"], (string)info["url"], (string)info["FGROUPNUMBER"]));
        // SHA-1 over the signing string with an empty jsapi_ticket, in lowercase hex; paySign must
        // be 40 hex characters and must differ from this, so a non-empty ticket went into it.
        string withoutTicket = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes($"jsapi_ticket=&noncestr={info["nonceStr"]}&timestamp={info["timeStamp"]}&url={url}"))).ToLower();
        Assert.Matches("^[0-9a-f]{40}$", (string)info["paySign"]);
        Assert.NotEqual(withoutTicket, (string)info["paySign"]);
    }

    [Fact]
    public void TheTestActionMakesTheBranchsOfficialAccountCode()
    {
        using var http = new HttpClient();
        // Calls the test action with a plain GET rather than through api.Post, and parses the JSON
        // that it answers.
        var code = JsonNode.Parse(http.GetStringAsync(api.BaseUrl + "api/WxPay/test").Result);
        Assert.Equal(api.BaseUrl + "oss/WxCode_GZH_21_15277.png", (string)code["Url"]);
        // 89504E47 is the start of the PNG file signature, so the served file is a PNG image.
        Assert.Equal("89504E47", Convert.ToHexString(http.GetByteArrayAsync((string)code["Url"]).Result[..4]));
    }
}
