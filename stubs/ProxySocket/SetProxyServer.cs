// Stand-in for Org.Mentalis.Network.ProxySocket.SetProxyServer: the dialog that edits the proxy
// settings (type, address, port, user, password) and keeps them in proxy.xml in the program's folder.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Org.Mentalis.Network.ProxySocket
{
    public class SetProxyServer : Form
    {
        public static string FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "proxy.xml");

        private static readonly string[] Fields = { "Address", "Port", "User", "Password" };
        private readonly ComboBox cbType = new ComboBox();
        private readonly TextBox[] boxes = new TextBox[Fields.Length];

        public SetProxyServer()
        {
            Text = "网络设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(280, 210);
            string[] labels = { "代理类型", "代理地址", "端口", "用户名", "密码" };
            for (int i = 0; i < labels.Length; i++)
                Controls.Add(new Label { Text = labels[i], Location = new Point(15, 18 + i * 30), AutoSize = true });
            cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbType.Items.AddRange(new object[] { "不使用代理", "SOCKS4", "SOCKS5", "HTTP" });
            cbType.SelectedIndex = 0;
            cbType.SetBounds(90, 15, 170, 21);
            Controls.Add(cbType);
            for (int i = 0; i < Fields.Length; i++)
            {
                boxes[i] = new TextBox { Name = Fields[i], Location = new Point(90, 45 + i * 30), Width = 170 };
                Controls.Add(boxes[i]);
            }
            boxes[3].PasswordChar = '*';
            Button ok = new Button { Text = "确定", Location = new Point(90, 170) };
            Button cancel = new Button { Text = "取消", Location = new Point(185, 170), DialogResult = DialogResult.Cancel };
            ok.Click += delegate { Save(); DialogResult = DialogResult.OK; };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Load += delegate { Read(); };
        }

        private void Read()
        {
            if (!File.Exists(FileName))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(FileName);
            cbType.SelectedIndex = Math.Max(0, cbType.Items.IndexOf(doc.DocumentElement.GetAttribute("Type")));
            for (int i = 0; i < Fields.Length; i++)
                boxes[i].Text = doc.DocumentElement.GetAttribute(Fields[i]);
        }

        private void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement proxy = doc.CreateElement("Proxy");
            proxy.SetAttribute("Type", cbType.Text);
            for (int i = 0; i < Fields.Length; i++)
                proxy.SetAttribute(Fields[i], boxes[i].Text);
            doc.AppendChild(proxy);
            doc.Save(FileName);
        }
    }
}
