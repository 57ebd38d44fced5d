using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SysFrame;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SysFrame.Tests
{
    /// <summary>
    /// The program started as Program.Main starts it, on its own UI thread, from the output folder.
    /// A watcher answers the dialogs it opens: message boxes by their text (OK unless a rule says
    /// otherwise, each text kept in Messages), other forms by the rules a test gives.
    /// </summary>
    public sealed class App : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        public readonly List<string> Messages = new List<string>();
        private readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> rules = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly Dictionary<string, string> savedFiles = new Dictionary<string, string>();
        private readonly Dictionary<string, string> savedSystems = new Dictionary<string, string>();
        private Thread watcher;
        private volatile bool running = true;

        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Exceptions that reached the UI thread's message loop; Dispose fails the test on one.</summary>
        private static readonly List<Exception> errors = new List<Exception>();

        static App()
        {
            Application.ThreadException += (sender, e) => { lock (errors) errors.Add(e.Exception); };
        }

        public App()
        {
            Environment.CurrentDirectory = Folder;
            foreach (string file in new[] { "SysFrame.config", "Plugins/TradePlugin.xml", "user.memory", "proxy.xml", "CustomProperties.xml", "agencyUser.memory" })
                savedFiles[file] = File.Exists(Path.Combine(Folder, file)) ? File.ReadAllText(Path.Combine(Folder, file)) : null;
            Answer("确定要退出程序吗", DialogResult.OK);
        }

        /// <summary>Sets a key of the Systems section for this run; Dispose puts the old value back.</summary>
        public App Set(string key, string value)
        {
            Hashtable systems = Global.Plugins.ConfigurationInfo.getSection("Systems");
            if (!savedSystems.ContainsKey(key))
                savedSystems[key] = (string)systems[key];
            Global.Plugins.ConfigurationInfo.updateValue("Systems", key, value);
            return this;
        }

        /// <summary>
        /// Mono's WinForms posts BackgroundWorker and SynchronizationContext work to the first thread
        /// that made a control, so every run of the program shares one UI thread.
        /// </summary>
        private static readonly BlockingCollection<string[]> starts = new BlockingCollection<string[]>();
        private static readonly AutoResetEvent ended = new AutoResetEvent(false);
        private static Thread ui;
        private static volatile int runs;
        private bool started;

        public App Start(params string[] args)
        {
            Stop();
            if (ui == null)
            {
                ui = new Thread(() =>
                {
                    foreach (string[] startArgs in starts.GetConsumingEnumerable())
                    {
                        runs++;
                        try { typeof(Global).Assembly.GetType("SysFrame.Program").GetMethod("Main", Any).Invoke(null, new object[] { startArgs }); }
                        catch (Exception e) { lock (errors) errors.Add(e); }
                        ended.Set();
                    }
                }) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
            }
            starts.Add(args);
            started = true;
            if (watcher == null)
            {
                watcher = new Thread(Watch) { IsBackground = true };
                watcher.Start();
            }
            return this;
        }

        /// <summary>Ends the program as its user does (closing the main window, else every window) and waits for it.</summary>
        public void Stop()
        {
            if (!started)
                return;
            started = false;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                // Exit inside a modal loop would only end that loop: dialogs left open are cancelled first.
                foreach (Form dialog in OpenForms().FindAll(f => f.Visible && f.Modal && !f.IsDisposed))
                    try { dialog.BeginInvoke((MethodInvoker)(() => dialog.DialogResult = DialogResult.Cancel)); } catch (Exception) { }
                try { WaitUntil(() => !OpenForms().Exists(f => f.Visible && f.Modal), 5000); } catch (TimeoutException) { }
                // A logout reloads the tree on a thread of its own, which fills it in place of "正在载入..": the run ends after that.
                foreach (Form shown in OpenForms().FindAll(f => f is Frame && f.IsHandleCreated && !f.IsDisposed))
                    try { WaitUntil(() => !On(shown, () => ((Frame)shown).treeView.Nodes.Cast<TreeNode>().Any(n => n.Text == "正在载入..")), 20000); }
                    catch (Exception e) when (e is TimeoutException || e is ObjectDisposedException || e is InvalidOperationException) { }
                // A run that ends by itself meanwhile leaves what is posted here in the thread's queue: the next run skips it.
                int run = runs;
                Form frame = OpenForms().Find(f => f is Frame && f.Visible && !f.IsDisposed);
                Form main = OpenForms().Find(f => f.Visible && !f.Modal && !f.IsDisposed) ?? OpenForms().Find(f => f is LoginForm && !f.IsDisposed);
                try
                {
                    if (frame != null)
                        frame.BeginInvoke((MethodInvoker)(() => { if (runs == run && !frame.IsDisposed) frame.Close(); }));
                    else if (main != null)
                        main.BeginInvoke((MethodInvoker)(() => { if (runs == run) Application.Exit(); }));
                }
                catch (InvalidOperationException) { }
                if (ended.WaitOne(10000))
                    return;
                // Mono drops the quit that Exit posts to a main window already destroyed, and the loop then waits
                // with no window shown; a quit posted from this thread goes through the driver's own window.
                if (!OpenForms().Exists(f => f.Visible))
                    Application.ExitThread();
            }
            throw new TimeoutException("the program did not end: " + string.Join(", ", OpenForms().ConvertAll(f => f.GetType().Name + (f.Visible ? " visible" : "") + (f.Modal ? " modal" : "") + (f.IsHandleCreated ? "" : " no handle") + (f.IsDisposed ? " disposed" : ""))) + "; messages: " + string.Join(" | ", Messages.ToArray()));
        }

        /// <summary>Message boxes whose text contains <paramref name="text"/> are closed with <paramref name="result"/>.</summary>
        public App Answer(string text, DialogResult result)
        {
            return When<Form>(f => MessageText(f) != null && MessageText(f).Contains(text), f => f.DialogResult = result);
        }

        /// <summary>Visible forms of type T that <paramref name="match"/> accepts get <paramref name="act"/>, once, on their own thread.</summary>
        public App When<T>(Func<T, bool> match, Action<T> act) where T : Form
        {
            lock (rules)
                rules.Insert(0, new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T && match((T)f), f => act((T)f)));
            return this;
        }

        public static string MessageText(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", Any);
            return field == null ? null : (string)field.GetValue(form);
        }

        private void Watch()
        {
            while (running)
            {
                Thread.Sleep(100);
                foreach (Form form in OpenForms())
                {
                    if (answered.Contains(form) || !form.IsHandleCreated || !form.Visible)
                        continue;
                    Action<Form> act = null;
                    lock (rules)
                        foreach (var rule in rules)
                            if (rule.Key(form)) { act = rule.Value; break; }
                    string text = MessageText(form);
                    if (act == null && text == null)
                        continue;
                    answered.Add(form);
                    if (text != null)
                        lock (Messages) Messages.Add(text);
                    if (act == null)
                        act = f => f.DialogResult = DialogResult.OK;
                    Thread.Sleep(300);
                    try { form.BeginInvoke((MethodInvoker)(() => { if (!form.IsDisposed) act(form); })); } catch (Exception) { }
                }
            }
        }

        private static readonly HashSet<Form> seen = new HashSet<Form>();

        public static List<Form> OpenForms()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    List<Form> forms = new List<Form>(Application.OpenForms.Cast());
                    lock (seen) seen.UnionWith(forms);
                    return forms;
                }
                catch (InvalidOperationException) when (i < 10) { Thread.Sleep(10); }
            }
        }

        public bool SawMessage(string text)
        {
            lock (Messages) return Messages.Exists(m => m.Contains(text));
        }

        /// <summary>Waits until a message box with that text was shown and answered.</summary>
        public void WaitMessage(string text)
        {
            WaitUntil(() => SawMessage(text));
            // The box is gone and its modal loop has ended once the windows it disabled (all but a
            // dialog still open beneath it) are enabled again.
            WaitUntil(() =>
            {
                List<Form> shown = OpenForms().FindAll(f => f.Visible);
                return !shown.Exists(f => MessageText(f) != null) && (shown.TrueForAll(f => f.Enabled) || shown.Exists(f => f.Modal && f.Enabled));
            });
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("condition not met in " + timeoutMs + " ms");
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits for a visible form of type T and gives it back.</summary>
        public static T Wait<T>(Func<T, bool> match = null, int timeoutMs = 20000) where T : Form
        {
            T found = null;
            WaitUntil(() => (found = (T)OpenForms().Find(f => f is T && f.Visible && (match == null || match((T)f)))) != null, timeoutMs);
            return found;
        }

        /// <summary>Runs <paramref name="action"/> on the form's thread and gives back its result.</summary>
        public static R On<R>(Control control, Func<R> action)
        {
            return (R)control.Invoke(action);
        }

        public static void On(Control control, Action action)
        {
            control.Invoke(action);
        }

        /// <summary>A field of the program's own object, by its name in the code.</summary>
        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, Any).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            foreach (MethodInfo method in target.GetType().GetMethods(Any))
                if (method.Name == name && method.GetParameters().Length == args.Length)
                    return method.Invoke(target, args);
            throw new MissingMethodException(name);
        }

        /// <summary>Logs in from the login window as a user would: user, password, the captcha shown, 登录.</summary>
        public static void Login(LoginForm login, string user, string password)
        {
            On(login, () =>
            {
                Get<TextBox>(login, "username").Text = user;
                Get<TextBox>(login, "password").Text = password;
                Get<TextBox>(login, "tbVerifyCode").Text = Get<string>(login, "randomCode");
            });
            Click(Get<Button>(login, "buttonLogin"));
        }

        /// <summary>Clicks the button once a user could: when it is shown and enabled (no dialog above it).</summary>
        public static void Click(Button button)
        {
            WaitUntil(() => On(button, () => button.CanSelect));
            Post(button, button.PerformClick);
        }

        /// <summary>Queues <paramref name="action"/> on the form's thread without waiting (it may open a modal dialog).</summary>
        public static void Post(Control control, Action action)
        {
            control.BeginInvoke((MethodInvoker)(() => action()));
        }

        /// <summary>From the start to the main window with the Trade form loaded.</summary>
        public static Frame LoginAs(string user, string password)
        {
            Login(Wait<LoginForm>(), user, password);
            Frame frame = Wait<Frame>();
            WaitUntil(() => PluginForm(frame, "TMainForm") != null);
            return frame;
        }

        /// <summary>The visible plugin form of that name in the main window's panels, or null.</summary>
        public static Form PluginForm(Frame frame, string name)
        {
            return On(frame, () =>
            {
                SplitContainer split = Get<SplitContainer>(frame, "splitContainerForm");
                foreach (Control panel in new Control[] { split.Panel1, split.Panel2 })
                    foreach (Control control in panel.Controls)
                        if (control is Form && control.Name == name && control.Visible)
                            return (Form)control;
                return null;
            });
        }

        public static TreeNode Node(Frame frame, string name)
        {
            return On(frame, () => frame.treeView.Nodes.Find(name, true).Length > 0 ? frame.treeView.Nodes.Find(name, true)[0] : null);
        }

        /// <summary>A left click on the tree node, as the tree reports it.</summary>
        public static void ClickNode(Frame frame, string name)
        {
            TreeNode node = Node(frame, name);
            Post(frame, () => Call(frame, "treeView_NodeMouseClick", frame.treeView, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0)));
        }

        /// <summary>Clicks a button of a form by its text.</summary>
        public static void ClickButton(Form form, string text)
        {
            Click(On(form, () => FindButton(form, text)));
        }

        private static Button FindButton(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button && control.Text == text)
                    return (Button)control;
                Button inner = FindButton(control, text);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        public void Dispose()
        {
            Stop();
            running = false;
            // Mono's finalizer of a closed dialog (message boxes too) lays out the window that owned it; at the
            // process's exit GDI+ is shut down and that fails on the finalizer thread. The runs' forms skip it.
            lock (seen)
            {
                foreach (Form form in seen)
                    GC.SuppressFinalize(form);
                seen.Clear();
            }
            foreach (var saved in savedSystems)
                Global.Plugins.ConfigurationInfo.updateValue("Systems", saved.Key, saved.Value);
            foreach (var saved in savedFiles)
            {
                string path = Path.Combine(Folder, saved.Key);
                if (saved.Value == null) File.Delete(path);
                else File.WriteAllText(path, saved.Value);
            }
            lock (errors)
            {
                Exception first = errors.Count > 0 ? errors[0] : null;
                errors.Clear();
                if (first != null)
                    throw new InvalidOperationException("the program's UI thread failed", first);
            }
        }
    }

    internal static class FormCollectionExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
                yield return form;
        }
    }
}
