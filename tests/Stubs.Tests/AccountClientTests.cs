using CloudManagerment;
using CloudManagerment.Model;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Stubs.Tests
{
    public class AccountClientTests
    {
        [Fact]
        public void SignsInAtTheServiceUrlAndKeepsTheServiceErrorOnFailure()
        {
            using (LocalServer server = new LocalServer(context =>
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string answer;
                if (body.Contains("\"password\":\"right\""))
                {
                    answer = "{\"data\":{\"token\":\"tk\",\"email\":\"a@b.c\",\"nickname\":\"Ann\",\"is_active\":true}}";
                }
                else
                {
                    context.Response.StatusCode = 402;
                    answer = "{\"message\":\"licence expired\"}";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }))
            {
                CloudManager.ServiceUrl = server.Url.TrimEnd('/');
                UMSConfigMamager.GetInstance().ConfigPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "user.json");

                Assert.True(CloudManager.Login("a@b.c", "right", false));
                Assert.Equal("Ann", CloudManager.UserRealInfo.LoginInfo.nickname);
                Assert.Equal("tk", UMSConfigMamager.GetInstance().ReadUserInfo().LoginInfo.token);

                Assert.False(CloudManager.Login("a@b.c", "wrong", false));
                Assert.Equal("PaymentRequired", CloudManager.LastErrorCode);
                Assert.Equal("licence expired", CloudManager.LastErrors);
            }
        }
    }
}
