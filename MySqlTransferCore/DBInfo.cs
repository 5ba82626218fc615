/*
 * A WinForms user control that collects connection settings for one database server: server, user
 * name, password, prefix and postfix. A group box fills the control and holds a labelled text box
 * for each setting. Each setting is read and written through a string property. The Migration
 * property packs the current field values into a MigrationSeverInfo for the migration code.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MySqlTransferCore
{
    public class DBInfo : UserControl
    {
        private GroupBox groupBox;
        private TextBox serverTextBox;
        private TextBox userNameTextBox;
        private TextBox passwordTextBox;
        private TextBox prefixTextBox;
        private TextBox postfixTextBox;

        public DBInfo()
        {
            // The five rows are laid out 32 pixels apart, starting at 24, so the last row (top
            // 152, height 20) fits inside the fixed 197-pixel height.
            Size = new Size(296, 197);
            groupBox = new GroupBox();
            groupBox.Dock = DockStyle.Fill;
            serverTextBox = AddField("Server:", 24);
            userNameTextBox = AddField("User name:", 56);
            passwordTextBox = AddField("Password:", 88);
            // Only the display is masked; the Password property still returns the plain text.
            passwordTextBox.PasswordChar = '*';
            prefixTextBox = AddField("Prefix:", 120);
            postfixTextBox = AddField("Postfix:", 152);
            Controls.Add(groupBox);
        }

        /// <summary>
        /// Places a caption label at x 8 and its text box at x 88 on the same row, with the label 3
        /// pixels lower than the box. Both are added to the group box, which must already exist,
        /// and the box is returned so the caller can keep it.
        /// </summary>
        private TextBox AddField(string caption, int top)
        {
            Label label = new Label();
            label.Location = new Point(8, top + 3);
            label.Size = new Size(72, 16);
            label.Text = caption;
            TextBox textBox = new TextBox();
            textBox.Location = new Point(88, top);
            textBox.Size = new Size(192, 20);
            groupBox.Controls.Add(label);
            groupBox.Controls.Add(textBox);
            return textBox;
        }

        public string Caption
        {
            get { return groupBox.Text; }
            set { groupBox.Text = value; }
        }

        public string ServerName
        {
            get { return serverTextBox.Text; }
            set { serverTextBox.Text = value; }
        }

        public string UserName
        {
            get { return userNameTextBox.Text; }
            set { userNameTextBox.Text = value; }
        }

        public string Password
        {
            get { return passwordTextBox.Text; }
            set { passwordTextBox.Text = value; }
        }

        public string Prefix
        {
            get { return prefixTextBox.Text; }
            set { prefixTextBox.Text = value; }
        }

        public string Postfix
        {
            get { return postfixTextBox.Text; }
            set { postfixTextBox.Text = value; }
        }

        /// <summary>
        /// Returns null when the server name or user name box is empty; a blank password, prefix or
        /// postfix is allowed. A new info object is built on every read, so it does not change if
        /// the fields are edited later.
        /// </summary>
        public MigrationSeverInfo Migration
        {
            get
            {
                if (ServerName == "" || UserName == "")
                {
                    return null;
                }
                return new MigrationSeverInfo(ServerName, UserName, Password, Prefix, Postfix);
            }
        }
    }
}
