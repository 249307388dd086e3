/*
 * Builds a modal dialog whose selection list starts with an entry for a new configuration,
 * followed by the saved configurations, and preselects the session's configuration or else the
 * last used one. Picking a saved entry copies its server, port, library and last user into the
 * text boxes. After the dialog returns OK, the caller reads Configuration, UserId and Password.
 * Configuration is rebuilt from the boxes alone, so values edited after picking an entry win over
 * the selection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.View
{
    /// <summary>
    /// The login dialog: a saved configuration or a new one by server address, port and library; user and password.
    /// </summary>
    public class LoginForm : Form
    {
        private readonly LoginInformation loginInformation;
        private readonly ComboBox configurations = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly TextBox server = new TextBox() { Width = 220 };
        private readonly TextBox port = new TextBox() { Width = 220, Text = "310" };
        private readonly TextBox library = new TextBox() { Width = 220 };
        private readonly TextBox user = new TextBox() { Width = 220 };
        private readonly TextBox password = new TextBox() { Width = 220, PasswordChar = '*' };

        public LoginForm(LoginInformation loginInformation, SessionData sessionData)
        {
            this.loginInformation = loginInformation;
            this.Text = "ELVAZO Anmeldung";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AutoSize = true;

            TableLayoutPanel table = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            this.AddRow(table, "Konfiguration", this.configurations);
            this.AddRow(table, "Server", this.server);
            this.AddRow(table, "Port", this.port);
            this.AddRow(table, "Bibliothek", this.library);
            this.AddRow(table, "Benutzer", this.user);
            this.AddRow(table, "Kennwort", this.password);

            Button ok = new Button() { Text = "Anmelden", DialogResult = DialogResult.OK };
            Button cancel = new Button() { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel() { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            // After the six AddRow calls RowCount is 6, so the buttons take row 6, under the
            // password box in the input column.
            table.Controls.Add(buttons, 1, table.RowCount);
            this.Controls.Add(table);
            this.AcceptButton = ok;
            this.CancelButton = cancel;

            this.configurations.Items.Add("<Neue Konfiguration>");
            // List position i+1 holds saved configuration i, because position 0 is the
            // new-configuration entry; ShowConfiguration relies on this offset.
            this.configurations.Items.AddRange(loginInformation.Configurations.Select(x => x.Name ?? x.Library + "@" + x.ServerAddress).ToArray());
            // Hooked up before SelectedIndex is set below, so the preselection already fills the
            // boxes.
            this.configurations.SelectedIndexChanged += (s, e) => this.ShowConfiguration();
            ConfigClient last = sessionData.ConfigClient ?? loginInformation.LastUsedConfiguration;
            // The saved entry is matched by name, server and library, not by port. The result is
            // -1 when nothing matches or there is no previous configuration, and the next line
            // turns -1 into 0, the new-configuration entry.
            int index = last == null ? -1 : loginInformation.Configurations.FindIndex(x => x.Name == last.Name && x.ServerAddress == last.ServerAddress && x.Library == last.Library);
            this.configurations.SelectedIndex = index + 1;

            // A previous configuration that is not among the saved ones has no list entry, so it
            // is copied into the boxes here.
            if (last != null && index < 0)
            {
                this.server.Text = last.ServerAddress;
                this.port.Text = last.Port.ToString();
                this.library.Text = last.Library;
            }

            // Runs after the preselection, so a user from the session replaces the saved
            // LastUserId.
            if (!string.IsNullOrEmpty(sessionData.LoginUserId))
            {
                this.user.Text = sessionData.LoginUserId;
            }

            // Focus waits for Shown, when the controls are visible; with a user already filled in,
            // the cursor goes to the password.
            this.Shown += (s, e) => (this.user.Text.Length > 0 ? this.password : this.user).Focus();
        }

        /// <summary>
        /// The configuration chosen: the saved one with this server, port and library, else a new one.
        /// </summary>
        public ConfigClient Configuration
        {
            get
            {
                // A port that is not a whole number makes Convert.ToInt32 throw, and so this
                // getter throws too.
                int port = Convert.ToInt32(this.port.Text);
                // Matched on trimmed server, port and library; the name plays no part, unlike in
                // the constructor's preselection.
                ConfigClient config = this.loginInformation.Configurations.FirstOrDefault(x => x.ServerAddress == this.server.Text.Trim() && x.Port == port && x.Library == this.library.Text.Trim());
                // With no match, a new unsaved configuration is made; for example, library LIB on
                // server host1 gives the name LIB@host1.
                return config ?? new ConfigClient() { Name = this.library.Text.Trim() + "@" + this.server.Text.Trim(), ServerAddress = this.server.Text.Trim(), Port = port, Library = this.library.Text.Trim() };
            }
        }

        public string UserId
        {
            get
            {
                return this.user.Text.Trim();
            }
        }

        public string Password
        {
            get
            {
                return this.password.Text;
            }
        }

        private void ShowConfiguration()
        {
            // Index 0, the new-configuration entry, leaves the boxes as they are, so the last
            // shown values stay for editing.
            if (this.configurations.SelectedIndex > 0)
            {
                ConfigClient config = this.loginInformation.Configurations[this.configurations.SelectedIndex - 1];
                this.server.Text = config.ServerAddress;
                this.port.Text = config.Port.ToString();
                this.library.Text = config.Library;
                this.user.Text = config.LastUserId;
            }
        }

        private void AddRow(TableLayoutPanel table, string label, Control control)
        {
            // RowCount serves as the index of the next free row and grows by one with each call.
            table.Controls.Add(new Label() { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            table.Controls.Add(control, 1, table.RowCount);
            table.RowCount++;
        }
    }
}
