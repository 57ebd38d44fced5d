/*
 * Checks the dialogs that can come up between a good password check and the main window: the user
 * agreement, the balance statement and the forced password change. Each test turns a dialog on
 * through App.Set, and registers a When handler before Start so the handler is ready when the form
 * appears. The handler clicks a button by Post on the form's thread. A refusal or cancel must end
 * the login and give the start window back, which AssertLoginEnded checks.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static SysFrame.Tests.App;

namespace SysFrame.Tests
{
    public class LogonDialogsTests
    {
        /// <summary>No main window, and the start window is given back as after a failed login.</summary>
        private static void AssertLoginEnded(App app)
        {
            // Gives any main window time to open first, so that checking for its absence means
            // something.
            Thread.Sleep(1500);
            Assert.Null(OpenForms().Find(f => f is Frame));
            LoginForm login = Wait<LoginForm>();
            // The start window counts as given back only when input is enabled, the close box
            // shows again and the loading spinner is hidden.
            WaitUntil(() => On(login, () => Get<TextBox>(login, "username").Enabled && Get<Control>(login, "pictureBoxClose").Visible
                && !Get<Control>(login, "loadingCircle1").Visible));
        }

        [Fact]
        public void AgreementIsShownOnceADayAndAgreeingLogsIn()
        {
            using (App app = new App().Set("IsDisplayCommit", "true").Set("FirstLogon", "true").Set("IsDisplayCommitday", ""))
            {
                // Agrees at once whenever the agreement form appears.
                app.When<CommitForm>(f => true, f => Post(f, ((Button)f.Controls.Find("btAgree", false)[0]).PerformClick));
                app.Start();
                LoginAs("1001", "abc12345");
                string today = DateTime.Now.Date.ToShortDateString();
                // Agreeing stores today's short date, both in the in-memory section and in
                // SysFrame.config. The agreement then stays hidden for the rest of the day.
                Assert.Equal(today, Global.Plugins.ConfigurationInfo.getSection("Systems")["IsDisplayCommitday"]);
                XmlDocument config = new XmlDocument();
                config.Load("SysFrame.config");
                Assert.Equal(today, config.SelectSingleNode("//IsDisplayCommitday").InnerText);
            }
        }

        [Fact]
        public void RefusingTheAgreementEndsTheLoginAndAgreeingOnTheNextTryLogsIn()
        {
            int shown = 0;
            using (App app = new App().Set("IsDisplayCommit", "true").Set("FirstLogon", "true").Set("IsDisplayCommitday", ""))
            {
                // Refuses on the first showing and agrees on every later one; shown counts the
                // showings.
                app.When<CommitForm>(f => true, f => { shown++; Post(f, ((Button)f.Controls.Find(shown == 1 ? "btRefuse" : "btAgree", false)[0]).PerformClick); });
                app.Start();
                Login(Wait<LoginForm>(), "1001", "abc12345");
                WaitUntil(() => shown == 1);
                AssertLoginEnded(app);
                // A refusal must leave the stored date empty, so the next login shows the
                // agreement again, which is why shown ends at 2.
                Assert.Equal("", Global.Plugins.ConfigurationInfo.getSection("Systems")["IsDisplayCommitday"]);
                LoginAs("1001", "abc12345");
                Assert.Equal(2, shown);
            }
        }

        [Fact]
        public void StatementShowsTheServersReportAndRefusingEndsTheLogin()
        {
            Uri shown = null;
            using (App app = new App().Set("IsDisplayBalance", "true").Set("CurServer", "0"))
            {
                app.When<BalanceForm>(f => true, f => { shown = f.Url; Post(f, ((Button)f.Controls.Find("btRefuse", false)[0]).PerformClick); });
                app.Start();
                Login(Wait<LoginForm>(), "1001", "abc12345");
                WaitUntil(() => shown != null);
                // CurServer 0 picks the first server, so the statement page comes from its address
                // and port.
                Assert.Equal("http://127.0.0.1:18801/balance.html", shown.ToString());
                AssertLoginEnded(app);
            }
        }

        private static void ChangePassword(App app, string password, string expected)
        {
            // Each call waits for the current password dialog; after a rejected password the
            // dialog is expected to be up again for the next try.
            ChangePW dialog = Wait<ChangePW>();
            // On the login window's thread: Mono keeps one caret for all threads, and another thread's paint crashes on it.
            Assert.Same(On(Wait<LoginForm>(), () => Thread.CurrentThread), On(dialog, () => Thread.CurrentThread));
            On(dialog, () =>
            {
                Get<TextBox>(dialog, "tbOldPassword").Text = "abc12345";
                Get<TextBox>(dialog, "tbNewPassword").Text = password;
                Get<TextBox>(dialog, "tbConfirmPassword").Text = password;
            });
            ClickButton(dialog, "确定");
            app.WaitMessage(expected);
        }

        [Fact]
        public void FirstPasswordMustBeChangedToAStrongOneBeforeTrading()
        {
            using (App app = new App().Set("ForceChangePassword", "true").Start())
            {
                // User 1002 has never changed the initial password, and ForceChangePassword makes
                // the program insist on it.
                Login(Wait<LoginForm>(), "1002", "abc12345");
                app.WaitMessage("您还未修改原始密码");
                // Letters only, digits only and too short are each rejected with their own message
                // before a mixed nine-character password is accepted.
                ChangePassword(app, "abcdefgh", "新密码过于简单");
                ChangePassword(app, "12345678", "新密码过于简单");
                ChangePassword(app, "ab12", "新密码长度不够");
                ChangePassword(app, "abc12345x", "密码修改成功！");
                Frame frame = Wait<Frame>();
                WaitUntil(() => PluginForm(frame, "TMainForm") != null);
                // After the change the ChgPWD flag drops to 0, both in memory and on that trader's
                // User element in TradePlugin.xml.
                Assert.Equal("0", Global.Plugins.SysLogonInfo.ChgPWD);
                XmlDocument config = new XmlDocument();
                config.Load("Plugins/TradePlugin.xml");
                Assert.Equal("0", config.SelectSingleNode("//User[@TraderID='1002']/@ChgPWD").Value);
            }
        }

        [Fact]
        public void WeakPasswordMustBeChangedAndCancellingEndsTheLogin()
        {
            using (App app = new App().Set("IsModifyPassword", "true").Start())
            {
                app.When<ChangePW>(f => true, f => Post(f, ((Button)f.Controls.Find("btCancel", false)[0]).PerformClick));
                // 123456 is too short, so the password warning appears. Cancelling the forced
                // change then logs the user out.
                Login(Wait<LoginForm>(), "1003", "123456");
                app.WaitMessage("对不起您没有修改密码，系统注销");
                Assert.True(app.SawMessage("您的密码长度不够"));
                AssertLoginEnded(app);
            }
        }
    }
}
