using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MIROVIA.Services.YN.WebApi
{
    /// <summary>
    /// Mono's HttpUtility.UrlDecode(string, Encoding), which the actions that read the raw body call
    /// (HttpContext.Current.Server.UrlDecode), turns each character from U+0080 to U+00FF into one
    /// byte and decodes the bytes as UTF-8, so a "¥" comes out as U+FFFD (.NET Framework keeps it).
    /// A JSON body's characters in that range go on as JSON escapes (\u00A5): the same text to every
    /// JSON reader, and UrlDecode leaves them as they are.
    /// </summary>
    public class JsonBodyEscapeHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Content != null && request.Content.Headers.ContentType != null && request.Content.Headers.ContentType.MediaType == "application/json")
            {
                string body = await request.Content.ReadAsStringAsync();
                if (Regex.IsMatch(body, "[\u0080-\u00FF]"))
                    request.Content = new StringContent(Regex.Replace(body, "[\u0080-\u00FF]", m => string.Format("\\u{0:X4}", (int)m.Value[0])), Encoding.UTF8, "application/json");
            }
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
