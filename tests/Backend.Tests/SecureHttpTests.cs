/*
 * Checks SecureHttpImpl.WebGetMatch, which matches a request url against a template made of
 * literal segments, {name} placeholders and query keys, and returns the filled placeholders in a
 * dictionary. Also checks the HTTP front end, which routes requests by their first path segment to
 * a registered service.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Lannetra.Service.Intranet.SecureHttp;
using Xunit;

namespace Backend.Tests
{
    public class SecureHttpTests
    {
        [Theory]
        [InlineData("/1/companies", "/{token}/companies", true)]
        [InlineData("/1/companies/2", "/{token}/companies", false)]
        [InlineData("//companies", "/{token}/companies", false)]
        [InlineData("/1/Companies", "/{token}/companies", false)]
        public void PathSegmentsMustMatchExactly(string url, string template, bool expected)
        {
            // Matching is case-sensitive, needs the same number of segments, and an empty segment
            // does not fill {token}.
            Assert.Equal(expected, SecureHttpImpl.WebGetMatch(url, template, out _));
        }

        [Theory]
        [InlineData("/f/p?format=text&contents=x", true)]
        [InlineData("/f/p?contents=x", false)]
        [InlineData("/f/p?contents=&format=text", false)]
        public void QueryKeysMustBeExactlyTheTemplatesInAnyOrder(string url, bool expected)
        {
            // Every query key of the template must be present with a non-empty value; the order of
            // the keys in the url does not matter.
            Assert.Equal(expected, SecureHttpImpl.WebGetMatch(url, "/f/{path}?contents={contents}&format={format}", out _));
        }

        [Fact]
        public void LiteralQueryValueMustBeEqualAndValuesAreDecoded()
        {
            // A template value without braces is a literal, so delete=false does not match
            // delete=true.
            Assert.False(SecureHttpImpl.WebGetMatch("/t/inbox/x?delete=false", "/{token}/inbox/{itemId}?delete=true", out _));
            // Values are decoded only after the url is split, so %2F stays inside token as "t/1",
            // and %26 and %3D in a query value do not split it.
            Assert.True(SecureHttpImpl.WebGetMatch("/t%2F1/inbox/a%20b?delete=true", "/{token}/inbox/{itemId}?delete=true", out Dictionary<string, string> parameters));
            Assert.Equal("t/1", parameters["token"]);
            Assert.Equal("a b", parameters["itemId"]);
            Assert.True(SecureHttpImpl.WebGetMatch("/login/anna?password=a%26b%3Dc", "/login/{user}?password={password}", out parameters));
            Assert.Equal("a&b=c", parameters["password"]);
        }

        [Fact]
        public void FrontEndAnswersServiceUrlsAndUnknownOnesWith404()
        {
            // The service registered as "fehlzeiten" answers below that first segment; the
            // listener is stopped in finally so that the port is freed even when an assert fails.
            SecureHttpServer.Register("fehlzeiten", TestBackend.Absence);
            var listener = SecureHttpServer.Start("http://localhost:9100/");
            try
            {
                using (var client = new HttpClient())
                {
                    HttpResponseMessage health = client.GetAsync("http://localhost:9100/fehlzeiten/healthcheck").Result;
                    Assert.Equal(HttpStatusCode.OK, health.StatusCode);
                    // The healthcheck answer reports Version 6; an unknown url within the service
                    // and an unknown service name both give 404.
                    Assert.Contains("\"Version\":6", health.Content.ReadAsStringAsync().Result);
                    Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("http://localhost:9100/fehlzeiten/no/such/url").Result.StatusCode);
                    Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("http://localhost:9100/unknown/healthcheck").Result.StatusCode);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
