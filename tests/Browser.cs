using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// The site as a browser sees it: cookies, a Referer, redirects not followed, and forms posted back
/// with the hidden fields of the last page that had any.
/// </summary>
class Browser
{
    public const string Site = "http://127.0.0.1:8080";
    readonly CookieContainer cookies = new CookieContainer();
    readonly HttpClient client;
    Dictionary<string, string> form = new Dictionary<string, string>();
    public HttpResponseMessage Response;
    public string Html = "";

    public Browser()
    {
        client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Site) };
    }

    public static Browser SignedIn(string user) =>
        new Browser().Get("/Login.aspx").Post("/Login.aspx", "txtUserName", user, "btnSignIn", "Sign in");

    public string SessionId => cookies.GetCookies(new Uri(Site))["ASP.NET_SessionId"]?.Value;

    public string Location => Response.Headers.Location?.ToString();

    public Browser Get(string path, bool referer = true) => Send(new HttpRequestMessage(HttpMethod.Get, path), referer);

    /// <summary>Posts the last page's hidden fields with these name, value pairs.</summary>
    public Browser Post(string path, params string[] fields)
    {
        var values = new Dictionary<string, string>(form);
        for (int i = 0; i < fields.Length; i += 2) values[fields[i]] = fields[i + 1];
        return Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(values) }, true);
    }

    Browser Send(HttpRequestMessage request, bool referer)
    {
        if (referer) request.Headers.Referrer = new Uri(Site + "/Login.aspx");
        Response = client.Send(request);
        Html = Response.Content.ReadAsStringAsync().Result;
        if (Html.Contains("__VIEWSTATE"))
            form = Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        return this;
    }

    /// <summary>The cells of each data row of the table with that id.</summary>
    public List<string[]> Rows(string tableId)
    {
        var table = Regex.Match(Html, "<table[^>]*id=\"" + tableId + "\".*?</table>", RegexOptions.Singleline).Value;
        return Regex.Matches(table, "<tr>(.*?)</tr>", RegexOptions.Singleline)
            .Select(row => Regex.Matches(row.Groups[1].Value, "<td>(.*?)</td>").Select(c => c.Groups[1].Value.Replace("&nbsp;", "")).ToArray())
            .Where(cells => cells.Length > 0).ToList();
    }
}
