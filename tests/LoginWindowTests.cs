using System.Windows.Forms;
using Xunit;
using static SysFrame.Tests.App;

namespace SysFrame.Tests
{
    public class LoginWindowTests
    {
        [Fact]
        public void StartOpensLoginWithCaptchaAndTheTradeServers()
        {
            using (App app = new App().Start())
            {
                LoginForm login = Wait<LoginForm>();
                WaitUntil(() => On(login, () => Get<ListBox>(login, "listBoxServerSpeed").Items.Count == 2 && !Get<ListBox>(login, "listBoxServerSpeed").Items[0].ToString().Contains("测速中")));
                On(login, () =>
                {
                    Assert.NotNull(Get<PictureBox>(login, "pbVerifyCode").Image);
                    Assert.Matches("^[0-9]{4}$", Get<string>(login, "randomCode"));
                    ListBox servers = Get<ListBox>(login, "listBoxServerSpeed");
                    Assert.Contains("电信主站", servers.Items[0].ToString());
                    Assert.Contains("联通主站", servers.Items[1].ToString());
                    Assert.Equal("登录", Get<Button>(login, "buttonLogin").Text);
                });
            }
        }
    }
}
