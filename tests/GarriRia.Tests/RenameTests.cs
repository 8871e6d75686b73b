/*
 * Renaming and undoing through Renamer on a real folder, with the log in that folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace GarriRia.Tests
{
    public class RenameTests
    {
        [Fact]
        public void Apply_renames_logs_first_and_never_overwrites()
        {
            // A name with a colon can be created only on a file system that allows it; it is the
            // invalid-name case to rename.
            string dir = Folder.Make("Bericht: Q1.txt", "a.txt", "b.txt");
            string log = Renamer.NewLogPath(dir);

            // The second item targets "b.txt", which already exists, so it must fail rather than
            // overwrite that file.
            var results = Renamer.Apply(new[]
            {
                new RenameItem { OldPath = Lp.Join(dir, "Bericht: Q1.txt"), NewName = "Bericht- Q1.txt" },
                new RenameItem { OldPath = Lp.Join(dir, "a.txt"), NewName = "b.txt" }
            }, log);

            Assert.True(File.Exists(Path.Combine(dir, "Bericht- Q1.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "Bericht: Q1.txt")));
            // Folder.Make writes each file's name as its content, so both files still holding
            // their own names shows that neither was overwritten.
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("b.txt", File.ReadAllText(Path.Combine(dir, "b.txt")));
            Assert.Contains("schon vergeben", results.Single(r => !r.Ok).Error);
            // Skip(1) passes over the log's first line. Each later line starts with its kind
            // before the first tab: a single PLAN line for the whole batch, then one OK or FEHLER
            // line for each item, in order.
            var kinds = File.ReadAllLines(log).Skip(1).Select(l => l.Split('\t')[0]).ToList();
            Assert.Equal(new[] { "PLAN", "OK", "FEHLER" }, kinds);
            // LatestLog has to find the log that was just written in the same folder.
            Assert.Equal(log, Renamer.LatestLog(dir));
        }

        [Fact]
        public void Undo_restores_names_and_previews_what_it_cannot_undo()
        {
            // "ende." has a trailing dot, and "CON.txt" has a reserved stem; both can be created
            // here and are renamed to their fixed forms.
            string dir = Folder.Make("ende.", "CON.txt");
            string log = Renamer.NewLogPath(dir);
            Renamer.Apply(new[]
            {
                new RenameItem { OldPath = Lp.Join(dir, "ende."), NewName = "ende" },
                new RenameItem { OldPath = Lp.Join(dir, "CON.txt"), NewName = "CON_.txt" }
            }, log);
            // The old name is taken again, so this step can't be undone.
            File.WriteAllText(Path.Combine(dir, "CON.txt"), "neu");

            // UndoPreview judges each logged step without renaming anything. The "ende" step is
            // possible, but the CON step is blocked because "CON.txt" exists again.
            var preview = Renamer.UndoPreview(log);
            Assert.True(preview.Single(s => s.NewPath.EndsWith("ende")).Possible);
            Assert.Equal("Der alte Name ist inzwischen belegt.", preview.Single(s => s.NewPath.EndsWith("CON_.txt")).Reason);

            // Undo renames back only the possible step. The blocked step leaves "CON_.txt" in
            // place and is not counted as Ok.
            var results = Renamer.Undo(log);
            Assert.Equal(1, results.Count(r => r.Ok));
            Assert.True(File.Exists(Path.Combine(dir, "ende.")));
            Assert.True(File.Exists(Path.Combine(dir, "CON_.txt")));
            // A second preview of the same log reports the restored step as already undone instead
            // of possible.
            Assert.Equal("Bereits rückgängig gemacht.", Renamer.UndoPreview(log).Single(s => s.NewPath.EndsWith("ende")).Reason);
        }
    }
}
