/*
 * Drives the WxPay controller: WeChat orders and the signatures they return, the scan and
 * official-account top-ups that leave receipt rows, and the callback that settles those receipts
 * and a waybill's fee. Call posts JSON through Api; a shared HttpClient reaches the routes that
 * are GETs or take a raw callback body. Signatures are recomputed here with the merchant key read
 * from the service's own Web.config, so the server's signing is checked against the settings it
 * runs with.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Xunit;

namespace Backend.Tests;

// Payments: WxPay/WxPayment GetPrePayUrl GetPayUrl getPayResult WxPayAppPayPublic WxPayScan AliPayScan WxPayCallback requestEncryptByAES
[Collection("api")]
public class PaymentTests(Api api)
{
    // The pay services are the HTTP stand-in, which never reports an order as paid.
    static readonly HttpClient http = new HttpClient();
    /// <summary>
    /// Loads appSettings as key and value pairs; WxPayKey, WxAppID and WxGzhAppID are read from it,
    /// and ToDictionary throws on a repeated key, which would fail the whole class at setup.
    /// </summary>
    static readonly Dictionary<string, string> settings = XDocument.Load(Path.Combine(Api.Root, "MIROVIA.Services.YN.WebApi/Web.config"))
        .Descendants("appSettings").Elements("add").ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));

    JsonNode Call(string action, object body) => api.Post("WxPay/" + action, body);

    /// <summary>WeChat pay's MD5 signature over the fields in name order, with the merchant key.</summary>
    static string Sign(params (string key, string value)[] fields) =>
        Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(string.Join("&", fields.OrderBy(f => f.key, StringComparer.Ordinal).Select(f => f.key + "=" + f.value)) + "&key=" + settings["WxPayKey"])));

    [Fact]
    public void WeChatPayOrdersAreSignedAndStayUnpaid()
    {
        // A random six-digit product id keeps orders of different runs apart; every trade number
        // returned below starts with it.
        string product = Random.Shared.Next(100000, 1000000).ToString();
        var order = Call("WxPayment", new { product_id = product, total_fee = 12.34, openId = "oMiniProgramUser" + product });
        Assert.Equal("付款链接生成成功！", (string)order["msg"]);
        var pay = order["data"];
        // The returned product_id only starts with the one sent, so the server lengthens it, and
        // that longer value is the trade number queried next.
        Assert.StartsWith(product, (string)pay["product_id"]);
        Assert.StartsWith("prepay_id=", (string)pay["package"]);
        // What the mini-program hands to wx.requestPayment: signed again with the applet's id.
        Assert.Equal(Sign(("appId", settings["WxAppID"]), ("nonceStr", (string)pay["nonceStr"]), ("package", (string)pay["package"]), ("signType", "MD5"), ("timeStamp", (string)pay["timeStamp"])), (string)pay["paySign"]);

        // The query uses the returned, longer product_id, not the six-digit one.
        var result = Call("getPayResult", new { out_trade_no = (string)pay["product_id"] });
        Assert.Equal(((string)pay["product_id"], "NOTPAY"), ((string)result["data"]["out_trade_no"], (string)result["data"]["trade_state"]));

        // GetPrePayUrl answers with a JSON string, so the body is deserialized once to remove the
        // quotes before the scheme is checked.
        string url = JsonSerializer.Deserialize<string>(http.GetStringAsync($"{api.BaseUrl}api/WxPay/GetPrePayUrl?productId={product}").Result);
        Assert.StartsWith("weixin://wxpay/bizpayurl?", url);
        // Split with a limit of 2 keeps any '=' inside a value; the dictionary holds every
        // parameter of the link, sign included.
        var query = url.Split('?')[1].Split('&').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
        Assert.Equal((product, settings["WxGzhAppID"]), (query["product_id"], query["appid"]));
        // The sign is checked by re-signing every other parameter; Sign sorts them by name with
        // ordinal comparison, so the order in the link does not matter.
        Assert.Equal(Sign(query.Where(p => p.Key != "sign").Select(p => (p.Key, p.Value)).ToArray()), query["sign"]);

        // GetPayUrl is a GET by Web API's naming rule; its model comes in the body.
        var get = new HttpRequestMessage(HttpMethod.Get, api.BaseUrl + "api/WxPay/GetPayUrl") { Content = new StringContent(JsonSerializer.Serialize(new { product_id = product, total_fee = 1234, trade_type = "NATIVE" }), Encoding.UTF8, "application/json") };
        // This answer is the bare payment object with code_url and out_trade_no at its top, not
        // wrapped in code, msg and data like the Call results.
        var scan = JsonNode.Parse(http.SendAsync(get).Result.Content.ReadAsStringAsync().Result);
        Assert.StartsWith("weixin://wxpay/bizpayurl?pr=", (string)scan["code_url"]);
        Assert.StartsWith(product, (string)scan["out_trade_no"]);
    }

    [Fact]
    public void HlbPaymentsLeaveReceiptsThatTheCallbackSettles()
    {
        string staff = Api.Token(1, 1);
        // A fresh random code logs a customer in through the official-account login and gives its
        // Id and Token; the top-ups and the receipt query use that Id, so they see only this
        // test's receipts.
        var customer = Call("WxGzhLogin", new { Code = "pay" + Guid.NewGuid().ToString("N")[..6], Company = "1" })["data"];
        long id = (long)customer["Id"];
        // A balance top-up ("CZ") of 120.50 by WeChat scan, 80 by Alipay scan and 50 in the official account.
        var wechat = Call("WxPayScan", new { Token = staff, product_id = "CZ", total_fee = 120.5, CompanyId = 1, CustomerId = id, CurrencyId = 1, SourceAmount = 120.5 });
        Assert.Equal("合利宝微信扫码支付订单生成成功！", (string)wechat["msg"]);
        Assert.False(string.IsNullOrEmpty((string)wechat["data"]["qrCode"]));
        Assert.Equal(0, (int)Call("AliPayScan", new { Token = staff, product_id = "CZ", total_fee = 80, CompanyId = 1, CustomerId = id, CurrencyId = 1, SourceAmount = 80 })["code"]);
        // The official-account top-up takes the customer's own token, URL-escaped as
        // Kit.CustomerToken does; the last test shows that a staff token is refused here.
        var inApp = Call("WxPayAppPayPublic", new { Token = Uri.EscapeDataString((string)customer["Token"]), product_id = "CZ", total_fee = 50, CompanyId = 1, CurrencyId = 1, SourceAmount = 50, PayType = "Recharge" });
        Assert.Equal("合利宝公众号支付订单生成成功！", (string)inApp["msg"]);
        Assert.Equal("wxlocalgzh", (string)inApp["data"]["appId"]);
        Assert.StartsWith("prepay_id=", (string)inApp["data"]["package"]);

        // sidx = Id sorts the receipts by id, so they come back in the order the three top-ups
        // were made, which every index read below relies on.
        JsonArray Receipts() => api.Post("Currency/GetDataList", new { Token = staff, bm表名 = "V_AR_Receipt", fhdtj返回的条件 = $" and CustomerId={id}", sidx = "Id" })["data"].AsArray();
        var receipts = Receipts();
        Assert.Equal(new[] { "WXPAYSCAN", "ALIPAYSCAN", "WXPAYOA" }, receipts.Select(r => (string)r["PayType"]));
        Assert.Equal(new[] { 120.5m, 80m, 50m }, receipts.Select(r => (decimal)r["Amount"]));
        Assert.Equal((string)wechat["data"]["serialNumber"], (string)receipts[0]["SerialNumber"]);
        // AuditStatus may be absent or null, hence the null-conditional ToString; no receipt is
        // audited before a callback.
        Assert.All(receipts, r => Assert.NotEqual("1", r["AuditStatus"]?.ToString()));

        // HLB calls back: the WeChat scan payment failed, the Alipay one succeeded and is audited by the system.
        string finished = DateTime.Now.ToString("yyyyMMddHHmmss");
        // requestEncryptByAES, called with a staff token, builds the callback body for the given
        // order fields; it is then posted raw to WxPayCallback, and the plain-text answer is
        // returned.
        string Callback(string productCode, string orderNo, string status, decimal amount, string serialNumber)
        {
            var callback = Call("requestEncryptByAES", new { Token = staff, productCode, orderNo, orderStatus = status, orderAmount = amount, finishDate = finished, serialNumber })["data"];
            var answer = http.PostAsync(api.BaseUrl + "api/WxPay/WxPayCallback", new StringContent(callback.ToJsonString(), Encoding.UTF8, "application/json")).Result;
            return answer.Content.ReadAsStringAsync().Result;
        }
        // Callback content is made for staff only; without a token none is made.
        Assert.Equal(1, (int)Call("requestEncryptByAES", new { productCode = "WXPAYOA", orderNo = "CZ_" + finished, orderStatus = "SUCCESS", orderAmount = 80, finishDate = finished, serialNumber = "HLB" + finished })["code"]);
        // The failed payment answers Fail, and the receipt found by its serial number stays
        // unaudited (AuditStatus 0) and gets a failure remark.
        Assert.Equal("Fail", Callback("WXPAYSCAN", "CZ_" + finished, "FAIL", 0, (string)receipts[0]["SerialNumber"]));
        // The Alipay receipt is matched by its own serial number; the order number is the same for
        // both calls, so the serial number is what picks the receipt.
        Assert.Equal("SUCCESS", Callback("ALIPAYSCAN", "CZ_" + finished, "SUCCESS", 80, (string)receipts[1]["SerialNumber"]));
        var noted = Receipts();
        Assert.StartsWith($"(充值结果：失败,完成时间{finished},平台状态码 FAIL) ", (string)noted[0]["Remarks"]);
        Assert.Equal(("0", "1"), (noted[0]["AuditStatus"]?.ToString(), noted[1]["AuditStatus"]?.ToString()));
        Assert.StartsWith($"(充值结果：成功,完成时间 {finished},系统审核) ", (string)noted[1]["Remarks"]);

        // A waybill paid in the official account (order "<waybill id>_<time>"): its fee row is paid at the finish time.
        var kit = new Kit(api);
        // The waybill is added for the logged-in customer, and its id, joined to the finish time
        // by an underscore, becomes the order number of the callback two lines down.
        long bill = kit.AddWayBill(1, new { CustomerId = id });
        Assert.Equal("SUCCESS", Callback("WXPAYOA", $"{bill}_{finished}", "SUCCESS", 0, "HLB" + finished));
        // The fee row is looked up by the waybill's number in Marks, and the first row is taken.
        var fee = api.Post("WayBill/QueryWayBillProfit", new { kit.Token, Marks = kit.Number(1) })["data"][0];
        Assert.Equal("已付款", (string)fee["PaymentStatus"]);
    }

    [Fact]
    public void AnHlbOrderNeedsItsPayerAndTheReceiptsFields()
    {
        // A staff token on the customer's payment route fails identification.
        var staffInApp = Call("WxPayAppPayPublic", new { Token = Api.Token(1, 1), product_id = "CZ", total_fee = 50, CompanyId = 1, CurrencyId = 1, SourceAmount = 50, PayType = "Recharge" });
        Assert.Equal("身份识别错误，请重新登录！", (string)staffInApp["msg"]);
        // CurrencyId is left out, and the receipt insert reports this as a parameter error with
        // code 1.
        var noCurrency = Call("WxPayScan", new { Token = Api.Token(1, 1), product_id = "CZ", total_fee = 20, CompanyId = 1, CustomerId = 1, SourceAmount = 20 });
        Assert.Equal(1, (int)noCurrency["code"]);
        Assert.StartsWith("插入充值记录时检测到参数异常", (string)noCurrency["msg"]);
    }
}
