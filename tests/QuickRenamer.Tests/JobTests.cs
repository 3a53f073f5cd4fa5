/*
 * Checks QRIndexForm end to end through FormSession: each test starts the form in a fresh temp
 * folder of named files, sets the pattern box, checkboxes and folder choices, presses Start, and
 * then checks control texts, tooltips, message box captions and the file names left on disk.
 * Message boxes are answered in order from the arguments given to Start or Choose, with No for any
 * extra box. The returned caption list shows both which boxes opened and in what order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace QuickRenamer.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Short aliases for the answers handed to Start, which gives them to its message boxes in
        /// turn.
        /// </summary>
        static readonly DialogResult OK = DialogResult.OK, Cancel = DialogResult.Cancel;

        /// <summary>
        /// No message box may open at start because the folder holds a file; an empty folder opens
        /// one (see StartRefusesOrWarnsBeforeRenaming).
        /// </summary>
        [Fact]
        public void StartLoadsTheCurrentFolderWithCopyingOffAndThePlaceholder()
        {
            using (var s = FormSession.With("alpha.txt"))
            {
                // FormSession builds the title from Program's APP_NAME, the runtime version and
                // APP_VERSION, so changing either field means changing this pattern.
                Assert.Matches(@"^Quick Renamer v\d+(\.\d+)+-1\.0\.1$", s.Form.Text);
                Assert.Equal(s.Folder, s.Find<RichTextBox>("TextBoxInputFolderDisplay").Text);
                Assert.Contains("alpha.txt", s.Tip("InformationLabel"));
                Assert.False(s.Find<CheckBox>("CheckBoxMakeCopy").Checked);
                Assert.Equal("Don't make copies", s.Find<RichTextBox>("TextBoxOutputFolderDisplay").Text);
                RichTextBox pattern = s.Find<RichTextBox>("TextBoxUserPattern");
                Assert.Equal("Filename pattern", pattern.Text);
                Assert.Equal(Color.Gray, pattern.ForeColor);
                Assert.Empty(s.Captions);
            }
        }

        [Fact]
        public void ChoosingASourceFolderLoadsItsFilesAndResetsTheOutput()
        {
            using (var s = FormSession.With("alpha.txt"))
            {
                string other = FormSession.Fill(Path.Combine(s.Folder, "other"), "one.txt", "two.txt", "run.exe");
                Assert.Empty(s.Choose("validateInputFolder", other));
                Assert.Equal(other, s.Find<RichTextBox>("TextBoxInputFolderDisplay").Text);
                // The folder holds three files but the count is two, because run.exe is left out.
                Assert.Equal("2 files to be renamed!", s.Find<Label>("InformationLabel").Text);
                Assert.Contains("one.txt", s.Tip("InformationLabel"));
                Assert.DoesNotContain("run.exe", s.Tip("InformationLabel"));
                s.Find<CheckBox>("CheckBoxMakeCopy").Checked = true;
                // Turning copying on after the switch proposes an ouput subfolder under the newly
                // chosen source, not under the start folder.
                Assert.Equal(Path.Combine(other, "ouput"), s.Find<RichTextBox>("TextBoxOutputFolderDisplay").Text);
            }
        }

        [Fact]
        public void RejectedSourceFoldersKeepThePreviousFolderAndItsFiles()
        {
            using (var s = FormSession.With("one.txt", "two.txt"))
            {
                // The three rejected folders are a path that doesn't exist, an empty folder, and a
                // folder whose only file is an executable.
                foreach (string rejected in new[] {
                    Path.Combine(s.Folder, "missing"),
                    FormSession.Fill(Path.Combine(s.Folder, "empty")),
                    FormSession.Fill(Path.Combine(s.Folder, "programs"), "setup.exe") })
                {
                    Assert.Equal(new[] { "INVALID FOLDER!" }, s.Choose("validateInputFolder", rejected));
                    Assert.Equal(s.Folder, s.Find<RichTextBox>("TextBoxInputFolderDisplay").Text);
                }
                // Renaming after the rejections shows the first folder's files are still the ones
                // loaded.
                s.Type("{on}_{a}");
                Assert.Equal(new[] { "Success!" }, s.Start());
                string[] names = FormSession.Names(s.Folder);
                // These tests don't fix which file gets which counter value, so each name accepts
                // 1 or 2.
                Assert.Matches(@"^one_[12]\.txt$", names[0]);
                Assert.Matches(@"^two_[12]\.txt$", names[1]);
            }
        }

        [Fact]
        public void ExecutablesAreSkippedByTheirExtensionInAnyCase()
        {
            using (var s = FormSession.With("setup.exe", "SETUP2.EXE", "alpha.txt", "sitcom", "notes.telecom"))
            {
                // Names that merely end in the letters com must stay listed, and SETUP2.EXE must
                // go, so the filter compares extensions without regard to case.
                string tip = s.Tip("InformationLabel");
                Assert.DoesNotContain("SETUP2.EXE", tip);
                Assert.Contains("sitcom", tip);
                Assert.Contains("notes.telecom", tip);
            }
        }

        [Fact]
        public void CopyingShowsTheOutputFolderAndWarnsWhenItHoldsFiles()
        {
            using (var s = FormSession.With("alpha.txt"))
            {
                s.Find<CheckBox>("CheckBoxMakeCopy").Checked = true;
                Assert.True(s.Find<Button>("BtnOpenOutputFolderDialog").Enabled);
                Assert.Equal(Path.Combine(s.Folder, "ouput"), s.Find<RichTextBox>("TextBoxOutputFolderDisplay").Text);
                string full = FormSession.Fill(Path.Combine(s.Folder, "full"), "old.txt");
                // A non-empty output folder is still accepted after one warning box, and it
                // becomes the displayed output.
                Assert.Equal(new[] { "Not empty folder" }, s.Choose("validateOutputFolder", full));
                Assert.Equal(full, s.Find<RichTextBox>("TextBoxOutputFolderDisplay").Text);
                s.Type("{on}_{a}");
                // At Start the non-empty output brings up Warnings!, and Cancel must stop before
                // any copy is written, so only old.txt remains.
                Assert.Equal(new[] { "Warnings!" }, s.Start(Cancel));
                Assert.Equal(new[] { "old.txt" }, FormSession.Names(full));
            }
        }

        [Fact]
        public void EveryPatternEditUpdatesThePreviewAndReportsProblems()
        {
            using (var s = FormSession.With("alpha.txt"))
            {
                // The preview shows each token as a {#...} placeholder, the counter as {#index},
                // and cext sets the extension.
                s.Type("{on}_{a}{cext[png]}");
                Assert.Equal("Preview name (with patterns): {#on}_{#index}.png", s.Find<Label>("PatternPreviewLabel").Text);
                // With an unknown method and two cext tokens, the preview drops the bad method and
                // keeps only the first extension, .md, while the tooltip lists both problems.
                s.Type("{on.bogus}{cext[md]}{cext[png]}");
                Assert.Equal("Preview name (with patterns): {#on}.md", s.Find<Label>("PatternPreviewLabel").Text);
                Assert.Contains("* Contains invalid method: bogus", s.Tip("PatternPreviewLabel"));
                Assert.Contains("more than one extension change tokens", s.Tip("PatternPreviewLabel"));
                // None of these method forms may change how {on} previews.
                foreach (string partial in new[] { "{on.subh}", "{on.subt[2]}", "{on.ca}" })
                {
                    s.Type(partial);
                    Assert.Equal("Preview name (with patterns): {#on}", s.Find<Label>("PatternPreviewLabel").Text);
                }
                s.Type("");
                // OnMouseLeave is protected, so reflection calls it to stand in for the pointer
                // leaving the box; the box must stay empty until focus moves away.
                typeof(Control).GetMethod("OnMouseLeave", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(s.Find<RichTextBox>("TextBoxUserPattern"), new object[] { EventArgs.Empty });
                Assert.Equal("", s.Find<RichTextBox>("TextBoxUserPattern").Text);
                s.Find<Button>("BtnStart").Focus();
                Assert.Equal("Filename pattern", s.Find<RichTextBox>("TextBoxUserPattern").Text);
                Assert.Equal("Enter your filename pattern above to see preview", s.Find<Label>("PatternPreviewLabel").Text);
            }
        }

        [Fact]
        public void StartRenamesEachFileInPlacePerTheTokens()
        {
            using (var s = FormSession.With("alpha.txt", "gamma.txt"))
            {
                // upper puts the original name in capitals and md[3] pads the counter to three
                // digits, as in ALPHA_001.txt.
                s.Type("{on.upper}_{a.md[3]}");
                Assert.Equal(new[] { "Success!" }, s.Start());
                string[] names = FormSession.Names(s.Folder);
                Assert.Matches(@"^ALPHA_00[12]\.txt$", names[0]);
                Assert.Matches(@"^GAMMA_00[12]\.txt$", names[1]);
                // ALPHA_00 and GAMMA_00 are eight characters long, so index 8 is the counter's
                // last digit and the two files must get different numbers.
                Assert.NotEqual(names[0][8], names[1][8]);
            }
        }

        [Fact]
        public void StartRefusesOrWarnsBeforeRenaming()
        {
            using (var s = FormSession.With("alpha.txt", "gamma.txt"))
            {
                // The gray placeholder text counts as no pattern.
                Assert.Equal(new[] { "NO FILENAME PATTERN!" }, s.Start());
                s.Type("{on}{cext[md]}");
                // Changing the extension warns first: Cancel leaves every name as it was, and OK
                // renames and then reports Success!.
                Assert.Equal(new[] { "Warnings!" }, s.Start(Cancel));
                Assert.Equal(new[] { "alpha.txt", "gamma.txt" }, FormSession.Names(s.Folder));
                Assert.Equal(new[] { "Warnings!", "Success!" }, s.Start(OK));
                Assert.Equal(new[] { "alpha.md", "gamma.md" }, FormSession.Names(s.Folder));
            }
            // An empty folder is reported when the form starts, and Start then refuses instead of
            // renaming.
            using (var s = FormSession.With())
            {
                Assert.Equal(new[] { "INVALID FOLDER!" }, s.Captions);
                s.Type("{a}");
                Assert.Equal(new[] { "NO FILES TO RENAME!" }, s.Start());
            }
        }

        [Fact]
        public void TheOriginalExtensionIsKeptOnceInAnyCaseOrForm()
        {
            // upper changes only the name: the extension keeps its case, and a long one like
            // .jpg_original is carried over once.
            using (var s = FormSession.With("beta.JPG", "photo.jpg_original"))
            {
                s.Type("{on.upper}_{a}");
                s.Start();
                string[] names = FormSession.Names(s.Folder);
                Assert.Matches(@"^BETA_[12]\.JPG$", names[0]);
                Assert.Matches(@"^PHOTO_[12]\.jpg_original$", names[1]);
            }
        }

        [Fact]
        public void CopiesLandInTheOutputFolderAndTheOriginalsStay()
        {
            using (var s = FormSession.With("alpha.txt", "gamma.txt"))
            {
                // Each copy holds its source's text, so sorting the copies by name pairs them with
                // alpha and then gamma.
                s.Find<CheckBox>("CheckBoxMakeCopy").Checked = true;
                s.Type("{on}_{a}");
                Assert.Equal(new[] { "Success!" }, s.Start());
                Assert.Equal(new[] { "alpha.txt", "gamma.txt" }, FormSession.Names(s.Folder));
                string output = Path.Combine(s.Folder, "ouput");
                string[] copies = FormSession.Names(output);
                Assert.Equal(2, copies.Length);
                Assert.Equal("alpha.txt", File.ReadAllText(Path.Combine(output, copies[0])));
                Assert.Equal("gamma.txt", File.ReadAllText(Path.Combine(output, copies[1])));
            }
        }

        /// <summary>
        /// md[1] with 12 files still gives two digits, so the width grows to fit the count; sz
        /// starts at 0; d counts down, so with three files {a}-{d} pairs 1 with 3.
        /// </summary>
        [Theory]
        [InlineData("{a.md[1]}", 12, "01.txt 02.txt 03.txt 04.txt 05.txt 06.txt 07.txt 08.txt 09.txt 10.txt 11.txt 12.txt")]
        [InlineData("{a.sz.md[3]}", 2, "000.txt 001.txt")]
        [InlineData("{a}-{d}", 3, "1-3.txt 2-2.txt 3-1.txt")]
        public void CounterOptionsSetWidthStartAndDirection(string pattern, int count, string expected)
        {
            // Files f0.txt up to f(count-1).txt get names made only from the pattern, so the
            // sorted list shows just the counter formats.
            using (var s = FormSession.With(Enumerable.Range(0, count).Select(i => $"f{i}.txt").ToArray()))
            {
                s.Type(pattern);
                s.Start();
                Assert.Equal(expected, string.Join(" ", FormSession.Names(s.Folder)));
            }
        }
    }
}
