/*
 * Exercises the login window end to end through the App harness, which starts the program, waits
 * for its forms and runs actions on their UI threads with On. Most tests start a fresh App, wait
 * for the LoginForm, fill its private controls by name through Get, click, and then check the
 * message the program shows through WaitMessage. Others check the captcha, the server speed test,
 * the remembered user name, the proxy dialog, and logging in from two DES-encrypted command-line
 * arguments. The last test checks EncryptDESString on its own, with no window.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Org.Mentalis.Network.ProxySocket;
using SysFrame.util;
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
                // The speed test fills the server list in the background, so the checks wait until
                // the first entry no longer shows its in-progress text before they read it.
                WaitUntil(() => On(login, () => !Get<ListBox>(login, "listBoxServerSpeed").Items[0].ToString().Contains("测速中")));
                On(login, () =>
                {
                    Assert.NotNull(Get<PictureBox>(login, "pbVerifyCode").Image);
                    // The captcha is kept as a string field, and it must be exactly four digits.
                    Assert.Matches("^[0-9]{4}$", Get<string>(login, "randomCode"));
                    ListBox servers = Get<ListBox>(login, "listBoxServerSpeed");
                    Assert.Equal(3, servers.Items.Count);
                    Assert.Contains("电信主站", servers.Items[0].ToString());
                    Assert.Contains("联通备用", servers.Items[2].ToString());
                    Assert.Equal("登录", Get<Button>(login, "buttonLogin").Text);
                });
            }
        }

        /// <summary>
        /// Fills user, password and captcha on the form's thread and then clicks. A null code means
        /// "type the right captcha", so only the field under test is wrong. The call then blocks
        /// until the expected message box text appears.
        /// </summary>
        private static void TryLogin(App app, LoginForm login, string user, string password, string code, string expected)
        {
            On(login, () =>
            {
                Get<TextBox>(login, "username").Text = user;
                Get<TextBox>(login, "password").Text = password;
                // Reading randomCode here, just before the click, matters because the captcha
                // changes after each failed try.
                Get<TextBox>(login, "tbVerifyCode").Text = code ?? Get<string>(login, "randomCode");
            });
            Click(Get<Button>(login, "buttonLogin"));
            app.WaitMessage(expected);
        }

        [Fact]
        public void LoginTellsWhatIsMissingOrWrongAndGivesTheFieldsBack()
        {
            using (App app = new App().Start())
            {
                LoginForm login = Wait<LoginForm>();
                // The checks run in the order the form validates: user name, then password, then
                // captcha. Each call leaves only one field wrong.
                TryLogin(app, login, "", "abc12345", null, "请输入用户名！");
                TryLogin(app, login, "1001", "", null, "请输入密码！");
                TryLogin(app, login, "1001", "abc12345", "", "请输入验证码！");
                string code = Get<string>(login, "randomCode");
                // Picks a code that is sure to differ from the real one: if the captcha happens to
                // be 0000 it sends 1111, otherwise 0000.
                TryLogin(app, login, "1001", "abc12345", code == "0000" ? "1111" : "0000", "验证码错误,请重新输入.");
                // A wrong captcha clears only the captcha box; the user name and password typed
                // before stay as they were.
                WaitUntil(() => On(login, () => Get<TextBox>(login, "tbVerifyCode").Text == ""));

                // While the login runs, its button stays disabled.
                bool enabledWhileRunning = On(login, () =>
                {
                    Get<TextBox>(login, "password").Text = "wrong";
                    Get<TextBox>(login, "tbVerifyCode").Text = Get<string>(login, "randomCode");
                    // PerformClick and the Enabled read run in the same UI-thread call. The button
                    // state is therefore caught right after the click started the login and before
                    // any result came back.
                    Get<Button>(login, "buttonLogin").PerformClick();
                    return Get<Button>(login, "buttonLogin").Enabled;
                });
                app.WaitMessage("登录失败！交易密码输入有误！");
                Assert.False(enabledWhileRunning);
                // A wrong password clears and re-enables the password box but keeps the user name,
                // which the next assert checks.
                WaitUntil(() => On(login, () => Get<TextBox>(login, "password").Text == "" && Get<TextBox>(login, "password").Enabled));
                Assert.Equal("1001", On(login, () => Get<TextBox>(login, "username").Text));

                TryLogin(app, login, "9999", "abc12345", null, "登录失败！交易代码不存在！");
                // An unknown trader code clears the user name instead, and no Frame may have
                // opened after any of these failures.
                WaitUntil(() => On(login, () => Get<TextBox>(login, "username").Text == "" && Get<TextBox>(login, "username").Enabled));
                Assert.Null(OpenForms().Find(f => f is Frame));
            }
        }

        [Fact]
        public void GoodLoginOpensTheMainWindowWithTreeTradeFormAndLastLogin()
        {
            using (App app = new App().Start())
            {
                // LoginAs goes through the whole login and returns the main Frame once it is up.
                Frame frame = LoginAs("1001", "abc12345");
                foreach (string name in new[] { "timebargin", "hq", "message", "serverSet", "logout", "chgPwd", "ChangeSysFrame" })
                    Assert.NotNull(Node(frame, name));
                Assert.Equal("1001欢迎您", On(frame, () => Node(frame, "userFunction").Text));
                Assert.Equal("银行转账", On(frame, () => Node(frame, "bank").Text));
                // The agency node is left out of the tree for this user.
                Assert.Null(Node(frame, "agency"));
                Control progress = On(frame, () => Get<Control>(frame, "ProgressCtrl").Controls[1]);
                On(frame, () =>
                {
                    Assert.Equal("加载完成", progress.Text);
                    // The progress label must be tall enough to show its text in full.
                    Assert.True(progress.Height >= progress.PreferredSize.Height);
                });
                // A taskbar popup appears after login. The test waits up to 10000 ms for it to
                // dispose itself, so no stray window outlives the App.
                ToolsLibrary.Notifier.TaskbarNotifier popup = Wait<ToolsLibrary.Notifier.TaskbarNotifier>();
                Assert.Equal("127.0.0.1", Global.Plugins.SysLogonInfo.LastIP);
                // The login result is also written to the log file named by the logger.
                Assert.Contains("登录返回信息：True", File.ReadAllText(MELNOTOR.Log.Logger.FileName));
                WaitUntil(() => popup.IsDisposed, 10000);
            }
        }

        [Fact]
        public void UserNameIsRememberedEncodedAndProtected()
        {
            using (App app = new App().Start())
            {
                LoginForm login = Wait<LoginForm>();
                On(login, () =>
                {
                    Get<TextBox>(login, "username").Text = "1001";
                    Get<CheckBox>(login, "userProtect").Checked = true;
                    Assert.Equal('#', Get<TextBox>(login, "username").PasswordChar);
                });
                // The file holds two booleans followed by a length-prefixed string, all read with
                // big-endian UTF-16. Here both flags are true and the string holds the encoded
                // name, not "1001".
                using (BinaryReader reader = new BinaryReader(File.OpenRead("user.memory"), Encoding.BigEndianUnicode))
                {
                    Assert.True(reader.ReadBoolean());
                    Assert.True(reader.ReadBoolean());
                    Assert.Equal("=:87", reader.ReadString());
                }
                // Restarts twice within the same App. The name and the protect flag must come back
                // from the file each time, and the name must still be masked with '#'.
                for (int start = 0; start < 2; start++)
                {
                    app.Start();
                    login = Wait<LoginForm>();
                    On(login, () =>
                    {
                        Assert.Equal("1001", Get<TextBox>(login, "username").Text);
                        Assert.True(Get<CheckBox>(login, "userProtect").Checked);
                        Assert.Equal('#', Get<TextBox>(login, "username").PasswordChar);
                    });
                }
            }
        }

        [Fact]
        public void EncodeShiftsEachCharacterByTwelveLessTwicePositionAndDecodeUndoesIt()
        {
            using (App app = new App().Start())
            {
                LoginForm login = Wait<LoginForm>();
                // Worked example for "1001": '1' (49) + 12 = 61 '='; '0' (48) + 12 − 2 = 58 ':';
                // '0' + 12 − 4 = 56 '8'; '1' + 12 − 6 = 55 '7'.
                Assert.Equal("=:87", login.encode("1001"));
                // Decoding must undo encoding for non-ASCII characters too.
                Assert.Equal("用户1001", login.decode(login.encode("用户1001")));
            }
        }

        [Fact]
        public void ClickingTheCaptchaDrawsANewOne()
        {
            using (App app = new App().Start())
            {
                LoginForm login = Wait<LoginForm>();
                PictureBox picture = Get<PictureBox>(login, "pbVerifyCode");
                System.Drawing.Image before = On(login, () => picture.Image);
                // Raises the picture box's click through its protected OnClick, as a user click
                // would.
                On(login, () => Call(picture, "OnClick", System.EventArgs.Empty));
                // A new Image object must be drawn, not the old one changed in place.
                Assert.NotSame(before, On(login, () => picture.Image));
                Assert.Matches("^[0-9]{4}$", Get<string>(login, "randomCode"));
            }
        }

        [Fact]
        public void SpeedTestRatesServersAndTheChosenOneIsWrittenBack()
        {
            // Something must listen on 18801, the Trade plugin's configured port, so that the
            // first server counts as reachable. ReuseAddress lets the port be bound again soon
            // after an earlier run.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 18801);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            try
            {
                using (App app = new App().Set("CurServer", "0").Start())
                {
                    LoginForm login = Wait<LoginForm>();
                    ListBox servers = Get<ListBox>(login, "listBoxServerSpeed");
                    // Waits on the third entry because the list is rated in order, so every line
                    // is done once the last one is.
                    WaitUntil(() => On(login, () => !servers.Items[2].ToString().Contains("测速中")));
                    On(login, () =>
                    {
                        Assert.Matches("电信主站 +[0-9]+ms +快", servers.Items[0].ToString());
                        Assert.Matches("联通主站 +N/A +无法连接", servers.Items[1].ToString());
                        Assert.Equal(0, servers.SelectedIndex);
                        // Choosing the third entry before login must be written back to both
                        // config files and must change the Trade plugin's port to 18803.
                        servers.SelectedIndex = 2;
                    });
                    Frame frame = LoginAs("1001", "abc12345");
                    XmlDocument system = new XmlDocument();
                    system.Load("SysFrame.config");
                    Assert.Equal("1", system.SelectSingleNode("//CurServer").InnerText);
                    XmlDocument plugin = new XmlDocument();
                    plugin.Load("Plugins/TradePlugin.xml");
                    Assert.Equal("1", plugin.SelectSingleNode("//CurNetcomServer").InnerText);
                    Assert.Equal(18803, Global.Plugins.AvailablePlugins.Find("Trade").Instance.Port);
                }
            }
            finally
            {
                // The listener is stopped in finally so the port is freed even when an assert
                // fails.
                listener.Stop();
            }
        }

        [Fact]
        public void ProxyDialogKeepsWhatWasSaved()
        {
            using (App app = new App().Start())
            {
                LoginForm login = Wait<LoginForm>();
                Click(Get<Button>(login, "btSetNetWork"));
                SetProxyServer dialog = Wait<SetProxyServer>();
                On(dialog, () =>
                {
                    ((ComboBox)dialog.Controls[5]).SelectedItem = "SOCKS5";
                    dialog.Controls.Find("Address", false)[0].Text = "127.0.0.1";
                    dialog.Controls.Find("Port", false)[0].Text = "1080";
                });
                // Confirming must save the proxy type and port. Reopening the dialog must load
                // them again rather than show the defaults.
                ClickButton(dialog, "确定");
                // The dialog may be hidden rather than disposed, so either counts as closed.
                WaitUntil(() => dialog.IsDisposed || !dialog.Visible);
                Click(Get<Button>(login, "btSetNetWork"));
                // Waits for a dialog other than the first one, so the checks read a freshly loaded
                // instance.
                dialog = Wait<SetProxyServer>(d => d != dialog);
                On(dialog, () =>
                {
                    // The proxy type combo box has no name here, so it is reached by its index in
                    // the control list.
                    Assert.Equal("SOCKS5", dialog.Controls[5].Text);
                    Assert.Equal("1080", dialog.Controls.Find("Port", false)[0].Text);
                });
                ClickButton(dialog, "取消");
            }
        }

        [Fact]
        public void TwoEncryptedArgumentsLogInWithoutTyping()
        {
            // The first argument is the user name encrypted with one key and the second is the
            // password encrypted with the other; login then runs with no typing.
            using (App app = new App().Set("IsModifyPassword", "true").Start(EncryptDESString.EncryptDES("1001", "encodeid"), EncryptDESString.EncryptDES("abc12345", "encodepw")))
            {
                Frame frame = Wait<Frame>();
                WaitUntil(() => PluginForm(frame, "TMainForm") != null);
                Assert.True(frame.isLogin);
                Assert.Equal("1001", Global.Plugins.SysLogonInfo.TraderID);
                // The login window stays open but hidden once the main window is up.
                Assert.False(On(frame, () => OpenForms().Find(f => f is LoginForm).Visible));
                // Password checking is on here, but abc12345 must not trigger any password
                // warning.
                Assert.False(app.SawMessage("您的密码"));
            }
        }

        [Fact]
        public void DesRoundTripsWithItsKeyAndGivesTheInputBackWithAnother()
        {
            string cipher = EncryptDESString.EncryptDES("abc12345", "encodepw");
            Assert.NotEqual("abc12345", cipher);
            Assert.Equal("abc12345", EncryptDESString.DecryptDES(cipher, "encodepw"));
            // Decrypting with the wrong key gives back the cipher text unchanged instead of
            // throwing.
            Assert.Equal(cipher, EncryptDESString.DecryptDES(cipher, "encodeid"));
        }
    }
}
