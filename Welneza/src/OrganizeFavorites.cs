/*
 * The favourites dialog a page window opens: it adds the page (url, name and target window) to the
 * favourites and lists the ones kept, any of which can be deleted. Favourites live in favorites.xml
 * beside the executable as <favorites><item url="" text="" target=""/></favorites>; the main
 * window's favourites menu is built from the same file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Welneza
{
    public class OrganizeFavorites : Form
    {
        private TextBox textUrl;
        private TextBox textName;
        private TextBox textTarget;
        private ListBox listFavorites;
        private Label label1;
        private Label label2;
        private Label label3;
        private Button buttonAdd;
        private Button buttonDelete;
        private Button buttonClose;
        /// <summary>
        /// This holds the favourites read when the dialog opened. Its order matches the list box
        /// rows, and Delete depends on that to remove the same entry from both.
        /// </summary>
        private List<string[]> Favorites;

        public static string FileName
        {
            // The path is built from the application's base directory, not the current directory,
            // so it does not change with the working folder.
            get { return AppDomain.CurrentDomain.BaseDirectory + "favorites.xml"; }
        }

        /// <summary>
        /// The target is left empty, and an empty target opens the favourite in a new window.
        /// </summary>
        public OrganizeFavorites(string url, string text)
            : this(url, text, "")
        {
        }

        public OrganizeFavorites(string url, string text, string target)
        {
            InitializeComponent();
            this.textUrl.Text = url;
            this.textName.Text = text;
            this.textTarget.Text = target;
            Favorites = LoadFavorites();
            foreach (string[] f in Favorites)
                this.listFavorites.Items.Add(f[1] + "  " + f[0]);
        }

        /// <summary>
        /// Each favourite as { url, text, target }; none when the file is missing.
        /// </summary>
        public static List<string[]> LoadFavorites()
        {
            List<string[]> list = new List<string[]>();
            // A missing file gives an empty list, so the first Add creates the file.
            if (!File.Exists(FileName))
                return list;
            XmlDocument xml = new XmlDocument();
            xml.Load(FileName);
            // Only item elements directly under the root element are read. A missing attribute
            // becomes an empty string.
            foreach (XmlElement el in xml.DocumentElement.SelectNodes("item"))
                list.Add(new string[] { el.GetAttribute("url"), el.GetAttribute("text"), el.GetAttribute("target") });
            return list;
        }

        /// <summary>
        /// The whole file is rewritten from the list each time, and the items keep the list's
        /// order.
        /// </summary>
        public static void SaveFavorites(List<string[]> list)
        {
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(xml.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = xml.CreateElement("favorites");
            xml.AppendChild(root);
            foreach (string[] f in list)
            {
                XmlElement el = xml.CreateElement("item");
                el.SetAttribute("url", f[0]);
                el.SetAttribute("text", f[1]);
                el.SetAttribute("target", f[2]);
                root.AppendChild(el);
            }
            xml.Save(FileName);
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // An empty url adds nothing. An empty name falls back to the url. Duplicates are not
            // checked, so the same url can be stored twice.
            if (this.textUrl.Text == "")
                return;
            string name = this.textName.Text == "" ? this.textUrl.Text : this.textName.Text;
            Favorites.Add(new string[] { this.textUrl.Text, name, this.textTarget.Text });
            SaveFavorites(Favorites);
            this.Close();
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // With no row selected, SelectedIndex is -1 and nothing is deleted. A deletion is
            // saved at once.
            int i = this.listFavorites.SelectedIndex;
            if (i < 0)
                return;
            Favorites.RemoveAt(i);
            this.listFavorites.Items.RemoveAt(i);
            SaveFavorites(Favorites);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// AcceptButton makes Enter add the favourite, and CancelButton makes Esc close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.textName = new TextBox();
            this.textUrl = new TextBox();
            this.textTarget = new TextBox();
            this.listFavorites = new ListBox();
            this.buttonAdd = new Button();
            this.buttonDelete = new Button();
            this.buttonClose = new Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Text = "名称";
            this.textName.Location = new Point(60, 12);
            this.textName.Size = new Size(300, 21);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 42);
            this.label2.Text = "地址";
            this.textUrl.Location = new Point(60, 39);
            this.textUrl.Size = new Size(300, 21);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 69);
            this.label3.Text = "窗口";
            this.textTarget.Location = new Point(60, 66);
            this.textTarget.Size = new Size(300, 21);
            this.listFavorites.Location = new Point(12, 96);
            this.listFavorites.Size = new Size(348, 160);
            this.buttonAdd.Location = new Point(120, 266);
            this.buttonAdd.Size = new Size(75, 23);
            this.buttonAdd.Text = "添加";
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            this.buttonDelete.Location = new Point(203, 266);
            this.buttonDelete.Size = new Size(75, 23);
            this.buttonDelete.Text = "删除";
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(286, 266);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.Text = "关闭";
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            this.AcceptButton = this.buttonAdd;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(374, 300);
            this.Controls.AddRange(new Control[] { this.label1, this.textName, this.label2, this.textUrl, this.label3, this.textTarget, this.listFavorites, this.buttonAdd, this.buttonDelete, this.buttonClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OrganizeFavorites";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "收藏夹";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
