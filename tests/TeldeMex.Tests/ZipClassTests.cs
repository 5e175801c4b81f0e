/*
 * Exercises ZipClass on real archives read back with DotNetZip. Each test gets its own temporary
 * folder. WriteFile creates a file there, making missing folders. NewZip packs files at the
 * archive root. The tests cover building, encrypting, adding, replacing and deleting entries, and
 * the several extract methods. They also check that extraction refuses entries whose path climbs
 * out of the target folder. The last test backs a folder up into a subfolder of an archive and
 * then restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C_Zip;
using Ionic.Zip;
using Xunit;

namespace TeldeMex.Tests
{
    public class ZipClassTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test has its own GUID folder, which Dispose
        /// removes with all its contents.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ZipClass Zip = new ZipClass();

        public ZipClassTests()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        private string WriteFile(string RelativePath, string Text)
        {
            string FullPath = Path.Combine(Dir, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
            File.WriteAllText(FullPath, Text);
            return FullPath;
        }

        private string NewZip(string Name, string Password, params string[] Files)
        {
            string ZipPath = Path.Combine(Dir, Name);
            // Passing false drops folder paths, so each entry is named by its file name alone.
            Zip.AddFileToNewZipFile(Files.ToList(), ZipPath, Password, false);
            return ZipPath;
        }

        private static List<string> EntryNames(string ZipPath)
        {
            using (ZipFile zip = ZipFile.Read(ZipPath))
            {
                return zip.Entries.Select(e => e.FileName).ToList();
            }
        }

        [Fact]
        public void NewZipFile_SkipsMissingFiles_EncryptsWithPassword_AndKeepsDirsOnRequest()
        {
            string A = WriteFile(Path.Combine("in", "a.txt"), "A");
            // The second path is never written, so the archive must hold a.txt and nothing else.
            string ZipPath = NewZip("new.zip", "pw", A, Path.Combine(Dir, "missing.txt"));
            using (ZipFile zip = ZipFile.Read(ZipPath))
            {
                Assert.Equal(new[] { "a.txt" }, zip.Entries.Select(e => e.FileName));
                // A non-empty password gives the entry WinZip AES-256 encryption.
                Assert.Equal(EncryptionAlgorithm.WinZipAes256, zip["a.txt"].Encryption);
            }

            string Kept = Path.Combine(Dir, "kept.zip");
            // An empty password leaves the entry unencrypted, and true keeps the folder path in
            // the entry name.
            Zip.AddFileToNewZipFile(new List<string> { A }, Kept, "", true);
            using (ZipFile zip = ZipFile.Read(Kept))
            {
                // Only the end is compared, since the stored name also carries the temporary
                // folder's path in the archive's forward-slash form.
                Assert.EndsWith("in/a.txt", zip.Entries.Single().FileName);
                Assert.Equal(EncryptionAlgorithm.None, zip.Entries.Single().Encryption);
            }
        }

        [Fact]
        public void AddFileToOldZipFile_ReplacesRootEntry_SetsComment_AndThrowsForMissingPaths()
        {
            // The archive starts with a root entry a.txt holding the text old.
            string ZipPath = NewZip("old.zip", "", WriteFile("a.txt", "old"));
            string NewA = WriteFile(Path.Combine("sub", "a.txt"), "new");
            // The file sub/a.txt goes in at the root under its bare name, so it replaces the old
            // a.txt instead of adding a second entry.
            Zip.AddFileToOldZipFile(NewA, ZipPath, "note");
            Assert.Equal("new", Zip.UnZipFileToString("a.txt", ZipPath, ""));
            // The fourth argument is a password, so only b.txt is encrypted, and note2 replaces
            // the archive comment note.
            Zip.AddFileToOldZipFile(WriteFile("b.txt", "B"), ZipPath, "note2", "pw");
            using (ZipFile zip = ZipFile.Read(ZipPath))
            {
                Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                Assert.Equal("note2", zip.Comment);
                Assert.Equal(EncryptionAlgorithm.WinZipAes256, zip["b.txt"].Encryption);
            }

            string Missing = Path.Combine(Dir, "none.txt");
            // A missing file, and then a missing archive, each throw a plain Exception whose
            // message contains the missing path.
            Assert.Contains(Missing, Assert.Throws<Exception>(() => Zip.AddFileToOldZipFile(Missing, ZipPath, "")).Message);
            string MissingZip = Path.Combine(Dir, "none.zip");
            Assert.Contains(MissingZip, Assert.Throws<Exception>(() => Zip.AddFileToOldZipFile(NewA, MissingZip, "", "pw")).Message);
        }

        [Fact]
        public void FileExistInZip_MatchesPartOfAnEntryName()
        {
            string ZipPath = NewZip("e.zip", "", WriteFile("data.xml", "<a/>"));
            // a.xml is part of the entry name data.xml, so it counts as found, while b.xml appears
            // nowhere.
            Assert.True(Zip.FileExistInZip(ZipPath, "a.xml"));
            Assert.False(Zip.FileExistInZip(ZipPath, "b.xml"));
        }

        [Fact]
        public void UnZipFiles_ExtractsTheNamedEntries_AndThrowsForMissingArchiveOrFolder()
        {
            string ZipPath = NewZip("u.zip", "pw", WriteFile("a.txt", "A"), WriteFile("b.txt", "B"));
            string Out = Directory.CreateDirectory(Path.Combine(Dir, "out")).FullName;
            // Only b.txt is asked for, so the output folder must end up holding that file alone.
            Zip.UnZipFiles(new List<string> { "b.txt" }, ZipPath, Out, "pw");
            Assert.Equal(new[] { Path.Combine(Out, "b.txt") }, Directory.GetFiles(Out));

            // A missing archive and an output folder that does not exist must both be refused.
            Assert.Throws<Exception>(() => Zip.UnZipFiles(new List<string> { "b.txt" }, Path.Combine(Dir, "none.zip"), Out, "pw"));
            Assert.Throws<Exception>(() => Zip.UnZipFiles(new List<string> { "b.txt" }, ZipPath, Path.Combine(Dir, "none"), "pw"));
        }

        [Fact]
        public void UnZipAll_ExtractsEveryEntryWithThePassword()
        {
            string ZipPath = NewZip("all.zip", "pw", WriteFile("a.txt", "A"), WriteFile("b.txt", "B"));
            // Out is not created beforehand, yet the assertions need it filled, so unZipFiles must
            // create the folder itself.
            string Out = Path.Combine(Dir, "out");
            Zip.unZipFiles(Out, ZipPath, "pw");
            Assert.Equal("B", File.ReadAllText(Path.Combine(Out, "b.txt")));
            Assert.True(File.Exists(Path.Combine(Out, "a.txt")));
        }

        [Fact]
        public void EveryExtractingMethod_RefusesAnEntryOutsideTheFolder()
        {
            string ZipPath = Path.Combine(Dir, "evil.zip");
            using (ZipFile zip = new ZipFile())
            {
                // The name starts with Default so the folder restore considers it, and contains
                // evil so the name filter matches it. From Out, the two .. steps lead to
                // Dir/evil.txt.
                zip.AddEntry("Default/../../evil.txt", "x");
                zip.Save(ZipPath);
            }
            string Out = Directory.CreateDirectory(Path.Combine(Dir, "out")).FullName;

            // Every method must throw IOException, and the last check confirms no file reached
            // Dir.
            Assert.Throws<IOException>(() => Zip.unZipFiles(Out, ZipPath, ""));
            Assert.Throws<IOException>(() => Zip.UnZipFilebyName("evil", ZipPath, Out));
            Assert.Throws<IOException>(() => Zip.UnZipELTFolderToWorkArea(Out, "Default", "Tools", ZipPath));
            Assert.False(File.Exists(Path.Combine(Dir, "evil.txt")));
        }

        [Fact]
        public void UnZipFilebyName_ExtractsMatchingEntries_OverwritingSilently()
        {
            string ZipPath = NewZip("n.zip", "", WriteFile("report1.txt", "new"), WriteFile("other.txt", "O"));
            string Out = Path.Combine(Dir, "out");
            Directory.CreateDirectory(Out);
            // The existing copy must be overwritten without a prompt, while other.txt does not
            // contain report and stays out.
            File.WriteAllText(Path.Combine(Out, "report1.txt"), "old");
            Zip.UnZipFilebyName("report", ZipPath, Out);
            Assert.Equal("new", File.ReadAllText(Path.Combine(Out, "report1.txt")));
            Assert.False(File.Exists(Path.Combine(Out, "other.txt")));
        }

        [Fact]
        public void ReadEntry_AsXElementOrString()
        {
            string ZipPath = NewZip("r.zip", "pw", WriteFile("cfg.xml", "<Cfg><Item>1</Item></Cfg>"));
            // The static UnZipFileToXElement and the instance unZipFileToXElement both parse the
            // entry as XML, with root element Cfg.
            Assert.Equal("1", ZipClass.UnZipFileToXElement("cfg.xml", ZipPath, "pw").Element("Item").Value);
            Assert.Equal("Cfg", Zip.unZipFileToXElement("cfg.xml", ZipPath, "pw").Name.LocalName);
            // The string read returns the entry text exactly as written, with no XML declaration
            // added.
            Assert.Equal("<Cfg><Item>1</Item></Cfg>", Zip.UnZipFileToString("cfg.xml", ZipPath, "pw"));
        }

        [Fact]
        public void DeleteFileFromZip_RemovesOnlyThatEntry()
        {
            string ZipPath = NewZip("d.zip", "pw", WriteFile("a.txt", "A"), WriteFile("b.txt", "B"));
            Zip.DeleteFileFromZip("a.txt", ZipPath, "pw");
            Assert.Equal(new[] { "b.txt" }, EntryNames(ZipPath));
        }

        [Fact]
        public void BackUpFolder_ReplacesOnlyThatFolder_ThenRestoreLiftsItToTheWorkArea()
        {
            string ZipPath = Path.Combine(Dir, "elt.zip");
            // Default_old shares the Default prefix, and readme.txt sits outside Tools, so the
            // test shows only the exact Tools/Default folder is replaced.
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("Tools/Custom/c.txt", "C");
                zip.AddEntry("Tools/Default/old.txt", "O");
                zip.AddEntry("Tools/Default_old/d.txt", "D");
                zip.AddEntry("readme.txt", "R");
                zip.Save(ZipPath);
            }
            WriteFile(Path.Combine("Default", "sub", "new.txt"), "N");
            string Source = Path.Combine(Dir, "Default");
            // Dir/Default is packed as Tools/Default, replacing the old entries, and the source
            // folder must be gone afterwards.
            Zip.BackUpFolderToEltAndDelete(Source, "Default", "Tools", ZipPath, true);
            Assert.False(Directory.Exists(Source));
            List<string> Names = EntryNames(ZipPath);
            Assert.Contains("Tools/Default/sub/new.txt", Names);
            Assert.Contains("Tools/Custom/c.txt", Names);
            Assert.Contains("Tools/Default_old/d.txt", Names);
            Assert.DoesNotContain("Tools/Default/old.txt", Names);

            string WorkArea = Path.Combine(Dir, "work");
            // mine.txt exists before the restore and must survive it, so the restore merges into
            // the folder instead of clearing it.
            WriteFile(Path.Combine("work", "Default", "mine.txt"), "M");
            Zip.UnZipELTFolderToWorkArea(WorkArea, "Default", "Tools", ZipPath);
            Assert.Equal("N", File.ReadAllText(Path.Combine(WorkArea, "Default", "sub", "new.txt")));
            Assert.True(File.Exists(Path.Combine(WorkArea, "Default", "mine.txt")));
            // The Tools prefix is stripped, so Default lands directly in the work area.
            Assert.False(Directory.Exists(Path.Combine(WorkArea, "Tools")));
        }
    }
}
