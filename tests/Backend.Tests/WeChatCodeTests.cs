/*
 * Checks that the applet and official-account code actions each answer with a served image link
 * named after the customer, and that both links download as PNG images.
 */
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// WeChat codes: WxPay/CreateWxCode CreateWxCode_GZH
[Collection("api")]
public class WeChatCodeTests(Api api)
{
    [Fact]
    public void ACustomersCodesAreImagesBehindLinksThatOpen()
    {
        // One client fetches both links and is disposed when the test ends.
        using var http = new HttpClient();
        // The customer whose invitation codes are made: one who came in through the official account.
        long customer = (long)api.Post("WxPay/WxGzhLogin", new { Code = "qr" + Guid.NewGuid().ToString("N")[..6], Company = "1" })["data"]["Id"];

        var applet = api.Post("WxPay/CreateWxCode", new { CustomerId = customer.ToString(), CompanyId = "1" });
        Assert.Equal("小程序链接生成成功！", (string)applet["msg"]);
        Assert.Equal($"{api.BaseUrl}oss/WxCode_{customer}.png", (string)applet["data"]["Url"]);
        var official = api.Post("WxPay/CreateWxCode_GZH", new { CustomerId = customer.ToString(), CompanyId = "1" });
        Assert.Equal("公众号链接生成成功！", (string)official["msg"]);
        // The official-account file name adds GZH_ and the company id 1 before the customer id.
        Assert.Equal($"{api.BaseUrl}oss/WxCode_GZH_1_{customer}.png", (string)official["data"]["Url"]);

        foreach (var link in new[] { (string)applet["data"]["Url"], (string)official["data"]["Url"] })
        {
            var image = http.GetAsync(link).Result;
            Assert.True(image.IsSuccessStatusCode, link);
            // 89504E47 is the hex of the first four bytes of the PNG signature, so the body must
            // start as a PNG file.
            Assert.Equal("89504E47", Convert.ToHexString(image.Content.ReadAsByteArrayAsync().Result[..4]));
        }
    }
}
