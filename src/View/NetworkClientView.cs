/*
 * Drives the Windows Forms side of a client session; Init must run first, because every other
 * method uses the main window it creates. RequestLoginData runs the login dialog and writes its
 * values into the session. RequestScreen either shows a pending message box, or builds the last
 * screen of the session and pumps window messages until a click, key, double click or menu command
 * calls Submit, or until the window closes. BuildScreen fills per-screen state, which Submit and
 * CheckField read to copy input back and enforce the field rules. That state is the box of each
 * visible field, its starting text, the fields entered and the last container list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.View
{
    /// <summary>
    /// The Windows Forms view: the login dialog, the main window with the current screen, messages and dialogs.
    /// </summary>
    public class NetworkClientView : INetworkClientView
    {
        private readonly Dictionary<ScreenField, TextBox> fieldBoxes = new Dictionary<ScreenField, TextBox>();
        private readonly Dictionary<ScreenField, string> originalData = new Dictionary<ScreenField, string>();
        private readonly HashSet<ScreenField> visitedFields = new HashSet<ScreenField>();
        private readonly ToolTip toolTip = new ToolTip();
        private MainForm mainForm;
        private ScreenStructure builtScreen;
        private ListView containerView;
        /// <summary>
        /// Set by Submit; once it is non-null, the wait loop in RequestScreen ends.
        /// </summary>
        private EnterAction action;
        private SessionData sessionData;

        public void Init(SessionData sessionData)
        {
            this.sessionData = sessionData;
            this.mainForm = new MainForm();
            this.mainForm.Text = "ELVAZO " + sessionData.LoginProgram;
            // With KeyPreview on, this handler sees Enter and shortcut keys before the focused
            // control does.
            this.mainForm.KeyDown += this.MainForm_KeyDown;
        }

        public void Uninit()
        {
            this.mainForm.Close();
            this.mainForm.Dispose();
        }

        public ActionBase RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            using (LoginForm login = new LoginForm(loginInformation, sessionData))
            {
                // Cancel, or closing the dialog, returns null and leaves the session data
                // untouched.
                if (login.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }

                sessionData.ConfigClient = login.Configuration;
                sessionData.LoginUserId = login.UserId;
                sessionData.LoginPassword = login.Password;
                // The action itself carries nothing; the login values travel in sessionData.
                return new EnterAction();
            }
        }

        public void HideLogin(SessionData sessionData)
        {
            this.mainForm.Show();
        }

        public void DisplayError(SessionData sessionData, string message)
        {
            // The main window owns the box only while it is visible; before that, the box has no
            // owner.
            MessageBox.Show(this.mainForm.Visible ? this.mainForm : null, message, "ELVAZO", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowStatus(SessionData sessionData)
        {
            this.mainForm.StatusLabel.Text = sessionData.Status == null ? string.Empty : sessionData.Status.Text;
            // DoEvents lets the label repaint while the caller keeps the thread busy.
            Application.DoEvents();
        }

        public void Setup(SessionData sessionData)
        {
            if (sessionData.Screens.Count > 0)
            {
                ScreenStructure screen = sessionData.Screens.Last();
                this.mainForm.Text = "ELVAZO " + screen.ProgramName + " " + screen.MaskName;
                Image icon = LoadImage(screen.Icon);

                if (icon != null)
                {
                    this.mainForm.Icon = Icon.FromHandle(((Bitmap)icon).GetHicon());
                }
            }

            this.mainForm.Show();
        }

        public ActionBase ShowDialog(SessionData sessionData, ScreenDialogSave dialog)
        {
            using (SaveFileDialog save = new SaveFileDialog())
            {
                save.Title = dialog.Title;
                save.Filter = dialog.Filter;
                // SaveFileDialog counts filters from 1, so 0 or a negative value selects the first
                // filter.
                save.FilterIndex = Math.Max(1, dialog.FilterIndex);
                save.InitialDirectory = dialog.InitialDir;
                save.FileName = dialog.Filename;

                if (save.ShowDialog(this.mainForm) != DialogResult.OK)
                {
                    return null;
                }

                // The chosen filter index is returned as well, because the user may switch filters
                // in the dialog.
                return new DialogAction() { File = save.FileName, FilterIndex = save.FilterIndex };
            }
        }

        public ActionBase RequestScreen(SessionData sessionData)
        {
            // A pending message is answered by a message box alone, and no screen is built.
            if (sessionData.Message != null)
            {
                return this.ShowMessage(sessionData.Message);
            }

            this.Setup(sessionData);
            // Last() throws on an empty Screens list.
            this.BuildScreen(sessionData.Screens.Last());
            this.action = null;

            // Polls every 20 ms while pumping messages; Submit, run from a click or key handler,
            // sets action. Closing the window ends the loop with action still null.
            while (this.action == null && !this.mainForm.IsClosed)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            // Clearing builtScreen stops Enter and shortcut keys from submitting until the next
            // screen is built.
            this.builtScreen = null;
            return this.action;
        }

        public int BuildScreenAndCalcContainerSize(SessionData sessionData)
        {
            this.BuildScreen(sessionData.Screens.Last());
            // Counts the rows that fit in the container list: the client height minus one font
            // height and 8 pixels, divided by a row height of font height plus 4, with at least 1.
            // For example, 236 pixels with a 13-pixel font give (236 - 13 - 8) / 17 = 12. Without
            // a container the result is 0.
            return this.containerView == null ? 0 : Math.Max(1, (this.containerView.ClientSize.Height - this.containerView.Font.Height - 8) / (this.containerView.Font.Height + 4));
        }

        private MessageAction ShowMessage(ScreenMessage message)
        {
            // A heading is set off from the text by one blank line.
            string text = (string.IsNullOrEmpty(message.HeadingLine) ? string.Empty : message.HeadingLine + Environment.NewLine + Environment.NewLine) + message.Text;

            if (!string.IsNullOrEmpty(message.Link))
            {
                // Anchor tags become "text: address", so <a href="x">Help</a> gives "Help: x";
                // other text in Link stays as it is.
                text += Environment.NewLine + Regex.Replace(message.Link, "<a href=\"([^\"]*)\">([^<]*)</a>", "$2: $1");
            }

            MessageBoxIcon icon = message.MessageType == MessageType.Error ? MessageBoxIcon.Error : message.MessageType == MessageType.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information;
            DialogResult result = MessageBox.Show(this.mainForm.Visible ? this.mainForm : null, text, "ELVAZO", message.Buttons == MessageButtons.Question ? MessageBoxButtons.YesNo : MessageBoxButtons.OK, icon);
            // A Yes/No box gives Yes or No; an OK box gives OK, which maps to Ok.
            return new MessageAction() { Answer = result == DialogResult.Yes ? MessageAnswer.Yes : result == DialogResult.No ? MessageAnswer.No : MessageAnswer.Ok };
        }

        private void BuildScreen(ScreenStructure screen)
        {
            this.builtScreen = screen;
            this.containerView = null;
            // All per-screen state is dropped, so boxes and rules of the previous screen play no
            // part in the next Submit.
            this.fieldBoxes.Clear();
            this.originalData.Clear();
            this.visitedFields.Clear();
            this.mainForm.Content.Controls.Clear();
            this.mainForm.Functions.Controls.Clear();
            this.mainForm.StatusLabel.Text = string.Empty;

            foreach (ScreenElement element in screen.Elements)
            {
                Control control = this.BuildElement(element);

                // Elements that give no control, such as invisible fields, are skipped. Functions
                // and task-group items go to the bottom panel, and everything else goes to the
                // content panel.
                if (control != null)
                {
                    (element is ScreenFunction || element is ScreenAufgabengruppenItem ? this.mainForm.Functions : this.mainForm.Content).Controls.Add(control);
                }
            }

            // A focus field that is invisible has no box and so gets no focus.
            if (screen.PolicyFocus != null && this.fieldBoxes.ContainsKey(screen.PolicyFocus))
            {
                this.mainForm.ActiveControl = this.fieldBoxes[screen.PolicyFocus];
            }
        }

        private Control BuildElement(ScreenElement element)
        {
            if (element is ScreenField)
            {
                return this.BuildField((ScreenField)element);
            }

            if (element is ScreenFunction)
            {
                ScreenFunction function = (ScreenFunction)element;
                // Popup external apps get no button; MainForm_KeyDown can still run them by
                // shortcut, since it searches the screen's elements rather than the buttons.
                return function is ScreenFunctionExternalApp && ((ScreenFunctionExternalApp)function).IsPopup ? null : this.BuildButton(function.Text ?? function.Name, function.Icon, () => this.Submit(function, null, null));
            }

            if (element is ScreenAufgabengruppenItem)
            {
                ScreenAufgabengruppenItem item = (ScreenAufgabengruppenItem)element;
                return this.BuildButton(item.Name, item.Icon, () => this.Submit(null, null, item));
            }

            if (element is ScreenContainer)
            {
                return this.BuildContainer((ScreenContainer)element);
            }

            if (element is ScreenPages)
            {
                return new Label() { Text = element.Name, Image = LoadImage(((ScreenPages)element).Icon), ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight, AutoSize = false, Width = 200 };
            }

            if (element is ScreenImage)
            {
                return new PictureBox() { Image = LoadImage(((ScreenImage)element).Image), SizeMode = PictureBoxSizeMode.AutoSize };
            }

            if (element is ScreenMenuTree)
            {
                return this.BuildMenuTree((ScreenMenuTree)element);
            }

            // Element types not handled here produce no control.
            return null;
        }

        private Control BuildField(ScreenField field)
        {
            if (field.Invisible)
            {
                // An invisible field gets no box, so Submit neither writes its Data nor checks its
                // rules.
                return null;
            }

            FlowLayoutPanel row = new FlowLayoutPanel() { AutoSize = true };
            Label label = new Label() { Text = field.Description ?? field.Name, Width = 160 };
            // When Data is empty the box shows the default value, and Submit then writes that
            // default into Data.
            TextBox box = new TextBox() { Text = string.IsNullOrEmpty(field.Data) ? field.DefaultValue : field.Data, Width = 240 };
            box.ReadOnly = field.DisplayMode != FieldDisplayMode.Normal;
            box.PasswordChar = field.Hidden ? '*' : '\0';
            box.BackColor = field.ColorField ?? box.BackColor;
            box.ForeColor = field.ColorText ?? box.ForeColor;
            label.ForeColor = field.ColorTitle ?? label.ForeColor;
            box.KeyPress += (s, e) =>
            {
                // The server's mask: index = character code, false = the server can't take the character.
                bool[] mask = this.sessionData.ConfigClient.PresentationConfig.InvalidCharMask;
                // The mask is read on each key press, so a mask set after the screen was built
                // still applies. Control characters such as Backspace always pass, as do
                // characters beyond the mask's length; with 256 entries, '€' (8364) is never
                // blocked.
                e.Handled = mask != null && e.KeyChar < mask.Length && !char.IsControl(e.KeyChar) && !mask[e.KeyChar];
            };
            box.Enter += (s, e) =>
            {
                // Entering the box counts as a visit for MustVisit, even without typing.
                this.visitedFields.Add(field);

                if (field.SelectText)
                {
                    box.SelectAll();
                }
            };

            if (!string.IsNullOrEmpty(field.InfoBox))
            {
                this.toolTip.SetToolTip(box, field.InfoBox);
            }

            this.fieldBoxes[field] = box;
            // This starting text, default included, is what MustModify compares against.
            this.originalData[field] = box.Text;
            row.Controls.Add(label);
            row.Controls.Add(box);

            foreach (ScreenFunction function in field.Elements.OfType<ScreenFunction>())
            {
                row.Controls.Add(this.BuildButton(function.Text ?? function.Name, function.Icon, () => this.Submit(function, null, null)));
            }

            return row;
        }

        private Button BuildButton(string text, Resource icon, Action click)
        {
            Button button = new Button() { Text = text, Image = LoadImage(icon), ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
            button.Click += (s, e) => click();
            return button;
        }

        private Control BuildContainer(ScreenContainer container)
        {
            ListView list = new ListView() { View = System.Windows.Forms.View.Details, FullRowSelect = true, MultiSelect = false, Width = 740, Height = 240, SmallImageList = new ImageList() };
            list.Columns.AddRange(container.Columns.Select(x => new ColumnHeader() { Text = x.Title ?? x.Name, Width = 120 }).ToArray());

            // Flattens the list to each record followed by its sub-records, so sub-records show
            // directly below their parent, one level deep.
            foreach (ScreenRecord record in container.Records.SelectMany(x => new[] { x }.Concat(x.SubRecords)))
            {
                // A record missing from the top-level list is a sub-record, and its first column
                // is indented by four spaces.
                bool subRecord = !container.Records.Contains(record);
                ListViewItem item = new ListViewItem() { Tag = record, UseItemStyleForSubItems = false };

                for (int i = 0; i < container.Columns.Count; i++)
                {
                    // A record with fewer cells than columns shows the missing cells empty.
                    ScreenCell cell = i < record.Cells.Count ? record.Cells[i] : new ScreenCell();
                    // Column 0 uses the item's own first sub-item; each further column adds one.
                    ListViewItem.ListViewSubItem subItem = i == 0 ? item.SubItems[0] : item.SubItems.Add(string.Empty);
                    subItem.Text = (i == 0 && subRecord ? "    " : string.Empty) + (container.Columns[i].DataType == DataType.Picture ? string.Empty : cell.FirstLine);

                    Image picture = container.Columns[i].DataType == DataType.Picture ? LoadImage(cell.Image) : null;

                    // Each picture is added to the image list and set as the item's image, so with
                    // several picture columns the last one is shown.
                    if (picture != null)
                    {
                        list.SmallImageList.Images.Add(picture);
                        item.ImageIndex = list.SmallImageList.Images.Count - 1;
                    }

                    // Items.Count is this row's index before it is added, so rows 1, 3, 5 and so
                    // on get the alternative color, with sub-records counted as rows.
                    if (container.Columns[i].AlternativeColor.HasValue && list.Items.Count % 2 == 1)
                    {
                        subItem.BackColor = container.Columns[i].AlternativeColor.Value;
                    }
                }

                list.Items.Add(item);
            }

            ContextMenuStrip menu = new ContextMenuStrip();

            foreach (ScreenFunction function in container.Elements.OfType<ScreenFunction>())
            {
                menu.Items.Add(function.Text ?? function.Name, LoadImage(function.Icon), (s, e) => this.Submit(function, null, null));
            }

            list.ContextMenuStrip = menu.Items.Count > 0 ? menu : null;
            // A double click submits with no function; Submit still picks up the selected record.
            list.DoubleClick += (s, e) => this.Submit(null, null, null);
            list.KeyDown += this.MainForm_KeyDown;
            // Only the last container built is kept, both for Submit's record and for the size
            // calculation.
            this.containerView = list;
            return list;
        }

        private Control BuildMenuTree(ScreenMenuTree menuTree)
        {
            TreeView tree = new TreeView() { Width = 400, Height = 400 };
            // Each nested item element of the XML file becomes a node; a missing or malformed file
            // makes XDocument.Load throw here.
            AddMenuItems(tree.Nodes, XDocument.Load(menuTree.Menufile).Root);
            tree.ExpandAll();
            tree.NodeMouseDoubleClick += (s, e) =>
            {
                if (e.Node.Tag != null)
                {
                    // Only nodes with a command submit; a node without a command attribute has a
                    // null Tag and only groups other nodes.
                    this.Submit(null, (string)e.Node.Tag, null);
                }
            };
            return tree;
        }

        private static void AddMenuItems(TreeNodeCollection nodes, XElement parent)
        {
            foreach (XElement item in parent.Elements("item"))
            {
                // A missing text or command attribute casts to null.
                TreeNode node = nodes.Add((string)item.Attribute("text"));
                node.Tag = (string)item.Attribute("command");
                AddMenuItems(node.Nodes, item);
            }
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits with no function as long as a screen is being shown.
            if (e.KeyCode == Keys.Enter && this.builtScreen != null)
            {
                this.Submit(null, null, null);
                e.Handled = true;
                return;
            }

            // Otherwise finds an external app whose shortcut names the key, so "F5" or "f5"
            // matches Keys.F5, and whose Shift state matches; Control and Alt are not compared.
            ScreenFunctionExternalApp app = this.builtScreen == null ? null : this.builtScreen.Elements.WhereScreenElement(x => x is ScreenFunctionExternalApp).Cast<ScreenFunctionExternalApp>()
                .FirstOrDefault(x => !string.IsNullOrEmpty(x.Shortcut) && x.Shortcut.Equals(e.KeyCode.ToString(), StringComparison.OrdinalIgnoreCase) && x.Shift == e.Shift);

            if (app != null)
            {
                this.Submit(app, null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Writes the typed data back into the fields and, when the policy's field rules hold, returns what was chosen.
        /// </summary>
        internal bool Submit(ScreenFunction function, string menuCommand, ScreenAufgabengruppenItem taskItem)
        {
            foreach (KeyValuePair<ScreenField, TextBox> pair in this.fieldBoxes)
            {
                // Every box's text is written back before checking, so fields keep the typed data
                // even when a rule fails.
                pair.Key.Data = pair.Value.Text;
            }

            string error = this.fieldBoxes.Keys.Select(this.CheckField).FirstOrDefault(x => x != null);

            if (error != null)
            {
                // The action stays null, so RequestScreen keeps waiting for a corrected submit.
                this.mainForm.StatusLabel.Text = error;
                return false;
            }

            ListViewItem selected = this.containerView == null || this.containerView.SelectedItems.Count == 0 ? null : this.containerView.SelectedItems[0];
            // Setting action ends the wait in RequestScreen. The record is the selected row's Tag,
            // or null when there is no container or no selection.
            this.action = new EnterAction() { Function = function, MenuCommand = menuCommand, TaskItem = taskItem, Record = selected == null ? null : (ScreenRecord)selected.Tag };
            return true;
        }

        private string CheckField(ScreenField field)
        {
            string name = field.Description ?? field.Name;
            // The blank and range rules use trimmed data, but MustModify compares the untrimmed
            // Data, so adding only spaces counts as a change.
            string data = (field.Data ?? string.Empty).Trim();

            if (field.MustNotBlank && data.Length == 0)
            {
                return string.Format("Das Feld {0} darf nicht leer sein.", name);
            }

            if (field.MustBlank && data.Length > 0)
            {
                return string.Format("Das Feld {0} muss leer sein.", name);
            }

            if (field.MustModify && field.Data == this.originalData[field])
            {
                return string.Format("Das Feld {0} muss geändert werden.", name);
            }

            if (field.MustVisit && !this.visitedFields.Contains(field))
            {
                return string.Format("Das Feld {0} muss besucht werden.", name);
            }

            // An empty bound is not checked, yet the message still names both bounds.
            if ((!string.IsNullOrEmpty(field.RangeLow) && Compare(data, field.RangeLow) < 0) || (!string.IsNullOrEmpty(field.RangeHigh) && Compare(data, field.RangeHigh) > 0))
            {
                return string.Format("Der Wert von {0} muss zwischen {1} und {2} liegen.", name, field.RangeLow, field.RangeHigh);
            }

            return null;
        }

        /// <summary>
        /// Compares as numbers where both values are numbers, else as text.
        /// </summary>
        private static int Compare(string value, string limit)
        {
            decimal number, limitNumber;

            // Both values must parse under the current culture: "9" and "10" compare as numbers, 9
            // < 10. "9" and "1x" fall back to ordinal text order, where "9" is the greater.
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out number) && decimal.TryParse(limit, NumberStyles.Number, CultureInfo.CurrentCulture, out limitNumber))
            {
                return number.CompareTo(limitNumber);
            }

            return string.CompareOrdinal(value, limit);
        }

        private static Image LoadImage(Resource resource)
        {
            // A missing resource, path or file gives null, as does any failure while loading, so
            // callers just show no image.
            if (resource == null || resource.FullPath == null || !File.Exists(resource.FullPath))
            {
                return null;
            }

            try
            {
                if (resource.FullPath.EndsWith(".ico", StringComparison.OrdinalIgnoreCase))
                {
                    // Icons are loaded at 16×16 and converted to a bitmap.
                    using (Icon icon = new Icon(resource.FullPath, 16, 16))
                    {
                        return icon.ToBitmap();
                    }
                }

                using (Image image = Image.FromFile(resource.FullPath))
                {
                    // Copying into a new Bitmap lets the file that Image.FromFile holds open be
                    // released when the original image is disposed.
                    return new Bitmap(image);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
