/*
 * Checks helpers in the others namespace: angle conversion, path splitting, recursive folder
 * merging, and lookup of open forms by type. The merge test builds its own temporary tree and
 * deletes it in a finally block, so the tree is removed even when an assertion fails.
 */
using System;
using System.IO;
using System.Windows.Forms;
using others;
using Xunit;

namespace TeldeMex.Tests
{
    public class OthersTests
    {
        /// <summary>
        /// This type is used only by the form test, so no other open form can match it.
        /// </summary>
        private class ChildForm : Form
        {
        }

        [Fact]
        public void Angles_ConvertBothWays()
        {
            // Comparing to 12 decimal places absorbs floating-point rounding: 180 degrees gives
            // pi, and pi/2 gives 90.
            Assert.Equal(System.Math.PI, others.Math.DegreeToRadian(180), 12);
            Assert.Equal(90, others.Math.RadianToDegree(System.Math.PI / 2), 12);
        }

        [Fact]
        public void GetPathInfo_ReturnsDirectoryNameStemAndExtension()
        {
            string FullPath = Path.Combine("dir", "name.tar.gz");
            // For dir/name.tar.gz, only the last extension is split off, giving the stem name.tar
            // and the extension .gz.
            Assert.Equal(new[] { "dir", "name.tar.gz", "name.tar", ".gz" }, new other().GetPathInfo(FullPath));
        }

        [Fact]
        public void MergeTwoFolder_CopiesRecursively_OverwritesAndKeepsTargetOnlyFiles()
        {
            string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string Source = Path.Combine(Dir, "src");
            string Target = Path.Combine(Dir, "dst");
            Directory.CreateDirectory(Path.Combine(Source, "sub"));
            Directory.CreateDirectory(Path.Combine(Target, "sub"));
            File.WriteAllText(Path.Combine(Source, "sub", "same.txt"), "new");
            File.WriteAllText(Path.Combine(Target, "sub", "same.txt"), "old");
            // This file exists only in the target, to show the merge keeps files the source lacks.
            File.WriteAllText(Path.Combine(Target, "only.txt"), "T");
            try
            {
                other.MergeTwoFolder(new DirectoryInfo(Source), new DirectoryInfo(Target));
                Assert.Equal("new", File.ReadAllText(Path.Combine(Target, "sub", "same.txt")));
                Assert.True(File.Exists(Path.Combine(Target, "only.txt")));
            }
            finally
            {
                Directory.Delete(Dir, true);
            }
        }

        [Fact]
        public void IsFormAlreadyOpen_FindsOnlyTheExactType()
        {
            using (ChildForm Child = new ChildForm())
            {
                // The form is not shown yet, so the lookup gives null.
                Assert.Null(other.IsFormAlreadyOpen(typeof(ChildForm)));
                Child.Show();
                Assert.Same(Child, other.IsFormAlreadyOpen(typeof(ChildForm)));
                Assert.Same(Child, other.GetOpenForm(typeof(ChildForm)));
                // The base type Form does not find the ChildForm, so matching is by exact type.
                Assert.Null(other.IsFormAlreadyOpen(typeof(Form)));
            }
        }
    }
}
