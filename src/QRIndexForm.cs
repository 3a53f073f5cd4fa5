/*
 * Renames every file of a chosen folder that ExecutableFile() does not flag, using a pattern the
 * user types, either in place or as copies in an output folder. The pattern box's TextChanged
 * handler runs formatPattern. It turns each index, original-name and extension token into a
 * placeholder and stores the parsed options in the static opt_Index and opt_ON dictionaries, keyed
 * by the order the tokens appear. startRenaming later splits the formatted pattern into literal
 * and placeholder chunks and uses those options in the same order for each file. The folder
 * validators keep filesToRename, checkedInputFolder and checkedOutputFolder in step, and the
 * pattern box's Tag tells placeholder text (0) from user text (1).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace QuickRenamer
{
    /// <summary>
    /// One form holds the whole workflow: choosing folders, entering a pattern with a live preview,
    /// and the rename itself.
    /// </summary>
    public class QRIndexForm : Form
    {
        //  <indexing>

        private const String token_Indexing = @"(?<!\\){([ad]{1})[^}]*}";

        /// <summary>
        /// Option name inside an index token: md[n] asks for at least n digits. It can widen the
        /// width derived from the file count but never narrow it, because formatPattern keeps the
        /// larger of the two.
        /// </summary>
        private const String tokenM_Indexing_MaxDigits = "md";

        /// <summary>
        /// Option name sz: numbering starts at 0 instead of 1.
        /// </summary>
        private const String tokenM_Indexing_StartZero = "sz";

        /// <summary>
        /// One string per index token, in order of appearance, shaped
        /// "direction.startsFromZero.digits", such as "d.1.3". formatPattern fills it and
        /// startRenaming splits it back on the dots.
        /// </summary>
        private static readonly Dictionary<int, String>
            opt_Index = new Dictionary<int, String>();

        #region Replacement pattern flag

        /// <summary>
        /// formatPattern writes this placeholder in place of each index token, and startRenaming
        /// recognises it only as a whole chunk.
        /// </summary>
        private const String Pattern_Indexing = "{#index}";

        #endregion Replacement pattern flag

        //  </indexing>

        //  <original name>

        private const String token_OriginalName = @"(?<!\\){(on){1}[^}]*}";

        /// <summary>
        /// Option names after "{on." are compared case-sensitively in formatPattern's switch, so
        /// only these lowercase spellings are accepted, even though the token regex ignores case.
        /// </summary>
        private const String tokenM_OriginalName_Subh = "subh";

        private const String tokenM_OriginalName_Subt = "subt";

        private const String tokenM_OriginalName_CharAt = "ca";

        private const String tokenM_OriginalName_Upper = "upper";

        private const String tokenM_OriginalName_Lower = "lower";

        private const String tokenM_OriginalName_Trim = "trim";

        /// <summary>
        /// One StringModifiers per original-name token, keyed by order of appearance. Each holds
        /// the modifiers written in that token, added in the order they appear.
        /// </summary>
        private static readonly Dictionary<int, StringModifiers>
            opt_ON = new Dictionary<int, StringModifiers>();

        #region Replacement pattern flag

        /// <summary>
        /// Placeholder for an original-name token. At rename time the file's name, without its last
        /// extension, is passed through that token's modifiers in its place.
        /// </summary>
        public const String Pattern_ON = "{#on}";

        #endregion Replacement pattern flag

        //  </original name>

        //  <change extension>

        private const String token_ChangeExt = @"(?<!\\){(cext){1}(\[[0-9a-z]+])}";

        /// <summary>
        /// Matches the extension that Path.GetExtension gives: the last dot and what follows it.
        /// </summary>
        private const String pattern_Extension = @"\.[^.]+$";

        /// <summary>
        /// Extension chosen by the first usable cext token, without the dot. formatPattern empties
        /// it when the pattern has no cext token. Being static, it is shared by every instance of
        /// the form.
        /// </summary>
        private static String extToMake = String.Empty;

        //  </change extension>

        private static readonly String PATTERN_BOX_DEFAULT_TEXT = "Filename pattern";

        /// <summary>
        /// Shown in the preview label while no pattern has been typed, and restored when the box
        /// falls back to its placeholder.
        /// </summary>
        private static readonly String PATTERN_PREVIEW_DEFAULT_TEXT =
            "Enter your filename pattern above to see preview";

        /// <summary>
        /// Prepended to the formatted pattern, so the preview shows placeholders such as "{#index}"
        /// rather than real numbers.
        /// </summary>
        private static readonly String PATTERN_PREVIEW_HEADER =
            "Preview name (with patterns): ";

        /// <summary>
        /// Pattern after formatPattern: tokens are replaced by placeholders and, when an extension
        /// change is set, "." plus the extension is appended. It is empty while the box is empty.
        /// </summary>
        private String formattedPattern = String.Empty;

        /// <summary>
        /// Files of the last accepted input folder, in the order Directory.GetFiles returned them.
        /// That order sets each file's index number.
        /// </summary>
        private List<FileInfo> filesToRename
            = new List<FileInfo>();

        /// <summary>
        /// False only when the current pattern has an index token. Original-name tokens do not
        /// count, so a pattern using only them still triggers the overwrite warning.
        /// </summary>
        private bool noDistinguishables = true;

        /// <summary>
        /// These lowercase fields are aliases of the designer controls, assigned in
        /// QRIndexForm_Load. The rest of the form works only through them.
        /// </summary>
        private RichTextBox tbPattern;

        private Label lblPatternPreview;

        private Button btnOpenInputFolder;

        private RichTextBox tbInputFolderDisplay;

        private Button btnOpenOutputFolder;

        private RichTextBox tbOutputFolderDisplay;

        private Label lblInfo;

        private CheckBox cbCopyCheck;

        private Button btnStart;

        /// <summary>
        /// Last input folder that passed validateInputFolder. A rejected choice resets the dialog
        /// to it.
        /// </summary>
        private String checkedInputFolder;

        /// <summary>
        /// Target folder for copies. It may not exist yet, because startRenaming creates it before
        /// copying.
        /// </summary>
        private String checkedOutputFolder;

        /// <summary>
        /// Created in QRIndexForm_Load, so setLabelText and setRichTextBoxText must not be given a
        /// tip message before then.
        /// </summary>
        private ToolTip toolTip;

        /// <summary>
        /// formatPattern sets this whenever extToMake is non-empty, and startRenaming then replaces
        /// each file's extension.
        /// </summary>
        private bool extToBeChanged;

        /// <summary>
        /// validateOutputFolder sets this when the chosen folder exists and holds files. It is read
        /// only for the start warning.
        /// </summary>
        private bool outputFolderNotEmpty;

        /// <summary>
        /// appInfo replaces the caption written by the designer, so it has to be set after
        /// InitializeComponent.
        /// </summary>
        public QRIndexForm(String appInfo)
        {
            InitializeComponent();
            Text = appInfo;
            // The button stays on the form so that it can take the initial focus in
            // QRIndexForm_Load, but it is never visible.
            btnTest.Hide();
        }

        // Init & load -> update* -> validate* -> set*

        private void QRIndexForm_Load(object sender, EventArgs e)
        {
            // The tooltips carry the long file list and the pattern tips, so they stay up for ten
            // seconds.
            toolTip = new ToolTip
            {
                AutoPopDelay = 10000,
                InitialDelay = 100,
                ReshowDelay = 100
            };
            // Focus goes to the hidden button; focusing the pattern box would run its Enter
            // handler and clear the placeholder at startup.
            ActiveControl = btnTest;
            // So when the app starts the focus will be on this button rather than the pattern box

            tbPattern = TextBoxUserPattern;
            lblPatternPreview = PatternPreviewLabel;
            btnOpenInputFolder = BtnOpenInputFolderDialog;
            tbInputFolderDisplay = TextBoxInputFolderDisplay;
            btnOpenOutputFolder = BtnOpenOutputFolderDialog;
            tbOutputFolderDisplay = TextBoxOutputFolderDisplay;
            lblInfo = InformationLabel;
            cbCopyCheck = CheckBoxMakeCopy;
            btnStart = BtnStart;

            // Runs last, once every alias is set and the tooltip exists, because it writes through
            // both and wires the events.
            initializeControls(sender, e);
        }

        /// <summary>
        /// Sets the start state: the input folder is the working directory, the output folder
        /// defaults to its "ouput" subfolder, copying is off, and the pattern box shows gray
        /// placeholder text with Tag 0. Handlers are attached after the placeholder is written, so
        /// writing it does not run the pattern parser.
        /// </summary>
        private void initializeControls(object sender, EventArgs e)
        {
            //  <Input folder>

            fbInput.SelectedPath = Environment.CurrentDirectory;

            // Stored before validation, so if the working directory is rejected the dialog falls
            // back to it.
            checkedInputFolder = fbInput.SelectedPath;
            btnOpenInputFolder.Click += updateClickOpenInputFolder;

            setLabelText(lblInfo, "Information");
            // On success this also fills filesToRename and re-derives the output folder. On
            // failure it shows an error box at startup.
            validateInputFolder(fbInput.SelectedPath);

            //  </Input folder>

            //  <Output folder>

            fbOutput.SelectedPath = Path.Combine(checkedInputFolder, "ouput");
            // Repeats the default that a successful validateInputFolder already set, so the
            // default also holds after a failed one.
            checkedOutputFolder = fbOutput.SelectedPath;
            
            // Not to copy when starts
            cbCopyCheck.Checked = false;
            // The output controls follow the check box here and in onCopyCheckChanged afterwards.
            btnOpenOutputFolder.Enabled =
                cbCopyCheck.Checked;
            tbOutputFolderDisplay.Enabled =
                cbCopyCheck.Checked;
            updateOutputDisplayBox(cbCopyCheck.Checked);

            // Update show/hide of output controls
            cbCopyCheck.CheckedChanged += onCopyCheckChanged;

            btnOpenOutputFolder.Click += updateClickOpenOutputFolder;

            //  </Output folder>

            //  <Information label>

            if (filesToRename.Count == 0)
                lblInfo.Text = "";

            //  </Information label>

            //  <Pattern box>

            setRichTextBoxText(tbPattern, Color.Gray,
                PATTERN_BOX_DEFAULT_TEXT, 0);

            // The preview label starts with a hint instead of a formatted pattern.
            setLabelText(lblPatternPreview, PATTERN_PREVIEW_DEFAULT_TEXT);

            // Pattern box events
            tbPattern.MouseEnter += updatePatternBoxWhenEnter;
            // Mouse hover and keyboard focus both call the same handler, so merely hovering clears
            // the placeholder and switches the box to user mode.
            tbPattern.Enter += updatePatternBoxWhenEnter;

            // Leaving brings the placeholder back only when the box is empty and not focused; see
            // updatePatternBoxWhenLeave.
            tbPattern.MouseLeave += updatePatternBoxWhenLeave;
            tbPattern.Leave += updatePatternBoxWhenLeave;

            // Every edit parses the pattern again and refreshes the preview along with the stored
            // options.
            tbPattern.TextChanged += updatePatternBoxWhenChanged;

            //  </Pattern box>

            //  <Start renaming button>

            btnStart.Click += startRenamingCheck;

            //  </Start renaming button>
        }

        /// <summary>
        /// Checks that a user pattern and files exist, gathers all warnings into one OK/Cancel box,
        /// and renames only on OK or when there is nothing to warn about. The Tag test is what
        /// rejects the placeholder: formattedPattern can hold a formatting of the placeholder,
        /// because writing it fires TextChanged while Tag is still 1.
        /// </summary>
        private void startRenamingCheck(object sender, EventArgs e)
        {
            //  <Check filename pattern and file list>

            if (tbPattern.Tag.Equals(0) || tbPattern.Text.Length <= 0)
            {
                String cap = "NO FILENAME PATTERN!";
                MessageBox.Show("No available filename pattern!", cap, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }
            if (filesToRename.Count <= 0)
            {
                String cap = "NO FILES TO RENAME!";
                MessageBox.Show("No files in selected folder!", cap, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // Check output controls

            string warningTitle = "Warnings!";
            StringBuilder msgBld = new StringBuilder();
            // Without an index token every file may get the same name. File.Copy is called with
            // overwrite set, while MoveTo stops at the first clash.
            if (noDistinguishables && filesToRename.Count > 1)
                msgBld.Append("* More than one files to be renamed but no distinguishable tokens used in the pattern. Files of same names will be overwritten\n");

            if (extToBeChanged)
                msgBld.Append("* Changing extensions to \".")
                    .Append(extToMake).Append("\" may cause some files to fail to open.\n");

            if (cbCopyCheck.Checked && outputFolderNotEmpty)
                msgBld.Append("* Files will be copied and pasted to a folder that contains other files.");

            // Stays true when there are no warnings, so renaming starts without a dialog.
            bool confirmToGo = true;

            if (msgBld.Length > 0)
            {
                confirmToGo = MessageBox.Show(msgBld.ToString(), warningTitle, MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning) == DialogResult.OK;
            }

            if (confirmToGo)
            {
                startRenaming();
            }
        }

        // Run when click the Start button
        private void startRenaming()
        {
            // The finally block at the end restores the cursor even when applying the names fails.
            Cursor = Cursors.WaitCursor;

            //  <Find pattern chunks>

            String curPattern = formattedPattern;
            // Splits formattedPattern into literal text and whole "{#...}" placeholders.
            // "img_{#index}-{#on}" gives "img_", "{#index}", "-", "{#on}". A placeholder at the
            // very start yields an empty literal chunk first, which adds nothing to names.
            List<String> patternChunks = new List<string>();
            int leftTag = 0;
            bool flag = false;
            for (int i = 0; i < curPattern.Length; i++)
            {
                char cur = curPattern[i];
                // At the first character prv equals cur, so a pattern that starts with "{#" still
                // opens a placeholder.
                char prv = i > 0 ? curPattern[i - 1] : cur, nxt = cur;
                //  Ignore when the end of the string
                if (i < curPattern.Length - 2)
                    nxt = curPattern[i + 1];

                //  The index of the beginning token
                if (prv != '\\' && cur == '{' && nxt == '#')
                {
                    // The token regexes skip "\{" through their lookbehind, and the literal text
                    // turns those escaped braces back into plain braces here.
                    string unchanged =
                        curPattern.Substring(leftTag, i - leftTag);
                    unchanged = unchanged.Replace(@"\{", "{");
                    leftTag = i;
                    flag = true;
                    patternChunks.Add(unchanged);
                }
                // The flag limits closing to an open placeholder, so a '}' in literal text stays
                // literal.
                if (flag && cur == '}' && prv != '\\')
                {
                    flag = false;
                    string changed =
                        curPattern.Substring(leftTag, i - leftTag + 1);
                    leftTag = i + 1;
                    patternChunks.Add(changed);
                }
            }
            // Trailing literal text. With an extension change, formatPattern appended "." plus
            // extToMake for the preview. It is cut off here and added back as its own last chunk,
            // so the new extension always ends the name.
            if (leftTag < curPattern.Length)
            {
                string rest = curPattern.Substring(leftTag);
                if (extToBeChanged && rest.EndsWith("." + extToMake))
                    rest = rest.Substring(0, rest.Length - extToMake.Length - 1);
                patternChunks.Add(rest.Replace(@"\{", "{"));
            }
            if (extToBeChanged)
            {
                patternChunks.Add("." + extToMake);
            }

            //  </Find pattern chunks>

            //  <Prepare the new filename>

            Dictionary<String, String> renDic =
                new Dictionary<String, String>();

            // Numbers run from 1 to numTotal over filesToRename in list order.
            int numTotal = filesToRename.Count;
            int numRenamed = 1;
            foreach (FileInfo f in filesToRename)
            {
                // The regex below strips only the last extension: "photo.tar.gz" becomes
                // "photo.tar", which is what original-name chunks receive.
                String toRename = f.Name;

                // Strip the extension
                toRename = new Regex(pattern_Extension, RegexOptions.Multiline)
                    .Replace(toRename, "");

                StringBuilder newNameBrew = new StringBuilder();
                // These counters walk opt_Index and opt_ON in the order formatPattern numbered the
                // tokens, so the n-th placeholder of each kind gets the n-th options.
                int indexChunkCnt = 0;
                int onChunkCnt = 0;
                foreach (string patternChunk in patternChunks)
                {
                    if (Pattern_Indexing.Equals(patternChunk))
                    {
                        // Options come back as direction, start-from-zero flag and digit width,
                        // e.g. "d.1.3".
                        String[] indexOpts =
                            opt_Index[indexChunkCnt++].Split('.');
                        String direction = indexOpts[0];
                        bool startsFromZero =
                            int.Parse(indexOpts[1]) != 0;
                        int initPad = int.Parse(indexOpts[2]);

                        // Adapt for the backwards rename
                        int num = numRenamed;
                        // With 5 files, "d" numbers the first file 5 and the last 1. With sz as
                        // well they become 4 and 0. PadLeft only adds zeros, so a width of 3 turns
                        // 4 into "004" and never shortens a longer number.
                        if ("d".Equals(direction, StringComparison.OrdinalIgnoreCase))
                            num = numTotal - numRenamed + 1;
                        if (startsFromZero)
                            num--;

                        newNameBrew.Append(
                            num.ToString().PadLeft(initPad, '0'));
                    }
                    else if (Pattern_ON.Equals(patternChunk))
                    {
                        // Each original-name placeholder applies its own modifiers to the
                        // extension-less name.
                        String altered = opt_ON[onChunkCnt++]
                            .ModifyText(toRename);
                        newNameBrew.Append(altered);
                    }
                    else
                    {
                        newNameBrew.Append(patternChunk);
                    }
                }

                // Without an extension change the file keeps its own last extension, dot included.
                // A file without one gets nothing.
                if (!extToBeChanged)
                    newNameBrew.Append(Path.GetExtension(f.FullName));

                numRenamed++;

                // Keyed by full path, so the apply loops below can look up each file's new name.
                renDic.Add(f.FullName, newNameBrew.ToString());
            }

            //  </Prepare the new filename>

            //  <Apply new names>

            try
            {
                // Copy mode leaves the sources untouched and overwrites same-named files already
                // in the output folder.
                if (cbCopyCheck.Checked)
                {
                    // copy and rename
                    if (!Directory.Exists(checkedOutputFolder))
                        Directory.CreateDirectory(checkedOutputFolder);

                    foreach (FileInfo f in filesToRename)
                    {
                        String toRename = renDic[f.FullName];
                        String targetName =
                            Path.Combine(checkedOutputFolder, toRename);
                        File.Copy(f.FullName, targetName, true);
                    }
                }
                else
                {
                    // rename in-place
                    foreach (FileInfo f in filesToRename)
                    {
                        String toRename = renDic[f.FullName];
                        String targetName =
                            Path.Combine(checkedInputFolder, toRename);
                        // MoveTo throws if the target name already exists. Files moved before that
                        // point keep their new names, and the catch below only reports the
                        // failure. Each moved FileInfo takes its new path, so Start can run again.
                        f.MoveTo(targetName);
                    }
                }

                //  <Success>

                String hint = $"{filesToRename.Count} files have renamed!\n";
                if (cbCopyCheck.Checked)
                    hint = $"{filesToRename.Count} files are renamed and copied "
                           + $"to \"{checkedOutputFolder}\"!\n\n";
                hint += "Open the folder?";

                // Answering Yes passes the output folder in copy mode, otherwise the input folder,
                // to Process.Start.
                if (MessageBox.Show(hint, "Success!",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information)
                    == DialogResult.Yes)
                {
                    System.Diagnostics.Process
                        .Start(cbCopyCheck.Checked ? checkedOutputFolder : checkedInputFolder);
                }

                //  </Success>
            }
            catch (Exception ex)
            {
                // A failure while creating the folder, copying or moving is reported with its
                // stack trace. Nothing done before it is undone.
                MessageBox.Show("Failed to rename the files.\n\n" + ex.Message
                                                                  + "\n\n" + ex.StackTrace,
                    "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            //  </Apply new names>
        }

        /// <summary>
        /// The dialog opens at the current output folder. A cancelled dialog changes nothing.
        /// </summary>
        private void updateClickOpenOutputFolder(object sender, EventArgs e)
        {
            fbOutput.SelectedPath = checkedOutputFolder;
            if (fbOutput.ShowDialog() == DialogResult.OK)
            {
                validateOutputFolder(fbOutput.SelectedPath);
            }
        }

        // Set
        private void validateOutputFolder(String folderToCheck)
        {
            // An empty choice restores the last folder and shows an error only when copying is on,
            // since only then is the output folder used. A folder that does not exist is accepted
            // as empty and created at copy time.
            if (string.IsNullOrEmpty(folderToCheck))
            {
                fbOutput.SelectedPath = checkedOutputFolder;

                if (cbCopyCheck.Checked)
                {
                    String msg = "No folder selected or the folder doesn't exist!";
                    String cap = "INVALID FOLDER!";
                    MessageBox.Show(msg, cap,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            // Only files count, so a folder holding nothing but subfolders is treated as empty.
            if (Directory.Exists(folderToCheck) &&
                Directory.GetFiles(folderToCheck).Length > 0)
            {
                //  Has files inside
                if (cbCopyCheck.Checked)
                {
                    String hint = "Selected folder contains other files!";
                    String title = "Not empty folder";
                    MessageBox.Show(hint, title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }

                outputFolderNotEmpty = true;
            }
            else
            {
                outputFolderNotEmpty = false;
            }

            // The folder is accepted even when it holds files; the warning is repeated at start.
            checkedOutputFolder = folderToCheck;
            
            updateOutputDisplayBox(cbCopyCheck.Checked);
        }

        // Update
        private void onCopyCheckChanged(object sender, EventArgs e)
        {
            bool cpy = cbCopyCheck.Checked;
            btnOpenOutputFolder.Enabled = cpy;
            tbOutputFolderDisplay.Enabled = cpy;

            updateOutputDisplayBox(cpy);
        }

        // Set
        private void updateOutputDisplayBox(bool shouldCopy)
        {
            // In copy mode the box shows the folder, with the full path as its tooltip. The gray
            // text otherwise leaves any earlier tooltip in place, since a tooltip is set only for
            // a non-empty tip.
            if (shouldCopy)
            {
                setRichTextBoxText(tbOutputFolderDisplay,
                    DefaultForeColor, checkedOutputFolder, 1, checkedOutputFolder);
            }
            else
            {
                setRichTextBoxText(tbOutputFolderDisplay, 
                    Color.Gray, "Don't make copies", 1);
            }
        }

        // Update
        private void updateClickOpenInputFolder(object sender, EventArgs e)
        {
            // Start with original folder
            if (fbInput.ShowDialog() == DialogResult.OK)
            {
                // The dialog opens at fbInput.SelectedPath, which failed checks reset to the last
                // accepted folder.
                validateInputFolder(fbInput.SelectedPath);
            }
        }

        // Set
        private void validateInputFolder(String folderToCheck)
        {
            // Accepts a folder only if it exists and holds at least one file that ExecutableFile()
            // does not flag. It then lists those files in the info label, updates the display box
            // and resets the output folder to the default "ouput" subfolder.
            String hint = String.Empty;
            String cap = "INVALID FOLDER!";

            bool valid = true;

            if (string.IsNullOrEmpty(folderToCheck)
                || !Directory.Exists(folderToCheck))
            {
                fbInput.SelectedPath = checkedInputFolder;
                valid = false;
                hint = "No folder selected or the folder doesn't exist!";
            }
            else if (Directory.GetFiles(folderToCheck).Length == 0)
            {
                fbInput.SelectedPath = checkedInputFolder;
                valid = false;
                hint = "Selected folder contains no files!";
            }
            else
            {
                // The list is replaced only once the folder is accepted below, so a rejected
                // folder keeps the old list.
                List<FileInfo> accepted = new List<FileInfo>();
                //  Store all the files to be renamed
                String[] filePaths =
                    Directory.GetFiles(folderToCheck);
                StringBuilder fileNames = new StringBuilder();

                foreach (String filePath in filePaths)
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    // Files flagged by ExecutableFile() stay off the list and so are never
                    // renamed.
                    if (fileInfo.ExecutableFile())
                    {
                        Console.WriteLine("File " + fileInfo.Name + " is an executable file");
                        continue;
                    }

                    fileNames.Append(fileInfo.Name).Append(", ");
                    accepted.Add(fileInfo);
                }

                // fileNames is empty exactly when every file in the folder was skipped.
                if (fileNames.Length > 0)
                {
                    filesToRename = accepted;
                    // Drops the ", " left after the last name.
                    fileNames.Remove(fileNames.Length - 2, 2);
                    int fileNum = filesToRename.Count;
                    String simpTipMsg =
                        $"{fileNum} files to be renamed!";
                    String detailTipMsg =
                        $"Following files will be renamed:\n{fileNames}";
                    // Show the user the list of files to be renamed
                    setLabelText(lblInfo, simpTipMsg, detailTipMsg);
                    // The counter width comes from the file count, so a typed pattern is parsed
                    // again.
                    if (Equals(tbPattern.Tag, 1))
                        updatePatternBoxWhenChanged(tbPattern, EventArgs.Empty);
                }
                else
                {
                    valid = false;
                    hint = $"No available files in {folderToCheck}";
                }
            }

            if (!valid)
            {
                // A rejected folder leaves filesToRename, checkedInputFolder and the display box
                // as they were.
                fbInput.SelectedPath = checkedInputFolder;
                MessageBox.Show(hint, cap,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            checkedInputFolder = folderToCheck;
            
            setRichTextBoxText(tbInputFolderDisplay,
                DefaultForeColor, checkedInputFolder, 1, checkedInputFolder);
            
            // Each new input folder resets the output folder to its default, and
            // validateOutputFolder sets outputFolderNotEmpty for it.
            fbOutput.SelectedPath = Path.Combine(checkedInputFolder, "ouput");
            validateOutputFolder(fbOutput.SelectedPath);
        }

        // Update - Set
        private void updatePatternBoxWhenChanged(object sender, EventArgs e)
        {
            // An empty box clears formattedPattern but leaves the preview label and the parsed
            // options as they were.
            if (tbPattern.Text != null
                && tbPattern.Text.Length > 0)
            {
                String tipMsg =
                    "See ? on the left side for a full list of tokens to use in the pattern.\n";
                String curPattern = tbPattern.Text;

                bool distinguishablesUsed;
                // formatPattern also sets extToMake and extToBeChanged and refills opt_Index and
                // opt_ON, so it must run again whenever the text or the file count changes.
                formattedPattern = formatPattern(curPattern,
                    out distinguishablesUsed, ref tipMsg);
                noDistinguishables = !distinguishablesUsed;

                // For "{a.md[3]}_x" the label reads "Preview name (with patterns): {#index}_x".
                String previewStr = PATTERN_PREVIEW_HEADER
                                    + formattedPattern;

                setLabelText(lblPatternPreview,
                    previewStr, tipMsg);
            }
            else
            {
                formattedPattern = string.Empty;
            }
        }

        // Format patternDisplay
        private String formatPattern(String rawPattern,
            out bool distinguishableTokensUsed, ref string tipMsg)
        {
            // Handles the tokens in a fixed order: index, then original name, then extension. Each
            // placeholder starts with '#', which no token regex accepts after the brace, so a
            // later pass never matches an earlier pass's output. Warnings are appended to tipMsg,
            // which becomes the preview tooltip.
            String finalPat = rawPattern;
            distinguishableTokensUsed = false;
            RegexOptions regOpt =
                RegexOptions.IgnoreCase | RegexOptions.Multiline;
            // Cleared on every call so that options from an earlier pattern cannot be picked up by
            // position.
            opt_Index.Clear();


            //  <Index>

            Regex reg = new Regex(token_Indexing, regOpt);
            // Matches "{a...}" or "{d...}" not preceded by a backslash. With IgnoreCase, "A" and
            // "D" match too, and startRenaming also compares the direction ignoring case.
            MatchCollection mats = reg.Matches(finalPat);
            if (mats.Count > 0)
            {
                distinguishableTokensUsed = true;
                for (int i = 0; i < mats.Count; i++)
                {
                    bool startsFromZero = false;
                    // The default width is the digit count of the file total: 9 files give 1, and
                    // 120 files give floor(2.08) + 1 = 3. With no files it stays 0, which PadLeft
                    // treats as no padding.
                    int maxDigits = 0;
                    // Default digit count comes from the number of files
                    if (filesToRename.Count > 0)
                        maxDigits = (int) (Math.Floor(Math.Log10(filesToRename.Count)) + 1);

                    Match mat = mats[i];
                    String direction = mat.Groups[1].Value;
                    // Drops the closing brace and splits on dots: "{a.sz.md[4]}" gives "{a", "sz",
                    // "md[4]". The first part carries the direction and is skipped below.
                    String[] options = mat.Value
                        .Substring(0, mat.Value.Length - 1)
                        .Split('.');

                    if (options.Length > 1)
                    {
                        //  i==0 [ad]
                        for (int j = 1; j < options.Length; j++)
                        {
                            // Options other than sz and md are ignored here without any tip,
                            // unlike unknown original-name options.
                            String cur = options[j];
                            if (cur.Length <= 0)
                                continue;

                            int left = cur.IndexOf('[');
                            int right = cur.IndexOf(']');
                            String method = cur;
                            if (left != -1)
                                method = cur.Substring(0, left);

                            //  Parse method
                            //  StartsFromZero method
                            if (method.Equals(tokenM_Indexing_StartZero)
                                && !startsFromZero)
                            {
                                startsFromZero = true;
                            }
                            //  Parse param
                            if (method.Equals(tokenM_Indexing_MaxDigits))
                            {
                                left = cur.IndexOf('[');
                                right = cur.IndexOf(']');
                                int curMax;
                                if (left >= 0 && right >= 0
                                              && int.TryParse(
                                                  cur.Substring(left + 1, right - left - 1),
                                                  out curMax))
                                {
                                    // md can only widen: with 120 files, md[2] keeps 3 and md[5]
                                    // gives 5. An md without brackets or with an unparsable number
                                    // is ignored.
                                    maxDigits = Math.Max(maxDigits, curMax);
                                }
                            }
                        }
                    }

                    // Save and clean
                    String opt = $"{direction}.{(startsFromZero ? 1 : 0)}.{maxDigits}";
                    // Keyed by match position, which is how startRenaming finds it again.
                    opt_Index[i] = opt;
                }

                // Every index token becomes the same placeholder, so order alone links each one to
                // its opt_Index entry.
                finalPat = reg.Replace(finalPat, Pattern_Indexing);
            }

            //  </Index>


            //  <Original name>

            opt_ON.Clear();
            reg = new Regex(token_OriginalName, regOpt);
            mats = reg.Matches(finalPat);
            if (mats.Count > 0)
            {
                for (int i = 0; i < mats.Count; i++)
                {
                    // Every original-name token gets an entry, even one with no options, so the
                    // counter in startRenaming always finds one.
                    opt_ON[i] = new StringModifiers();

                    Match mat = mats[i];
                    // "{on.subh[0,3].upper}" splits into "{on", "subh[0,3]", "upper".
                    String[] options =
                        mat.Value.Substring(0, mat.Value.Length - 1)
                            .Split('.');
                    Console.WriteLine(options.ToString());

                    if (options.Length > 1)
                    {
                        for (int j = 1; j < options.Length; j++)
                        {
                            String option = options[j];
                            int left = option.IndexOf('[');
                            int right = option.IndexOf(']');
                            String method = option;
                            if (left != -1)
                                method = option.Substring(0, left);
                            // Empty parts, as in "{on..upper}", are skipped.
                            if (method.Length <= 0)
                                continue;

                            int[] paramInt;
                            // Names are matched exactly, so "UPPER" falls through to default and
                            // only adds a tip.
                            switch (method)
                            {
                                case tokenM_OriginalName_Subh:
                                case tokenM_OriginalName_Subt:
                                    left = option.IndexOf('[');
                                    right = option.IndexOf(']');
                                    // subh and subt expect two comma-separated integers in
                                    // brackets, as in "subh[0,3]". Like charAt, a token without
                                    // them is skipped. The last constructor argument is true only
                                    // for subh.
                                    if (left < 0 || right < left)
                                        continue;
                                    var paramStr = option.Substring(
                                            left + 1, right - left - 1
                                        ).Split(
                                            ','
                                        );
                                    paramInt = new int[2];
                                    if (paramStr.Length < 2
                                        || !int.TryParse(paramStr[0], out paramInt[0])
                                        || !int.TryParse(paramStr[1], out paramInt[1]))
                                        continue;
                                    var subst = new StringModifiers.Substring(
                                        paramInt[0], paramInt[1],
                                        method.Equals(tokenM_OriginalName_Subh));
                                    opt_ON[i].AddModifier(subst);
                                    break;
                                case tokenM_OriginalName_CharAt:
                                    left = option.IndexOf('[');
                                    right = option.IndexOf(']');
                                    // A charAt token without brackets, or whose index does not
                                    // parse, is skipped, and the rest of the modifiers still apply.
                                    if (left < 0 || right < left || !int.TryParse(
                                        option.Substring(left + 1, right - left - 1),
                                        out int index))
                                    {
                                        continue;
                                    }
                                    var charAt = new StringModifiers.CharAt(index);
                                    opt_ON[i].AddModifier(charAt);
                                    break;
                                case tokenM_OriginalName_Lower:
                                case tokenM_OriginalName_Upper:
                                    var cvtCs = new StringModifiers.ConvertCase(
                                        method.Equals(tokenM_OriginalName_Upper)
                                    );
                                    opt_ON[i].AddModifier(cvtCs);
                                    break;
                                case tokenM_OriginalName_Trim:
                                    var trim = new StringModifiers.Trim();
                                    opt_ON[i].AddModifier(trim);
                                    break;
                                default:
                                    // An invalid method only adds a line to the preview tooltip;
                                    // the token still renders with its valid modifiers.
                                    tipMsg +=
                                        "* Contains invalid method: " + method + "\n";
                                    break;
                            }
                        }
                    }
                }

                // Order again links each placeholder to its opt_ON entry.
                finalPat = reg.Replace(finalPat, Pattern_ON);
            }

            //  </Original name>


            //  <Change extension>

            #region New extension handling
            // Remove the extension tokens
            reg = new Regex(token_ChangeExt, regOpt);
            // cext needs a bracketed run of letters and digits, as in "{cext[png]}". Group 2 holds
            // "[png]" with its brackets.
            mats = reg.Matches(finalPat);
            if (mats.Count > 0)
            {
                if (mats.Count > 1)
                    tipMsg += "* Contains more than one extension change tokens, only first valid one will be used\n";

                for (int i = 0; i < mats.Count; i++)
                {
                    Match mat = mats[i];

                    if (mat.Groups.Count > 1
                        && mat.Groups[2].Value.Length > 2)
                    {
                        String ext = mat.Groups[2].Value;
                        ext = ext.Substring(1, ext.Length - 2); // Remove []
                        // A token whose extension has invalid file-name characters is passed over,
                        // and the loop tries the next one.
                        if (!ext.Any(
                                s => Path.GetInvalidFileNameChars()
                                    .Contains(s))) // Check invalid characters
                        {
                            // The first usable token wins and ends the loop; every cext token is
                            // still removed from the pattern below.
                            extToMake = ext;
                            tipMsg += "*Changing the extension to \"." 
                                + extToMake + "\" may cause the file to fail to open\n";
                            break;
                        }
                    }
                }

                // Remove extension change tokens
                finalPat = reg.Replace(finalPat, "");
            }
            else
            {
                // Without any cext token the extension change is turned off.
                extToMake = string.Empty;
            }

            // The extension is appended so the preview shows it. startRenaming strips it off again
            // and adds it as the last chunk.
            if (extToMake.Length > 0)
            {
               finalPat += "." + extToMake;
               extToBeChanged = true;
            }
            else
            {
                extToBeChanged = false;
            }
            #endregion

            //  </Change extension>
            return finalPat;
        }

        // Update Set* - Pattern box
        private void updatePatternBoxWhenEnter(object sender, EventArgs e)
        {
            // Tag 0 means the box still shows the placeholder. Clearing it writes Tag 1 through
            // the default argument, and the emptied text fires TextChanged, which clears
            // formattedPattern.
            if (tbPattern.Tag.Equals(0))
            {
                setRichTextBoxText(
                    tbPattern, DefaultForeColor, "");
            }
        }

        // Update Set*
        private void updatePatternBoxWhenLeave(object sender, EventArgs e)
        {
            //  <Text Box>

            if (tbPattern.Text == string.Empty && ActiveControl != tbPattern)
            {
                // The placeholder returns only when the box is empty, has lost the focus and was
                // in user-input mode.
                // The preview label is reset with it.
                if (tbPattern.Tag.Equals(1))
                {
                    // The placeholder is written before the preview is reset, because writing it
                    // fires TextChanged, which would otherwise leave a preview built from the
                    // placeholder text.
                    setRichTextBoxText(tbPattern, Color.Gray,
                        PATTERN_BOX_DEFAULT_TEXT, 0, "");
                    setLabelText(lblPatternPreview,
                        PATTERN_PREVIEW_DEFAULT_TEXT);
                }
            }

            //  </Text Box>
        }

        // Set * {rtb}
        private void setRichTextBoxText(RichTextBox rtb,
            Color foreColor, String prompt = "", int tag = 1,
            String tipMsg = "")
        {
            // Text is written before Tag, so a TextChanged handler fired here still sees the
            // previous Tag.
            rtb.Text = prompt;
            rtb.ForeColor = foreColor;
            rtb.Tag = tag;
            // An empty tip leaves any earlier tooltip on the control.
            if (tipMsg.Length > 0)
            {
                toolTip.SetToolTip(rtb, tipMsg);
            }
        }

        // Set * {lbl}
        private void setLabelText(Label label, String text,
            String tipMsg = "")
        {
            // As with the rich text boxes, an empty tip keeps the label's earlier tooltip.
            label.Text = text;
            if (tipMsg.Length > 0)
            {
                toolTip.SetToolTip(label, tipMsg);
            }
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;

        private RichTextBox TextBoxUserPattern;

        /// <summary>
        /// Hidden in the constructor; it exists only to take the initial focus.
        /// </summary>
        private Button btnTest;

        private Label PatternPreviewLabel;

        /// <summary>
        /// Input folder dialog; ShowNewFolderButton is off, since the source folder must already
        /// exist and hold files.
        /// </summary>
        private FolderBrowserDialog fbInput;

        private Button BtnOpenInputFolderDialog;

        private RichTextBox TextBoxInputFolderDisplay;

        private Button BtnOpenOutputFolderDialog;

        private Label InformationLabel;

        private CheckBox CheckBoxMakeCopy;

        private RichTextBox TextBoxOutputFolderDisplay;

        /// <summary>
        /// Output folder dialog. A folder picked here need not exist yet.
        /// </summary>
        private FolderBrowserDialog fbOutput;

        private Button BtnStart;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires only the Load event; every other handler is
        /// attached in initializeControls. The constructor then replaces the Text set here.
        /// </summary>
        private void InitializeComponent()
        {
            TextBoxUserPattern = new RichTextBox();
            btnTest = new Button();
            PatternPreviewLabel = new Label();
            fbInput = new FolderBrowserDialog();
            BtnOpenInputFolderDialog = new Button();
            TextBoxInputFolderDisplay = new RichTextBox();
            BtnOpenOutputFolderDialog = new Button();
            InformationLabel = new Label();
            CheckBoxMakeCopy = new CheckBox();
            TextBoxOutputFolderDisplay = new RichTextBox();
            fbOutput = new FolderBrowserDialog();
            BtnStart = new Button();
            SuspendLayout();
            // 
            // TextBoxUserPattern
            // 
            TextBoxUserPattern.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                        | AnchorStyles.Left | AnchorStyles.Right;
            TextBoxUserPattern.BorderStyle = BorderStyle.FixedSingle;
            TextBoxUserPattern.CausesValidation = false;
            TextBoxUserPattern.Cursor = Cursors.IBeam;
            TextBoxUserPattern.Font = new Font("Consolas", 20F, FontStyle.Regular, GraphicsUnit.Point, 134);
            TextBoxUserPattern.Location = new Point(65, 269);
            TextBoxUserPattern.Multiline = false;
            TextBoxUserPattern.Name = "TextBoxUserPattern";
            TextBoxUserPattern.Size = new Size(650, 45);
            TextBoxUserPattern.TabIndex = 1;
            TextBoxUserPattern.Text = "";
            // 
            // btnTest
            // 
            btnTest.Location = new Point(569, 222);
            btnTest.Name = "btnTest";
            btnTest.Size = new Size(146, 41);
            btnTest.TabIndex = 1;
            btnTest.Text = "Test Button";
            btnTest.UseVisualStyleBackColor = true;
            // 
            // PatternPreviewLabel
            // 
            PatternPreviewLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                         | AnchorStyles.Left | AnchorStyles.Right;
            PatternPreviewLabel.AutoSize = true;
            PatternPreviewLabel.Font = new Font("Consolas", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            PatternPreviewLabel.Location = new Point(61, 344);
            PatternPreviewLabel.Name = "PatternPreviewLabel";
            PatternPreviewLabel.Size = new Size(154, 24);
            PatternPreviewLabel.TabIndex = 2;
            PatternPreviewLabel.Text = "PreviewLabel";
            PatternPreviewLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // fbInput
            // 
            fbInput.Description = "Select the folder containing the files to be renamed";
            fbInput.ShowNewFolderButton = false;
            // 
            // BtnOpenInputFolderDialog
            // 
            BtnOpenInputFolderDialog.Location = new Point(65, 53);
            BtnOpenInputFolderDialog.Name = "BtnOpenInputFolderDialog";
            BtnOpenInputFolderDialog.Size = new Size(100, 36);
            BtnOpenInputFolderDialog.TabIndex = 0;
            BtnOpenInputFolderDialog.Text = "Source Folder";
            BtnOpenInputFolderDialog.UseVisualStyleBackColor = true;
            // 
            // TextBoxInputFolderDisplay
            // 
            TextBoxInputFolderDisplay.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                               | AnchorStyles.Left | AnchorStyles.Right;
            TextBoxInputFolderDisplay.BackColor = SystemColors.InactiveCaption;
            TextBoxInputFolderDisplay.Font = new Font("Consolas", 16F, FontStyle.Regular, GraphicsUnit.Point, 134);
            TextBoxInputFolderDisplay.Location = new Point(180, 53);
            TextBoxInputFolderDisplay.Multiline = false;
            TextBoxInputFolderDisplay.Name = "TextBoxInputFolderDisplay";
            TextBoxInputFolderDisplay.ReadOnly = true;
            TextBoxInputFolderDisplay.Size = new Size(535, 36);
            TextBoxInputFolderDisplay.TabIndex = 4;
            TextBoxInputFolderDisplay.Text = "";
            // 
            // BtnOpenOutputFolderDialog
            // 
            BtnOpenOutputFolderDialog.Location = new Point(65, 124);
            BtnOpenOutputFolderDialog.Name = "BtnOpenOutputFolderDialog";
            BtnOpenOutputFolderDialog.Size = new Size(100, 36);
            BtnOpenOutputFolderDialog.TabIndex = 5;
            BtnOpenOutputFolderDialog.Text = "Copy To";
            BtnOpenOutputFolderDialog.UseVisualStyleBackColor = true;
            // 
            // InformationLabel
            // 
            InformationLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                      | AnchorStyles.Left | AnchorStyles.Right;
            InformationLabel.AutoSize = true;
            InformationLabel.Font = new Font("Consolas", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            InformationLabel.Location = new Point(61, 177);
            InformationLabel.Name = "InformationLabel";
            InformationLabel.Size = new Size(226, 24);
            InformationLabel.TabIndex = 6;
            InformationLabel.Text = "Waiting to perform";
            InformationLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // CheckBoxMakeCopy
            // 
            CheckBoxMakeCopy.AutoSize = true;
            CheckBoxMakeCopy.Font = new Font("Consolas", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            CheckBoxMakeCopy.Location = new Point(65, 97);
            CheckBoxMakeCopy.Name = "CheckBoxMakeCopy";
            CheckBoxMakeCopy.Size = new Size(216, 28);
            CheckBoxMakeCopy.TabIndex = 9;
            CheckBoxMakeCopy.Text = "Make New Copies";
            CheckBoxMakeCopy.UseVisualStyleBackColor = true;
            // 
            // TextBoxOutputFolderDisplay
            // 
            TextBoxOutputFolderDisplay.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                                | AnchorStyles.Left | AnchorStyles.Right;
            TextBoxOutputFolderDisplay.BackColor = SystemColors.InactiveCaption;
            TextBoxOutputFolderDisplay.Font = new Font("Consolas", 16F, FontStyle.Regular, GraphicsUnit.Point, 134);
            TextBoxOutputFolderDisplay.Location = new Point(180, 124);
            TextBoxOutputFolderDisplay.Multiline = false;
            TextBoxOutputFolderDisplay.Name = "TextBoxOutputFolderDisplay";
            TextBoxOutputFolderDisplay.ReadOnly = true;
            TextBoxOutputFolderDisplay.Size = new Size(535, 36);
            TextBoxOutputFolderDisplay.TabIndex = 8;
            TextBoxOutputFolderDisplay.Text = "";
            // 
            // fbOutput
            // 
            fbOutput.Description = "Select the folder to which renamed files will be copied";
            // 
            // BtnStart
            // 
            BtnStart.Location = new Point(65, 222);
            BtnStart.Name = "BtnStart";
            BtnStart.Size = new Size(146, 41);
            BtnStart.TabIndex = 2;
            BtnStart.Text = "Start";
            BtnStart.UseVisualStyleBackColor = true;
            // 
            // QRIndexForm
            // 
            AutoScaleDimensions = new SizeF(9F, 18F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(778, 394);
            Controls.Add(BtnStart);
            Controls.Add(TextBoxOutputFolderDisplay);
            Controls.Add(CheckBoxMakeCopy);
            Controls.Add(InformationLabel);
            Controls.Add(BtnOpenOutputFolderDialog);
            Controls.Add(TextBoxInputFolderDisplay);
            Controls.Add(BtnOpenInputFolderDialog);
            Controls.Add(PatternPreviewLabel);
            Controls.Add(btnTest);
            Controls.Add(TextBoxUserPattern);
            Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            Name = "QRIndexForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Quick Renamer";
            Load += QRIndexForm_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Designer
    }
}
