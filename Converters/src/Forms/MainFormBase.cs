/*
 * Builds the common converter window in its constructor. A subclass then calls InitializeOptions
 * and any of ShowTables, ShowOptions or ShowTableAction to finish it. Each bound control writes
 * straight into SharedState.Options and calls UpdateState, so the switch list and buttons follow
 * every edit. Start copies the checked tables into the converter and runs the per-file loop on a
 * BackgroundWorker. Progress reports come back on the UI thread and drive the log, the progress
 * bar and the modal existing-output questions. The worker field doubles as the running flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FileActions;
using Progress;
using Shared;

namespace Forms
{
    /// <summary>
    /// Main window of every converter: input files (with their tables or sheets), output, the
    /// existing-output action, encodings, the product's optionsPanel, the switch list and command
    /// line, Start and Cancel, progress, log, previews and help links. A subclass fills
    /// optionsPanel in its InitializeComponent and then calls the set-up steps it needs.
    /// </summary>
    public class MainFormBase : Form
    {
        public Panel optionsPanel;
        public Label titleLabel;
        public Label versionLabel;
        private TabControl tabs;
        private TableLayoutPanel filesTable;
        private TreeView filesTree;
        private TextBox outputBox;
        private ComboBox existingFile;
        private ComboBox inputEncoding;
        private ComboBox outputEncoding;
        private ListView switchList;
        private TextBox commandLine;
        private Button startButton;
        private Button cancelButton;
        private Button previewOutput;
        private ProgressBar progress;
        private TextBox logBox;
        private BackgroundWorker worker;
        /// <summary>
        /// Holds one entry per file node added to the tree, in the order added.
        /// SharedState.Options.filesList holds the same paths separately, and the run iterates that
        /// list.
        /// </summary>
        private List<Trees.NodeItem> nodes = new List<Trees.NodeItem>();
        /// <summary>
        /// Set by ShowTables. Once set, files added later also get their table children.
        /// </summary>
        private bool listTables;
        /// <summary>
        /// Set from the Completed progress report, so it names the last output the converter
        /// reported.
        /// </summary>
        private string lastOutput;

        public MainFormBase()
        {
            tabs = new TabControl() { Dock = DockStyle.Fill };
            filesTable = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2 };
            filesTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            filesTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            filesTree = new TreeView() { Dock = DockStyle.Fill, HideSelection = false };
            // Each addRow fills one table row: the label in the auto-sized first column, the
            // control in the stretching second.
            addRow("Input files:", filesTree);
            // Row styles apply to rows in order, so this one lets the tree's row, row 0, take all
            // the spare height.
            filesTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            addRow("", buttons(button("Add...", addFiles), button("Remove", removeFile), button("Preview", (s, e) => previewFile(selectedFile()))));
            outputBox = new TextBox() { Dock = DockStyle.Fill };
            addRow("Output:", outputBox);
            addRow("", buttons(button("Folder...", chooseFolder), button("File...", chooseFile)));
            // The list position is the numeric ExistingFileAction value. Both the initial
            // selection and the change handler cast between them.
            existingFile = addList("If output exists:", "Overwrite", "Append", "Skip", "New name", "Ask");
            inputEncoding = addList("Input encoding:");
            outputEncoding = addList("Output encoding:");
            optionsPanel = new Panel() { Dock = DockStyle.Fill };
            logBox = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
            addTab("Files", filesTable);
            addTab("Options", optionsPanel);
            addTab("Log", logBox);

            progress = new ProgressBar() { Dock = DockStyle.Bottom, Height = 16 };
            startButton = button("Start", (s, e) => startRun());
            // Only raises the flag. The worker checks it before each file, and the converter may
            // check it during a file.
            cancelButton = button("Cancel", (s, e) => SharedState.Converter.IsCancelled = true);
            previewOutput = button("Preview output", (s, e) => previewFile(lastOutput));
            // Each link is a (start, length) range of the text: "Help" is 0..3, "Home" starts at
            // 6, "Order" at 12 and "Support" at 19 for 7 characters. Changing the text means
            // changing these offsets.
            LinkLabel links = new LinkLabel() { Text = "Help  Home  Order  Support", AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
            links.Links.Add(0, 4, (Action)SharedState.Converter.OpenHelpPage);
            links.Links.Add(6, 4, (Action)SharedState.Converter.OpenProductPage);
            links.Links.Add(12, 5, (Action)SharedState.Converter.OpenOrderPage);
            links.Links.Add(19, 7, (Action)SharedState.Converter.OpenSupportPage);
            // The Action stored as LinkData is the one invoked, so a click runs only its own
            // range's page.
            links.LinkClicked += (s, e) => ((Action)e.Link.LinkData)();
            FlowLayoutPanel bottom = buttons(startButton, cancelButton, previewOutput, links);
            bottom.Dock = DockStyle.Bottom;
            titleLabel = new Label() { Dock = DockStyle.Top, Height = 24, Visible = false, Font = new Font(Font, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft };
            versionLabel = new Label() { Dock = DockStyle.Bottom, Height = 18, Visible = false };
            // Docking is laid out from the last added control to the first. That puts versionLabel
            // outermost at the bottom, then the buttons, then the progress bar, with the Fill tabs
            // taking what is left.
            Controls.Add(tabs);
            Controls.Add(titleLabel);
            Controls.Add(progress);
            Controls.Add(bottom);
            Controls.Add(versionLabel);
            ClientSize = new Size(524, 462);
            // The pages get their size only when shown; the subclass lays out its options against it.
            // The tab headers take their height when the handle is made, so it is made here.
            IntPtr tabsHandle = tabs.Handle;
            foreach (TabPage page in tabs.TabPages) { page.Size = tabs.DisplayRectangle.Size; }
            optionsPanel.Size = tabs.DisplayRectangle.Size;
            // Command-line runs end without saving, so switches given for one run don't become the
            // stored settings.
            FormClosing += (s, e) => { if (!SharedState.Options.CommandLineMode) { SharedState.Options.SaveSettings(); } };
        }

        private void addTab(string text, Control c)
        {
            TabPage page = new TabPage(text);
            page.Controls.Add(c);
            tabs.TabPages.Add(page);
        }

        private void addRow(string text, Control c)
        {
            filesTable.Controls.Add(new Label() { Text = text, AutoSize = true, Anchor = AnchorStyles.Left });
            filesTable.Controls.Add(c);
        }

        private ComboBox addList(string text, params string[] items)
        {
            ComboBox box = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
            box.Items.AddRange(items);
            addRow(text, box);
            return box;
        }

        private Button button(string text, EventHandler click)
        {
            Button b = new Button() { Text = text, AutoSize = true };
            b.Click += click;
            return b;
        }

        private FlowLayoutPanel buttons(params Control[] cs)
        {
            FlowLayoutPanel p = new FlowLayoutPanel() { AutoSize = true, Dock = DockStyle.Fill };
            p.Controls.AddRange(cs);
            return p;
        }

        /// <summary>
        /// Title, encodings and input files, and every control in optionsPanel whose .Name is
        /// that of an option (ConverterOptionsBase.Members) bound to it.
        /// </summary>
        public void InitializeOptions()
        {
            Text = SharedState.Converter.GetConverterName() + " " + SharedState.Converter.GetVersion();
            titleLabel.Text = Text;
            versionLabel.Text = "Version " + SharedState.Converter.GetVersion();
            SharedState.Options.FillEncodings(inputEncoding);
            SharedState.Options.FillEncodings(outputEncoding);
            inputEncoding.SelectedIndex = SharedState.Options.GetEncodingItemIndex(SharedState.Options.InputEncoding);
            outputEncoding.SelectedIndex = SharedState.Options.GetEncodingItemIndex(SharedState.Options.OutputEncoding);
            inputEncoding.SelectedIndexChanged += (s, e) => { SharedState.Options.InputEncoding = SharedState.Options.GetEncodingAt(inputEncoding.SelectedIndex); UpdateState(); };
            outputEncoding.SelectedIndexChanged += (s, e) => { SharedState.Options.OutputEncoding = SharedState.Options.GetEncodingAt(outputEncoding.SelectedIndex); UpdateState(); };
            // Both directions assume list order Overwrite, Append, Skip, New name, Ask equals the
            // enum's numeric values.
            existingFile.SelectedIndex = (int)SharedState.Options.onDupFile;
            existingFile.SelectedIndexChanged += (s, e) => { SharedState.Options.onDupFile = (ExistingFileAction)existingFile.SelectedIndex; UpdateState(); };
            outputBox.Text = SharedState.Options.outputFolder;
            outputBox.TextChanged += (s, e) => { SharedState.Options.SetOutput(outputBox.Text); UpdateState(); };
            // Each Members row is (field name, control name, switch). Only column 1 matters here.
            for (int j = 0; j < Options.ConverterOptionsBase.Members.GetLength(0); j++)
            {
                string name = Options.ConverterOptionsBase.Members[j, 1];
                // Rows with no control name, such as the encodings, skip Find, which rejects an
                // empty key. Find searches nested panels too, and only the first match is bound.
                Control[] found = name == "" ? new Control[0] : optionsPanel.Controls.Find(name, true);
                if (found.Length > 0) { bind(found[0], Options.ConverterOptionsBase.Members[j, 0]); }
            }
            // The loop runs over a copy, so the enumeration stays apart from the list that addFile
            // may add to.
            foreach (string f in SharedState.Options.filesList.ToArray()) { addFile(f); }
        }

        private void bind(Control c, string member)
        {
            FieldInfo fi = SharedState.Options.GetType().GetField(member);
            object o = fi.GetValue(SharedState.Options);
            // The branch is chosen by control type first. A ComboBox goes to the int branch only
            // when its field is an int; otherwise it binds as text.
            if (c is CheckBox)
            {
                CheckBox cb = (CheckBox)c;
                cb.Checked = (bool)o;
                cb.CheckedChanged += (s, e) => { fi.SetValue(SharedState.Options, cb.Checked); UpdateState(); };
            }
            else if (c is NumericUpDown)
            {
                NumericUpDown n = (NumericUpDown)c;
                // The stored value is clamped into the control's range before assignment, which
                // would otherwise throw. For example, 500 with Maximum 100 shows 100. The field
                // must hold an int.
                n.Value = Math.Max(n.Minimum, Math.Min(n.Maximum, (int)o));
                n.ValueChanged += (s, e) => { fi.SetValue(SharedState.Options, (int)n.Value); UpdateState(); };
            }
            else if (c is ComboBox && fi.FieldType == typeof(int))
            {
                ComboBox box = (ComboBox)c;
                // blockSize's list has no items of its own: position n stands for n x 512 bytes, as
                // the DBF library takes it; 0 is the library's default.
                if (box.Items.Count == 0) { box.Items.Add("Default"); for (int j = 1; j <= 8; j++) { box.Items.Add((j * 512).ToString()); } }
                // Values beyond the list select the last item. With the generated list, blockSize
                // 12 selects index 8, "4096". Any later change stores the index, 8, not 12.
                box.SelectedIndex = Math.Min((int)o, box.Items.Count - 1);
                box.SelectedIndexChanged += (s, e) => { fi.SetValue(SharedState.Options, box.SelectedIndex); UpdateState(); };
            }
            else
            {
                ComboBox box = c as ComboBox;
                // A fixed list selects the item equal to the stored text. Text not among the items
                // gives IndexOf -1, which leaves nothing selected.
                if (box != null && box.DropDownStyle == ComboBoxStyle.DropDownList) { box.SelectedIndex = box.Items.IndexOf(o); }
                else { c.Text = (string)o; }
                // Both handlers write the control's text, so editing an editable box and picking
                // from a list each update the field.
                c.TextChanged += (s, e) => { fi.SetValue(SharedState.Options, c.Text); UpdateState(); };
                if (box != null) { box.SelectedIndexChanged += (s, e) => { fi.SetValue(SharedState.Options, box.Text); UpdateState(); }; }
            }
        }

        /// <summary>
        /// Input files list their tables or sheets, checked; only the checked ones convert.
        /// </summary>
        public void ShowTables()
        {
            listTables = true;
            filesTree.CheckBoxes = true;
            // Files added before this call get their children here. Later files get them in
            // addFile.
            foreach (Trees.NodeItem n in nodes) { addTables(n); }
        }

        /// <summary>
        /// The switch list and the command line equal to the current options.
        /// </summary>
        public void ShowOptions()
        {
            switchList = new ListView() { Dock = DockStyle.Fill, CheckBoxes = true, View = View.List };
            commandLine = new TextBox() { Dock = DockStyle.Bottom, Multiline = true, ReadOnly = true, Height = 60 };
            Panel p = new Panel() { Dock = DockStyle.Fill };
            p.Controls.Add(switchList);
            p.Controls.Add(commandLine);
            addTab("Command line", p);
            // Fills the new list and command line at once, not only after the next option change.
            UpdateState();
        }

        /// <summary>
        /// The action for a target table or sheet that already exists.
        /// </summary>
        public void ShowTableAction()
        {
            ComboBox existingTable = addList("If table exists:", "Overwrite", "Append", "Skip", "New name", "Ask");
            existingTable.SelectedIndex = (int)SharedState.Options.optsDoRecreateAccessTable;
            existingTable.SelectedIndexChanged += (s, e) => { SharedState.Options.optsDoRecreateAccessTable = (ExistingFileAction)existingTable.SelectedIndex; UpdateState(); };
            UpdateState();
        }

        /// <summary>
        /// Enables the controls the current options and run allow, and shows the switches.
        /// </summary>
        public void UpdateState()
        {
            // worker is non-null only between startRun and its completion handler.
            bool running = worker != null;
            startButton.Enabled = !running && SharedState.Options.filesList.Count > 0;
            cancelButton.Enabled = running;
            previewOutput.Enabled = !running && lastOutput != null && File.Exists(lastOutput);
            // The Files tab is locked during a run, because startRun read its checked tables once
            // at the start.
            tabs.TabPages[0].Enabled = !running;
            optionsPanel.Enabled = !running;
            if (switchList != null)
            {
                switchList.Items.Clear();
                switchList.Items.Add(SharedState.Options.CreateListItem());
                foreach (string s in SharedState.Options.CurrentSwitches()) { SharedState.Converter.AddListItem(switchList, s); }
                // The shown command line uses the first input file, or an empty input when there
                // is none.
                commandLine.Text = SharedState.Options.BuildArguments(SharedState.Options.filesList.Count > 0 ? SharedState.Options.filesList[0] : "");
            }
        }

        private void addFiles(object sender, EventArgs e)
        {
            // The filter text is a sequence of "name|pattern" pairs, so fileFilterSrc must be
            // empty or end with "|" before the appended pair.
            using (OpenFileDialog d = new OpenFileDialog() { Multiselect = true, Filter = SharedState.Options.fileFilterSrc + "All files|*.*" })
            {
                if (d.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (string f in d.FileNames) { addFile(f); }
                }
            }
        }

        private void addFile(string path)
        {
            Trees.NodeItem n = new Trees.NodeItem(filesTree.Nodes.Add(path), path);
            nodes.Add(n);
            // A path already listed gets another tree node but no second filesList entry.
            if (!SharedState.Options.filesList.Contains(path)) { SharedState.Options.filesList.Add(path); }
            if (listTables) { addTables(n); }
            UpdateState();
        }

        private void addTables(Trees.NodeItem n)
        {
            // Clearing first lets addTables run again on a node without doubling its children. The
            // file node itself is checked.
            n.Node.Nodes.Clear();
            n.Node.Checked = true;
            // A missing file keeps a checked node with no children. startRun then gives it no
            // table entry, and it converts with no table selection.
            if (!File.Exists(n.FilePath)) { return; }
            foreach (string t in SharedState.Converter.ListSourceItems(n.FilePath, false)) { n.Node.Nodes.Add(t).Checked = true; }
            n.Node.Expand();
        }

        private void removeFile(object sender, EventArgs e)
        {
            Trees.NodeItem n = selectedNode();
            if (n == null) { return; }
            // Removes the file even when one of its table nodes was selected. filesList.Remove
            // drops only the first matching path.
            nodes.Remove(n);
            SharedState.Options.filesList.Remove(n.FilePath);
            filesTree.Nodes.Remove(n.Node);
            UpdateState();
        }

        /// <summary>
        /// The file whose node, or one of whose tables, is selected; null when none is.
        /// </summary>
        private Trees.NodeItem selectedNode()
        {
            TreeNode t = filesTree.SelectedNode;
            // Only file-level nodes are in the list, so a table node matches through its parent.
            // For a file node, Parent is null and only the first test can match.
            return t == null ? null : nodes.Find(x => x.Node == t || x.Node == t.Parent);
        }

        private string selectedFile()
        {
            Trees.NodeItem n = selectedNode();
            // With nothing selected, Preview falls back to the first file added; with no files it
            // returns null and previewFile does nothing.
            return n != null ? n.FilePath : (nodes.Count > 0 ? nodes[0].FilePath : null);
        }

        private void chooseFolder(object sender, EventArgs e)
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog() { SelectedPath = outputBox.Text })
            {
                if (d.ShowDialog(this) == DialogResult.OK) { outputBox.Text = d.SelectedPath; }
            }
        }

        private void chooseFile(object sender, EventArgs e)
        {
            // No overwrite prompt here; an existing output is handled by the "If output exists"
            // action during the run.
            using (SaveFileDialog d = new SaveFileDialog() { Filter = SharedState.Options.fileFilterDst + "All files|*.*", OverwritePrompt = false })
            {
                if (d.ShowDialog(this) == DialogResult.OK) { outputBox.Text = d.FileName; }
            }
        }

        /// <summary>
        /// The first preview that takes the file opens it; any other file opens as text.
        /// </summary>
        private void previewFile(string path)
        {
            if (path == null || !File.Exists(path)) { return; }
            // Short-circuit order tries DBF, then Access, then spreadsheet. The base overrides all
            // return false, so only text preview appears unless a subclass claims the file.
            if (!showDBFPreview(path) && !showAccessPreview(path) && !showXlsPreview(path)) { showTxtPreview(path); }
        }

        public virtual bool showDBFPreview(string path) { return false; }
        public virtual bool showAccessPreview(string path) { return false; }
        public virtual bool showXlsPreview(string path) { return false; }
        public virtual void showTxtPreview(string path)
        {
            TextPreview.TextPreviewForm t = new TextPreview.TextPreviewForm();
            t.SetFile(path);
            t.Show();
        }

        /// <summary>
        /// Runs without showing the window; the message loop ends when the run ends. False when
        /// there is nothing to run, so the window opens instead.
        /// </summary>
        public bool RunCommandLine()
        {
            // Both input files and an output path are required. Otherwise nothing starts, and the
            // caller gets false.
            if (SharedState.Options.filesList.Count == 0 || string.IsNullOrEmpty(SharedState.Options.outputFolder)) { return false; }
            startRun();
            return true;
        }

        /// <summary>
        /// The same loop as commonAPI: per file TryOpenSource, RunConversion, CloseSource, with the
        /// checked tables of each file.
        /// </summary>
        private void startRun()
        {
            Conversion.ConverterBase c = SharedState.Converter;
            // Table choices are rebuilt from the tree on every run, so unchecking takes effect on
            // the next Start.
            c.TablesByFile.Clear();
            foreach (Trees.NodeItem n in nodes)
            {
                List<string> tables = new List<string>();
                foreach (TreeNode t in n.Node.Nodes) { if (t.Checked) { tables.Add(t.Text); } }
                // Only files whose node has children get an entry, and it may be an empty array
                // when every table is unchecked. A path listed twice keeps its first node's
                // choice.
                if (n.Node.Nodes.Count > 0 && !c.TablesByFile.ContainsKey(n.FilePath)) { c.TablesByFile.Add(n.FilePath, tables.ToArray()); }
            }
            // The log box's parent is the Log tab page created by addTab.
            tabs.SelectedTab = (TabPage)logBox.Parent;
            // DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted run back
            // on the UI thread that started the worker.
            worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.DoWork += (s, e) =>
            {
                BackgroundWorker w = (BackgroundWorker)s;
                c.PrepareRun();
                c.AppendLog(DateTime.Now.ToString("\nyyyy.MM.dd hh:mm:ss"));
                foreach (string f in SharedState.Options.filesList)
                {
                    // Cancel is seen only between files here; a file already started finishes
                    // unless the converter stops it.
                    if (c.IsCancelled) { break; }
                    c.SourceFile = f;
                    // Null means the file has no table entry, as opposed to an empty array of
                    // checked tables.
                    c.SelectedTables = c.TablesByFile.ContainsKey(f) ? c.TablesByFile[f] : null;
                    if (c.TryOpenSource(w))
                    {
                        bool go = c.RunConversion(w);
                        c.CloseSource();
                        // A false result ends the whole run after the source is closed. A file
                        // that cannot be opened is simply passed over.
                        if (!go) { break; }
                    }
                }
            };
            worker.ProgressChanged += showProgress;
            worker.RunWorkerCompleted += (s, e) =>
            {
                // An exception thrown inside DoWork arrives here as e.Error and is written to the
                // log.
                if (e.Error != null) { c.LogMessage(logBox, e.Error.Message); }
                if (c.IsCancelled) { c.LogCancelled(logBox); } else { c.LogFinished(logBox); }
                // Resetting the flag lets the next Start run; otherwise the loop would stop before
                // its first file.
                c.IsCancelled = false;
                // Cleared before UpdateState so Start and the Files tab are enabled again.
                worker = null;
                UpdateState();
                if (SharedState.Options.CommandLineMode)
                {
                    // In command-line mode the log goes to the console, and Exit ends the message
                    // loop that RunCommandLine relied on.
                    Console.WriteLine(logBox.Text);
                    Application.Exit();
                }
            };
            UpdateState();
            worker.RunWorkerAsync();
        }

        private void showProgress(object sender, ProgressChangedEventArgs e)
        {
            Conversion.ConverterBase c = SharedState.Converter;
            ProgressReport p = (ProgressReport)e.UserState;
            switch (p.Kind)
            {
                case ProgressKind.Start: c.LogStart(logBox, p.FileName, p.Detail); break;
                case ProgressKind.Completed: lastOutput = p.FileName; break;
                case ProgressKind.Loading: c.LogLoading(logBox, p.FileName); break;
                case ProgressKind.CannotOpen: c.LogCannotOpen(logBox, p.FileName); break;
                case ProgressKind.CannotRemove: c.LogCannotRemove(logBox, p.FileName); break;
                case ProgressKind.CannotCreate: c.LogCannotCreate(logBox, p.FileName); break;
                // A maximum of at least 1 keeps an empty source from setting the bar to zero.
                case ProgressKind.SetMaximum: progress.Maximum = Math.Max(p.Value, 1); break;
                // The step is clamped to 0..Maximum; a report of 120 with Maximum 100 shows 100
                // rather than throwing.
                case ProgressKind.Step: progress.Value = Math.Min(Math.Max(p.Value, 0), progress.Maximum); break;
                case ProgressKind.OutputReady: c.LogTable(logBox, p.FileName); break;
                case ProgressKind.Done: c.LogDone(logBox, p.FileName); break;
                case ProgressKind.Skipped: c.LogSkipped(logBox, p.FileName); break;
                case ProgressKind.CannotSave: c.LogCannotSave(logBox, p.FileName); break;
                case ProgressKind.FileLimit: c.LogMessage(logBox, p.FileName); break;
                case ProgressKind.TableSkipped: c.LogIndentedSkip(logBox, p.FileName); break;
                case ProgressKind.RecordError: c.LogCannotOpenOrCreate(logBox, p.FileName); break;
                case ProgressKind.AskExistingFile:
                    // The answer is stored before Set, so whatever waits on UserResponse reads the
                    // new action once it is signalled. File and table answers go to separate
                    // fields.
                    c.CurrentFileAction = askAction("Output file exists: " + p.Detail);
                    c.UserResponse.Set();
                    break;
                case ProgressKind.AskExistingTable:
                    c.PendingFileAction = askAction("Table exists: " + p.Detail);
                    c.UserResponse.Set();
                    break;
            }
        }

        /// <summary>
        /// Closing the question without an answer gives askType, which cancels the run.
        /// </summary>
        private ExistingFileAction askAction(string question)
        {
            // Stays askType unless a button is pressed.
            ExistingFileAction answer = ExistingFileAction.askType;
            using (Form f = new Form() { Text = Text, Width = 460, Height = 120, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                string[] texts = { "Overwrite", "Append", "Skip", "New name", "Cancel" };
                FlowLayoutPanel p = new FlowLayoutPanel() { Dock = DockStyle.Fill };
                for (int j = 0; j < texts.Length; j++)
                {
                    // The per-iteration copy gives each button its own action; capturing j would
                    // give every button the value 5 after the loop. Button j returns the action
                    // with numeric value j.
                    ExistingFileAction a = (ExistingFileAction)j;
                    Button b = new Button() { Text = texts[j] };
                    b.Click += (s, e) => { answer = a; f.Close(); };
                    p.Controls.Add(b);
                }
                f.Controls.Add(p);
                f.Controls.Add(new Label() { Text = question, Dock = DockStyle.Top, Height = 30 });
                // Modal, so the progress handler and the waiting worker both wait for the answer.
                f.ShowDialog();
            }
            return answer;
        }
    }
}
