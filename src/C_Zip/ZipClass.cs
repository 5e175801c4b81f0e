/*
 * Wraps DotNetZip to create archives, to add, replace or remove entries, and to extract chosen
 * entries either to folders or into memory as text or XML. Each method opens its own ZipFile in a
 * using block and writes its changes with Save before the archive is disposed, so no state is kept
 * between calls. Each method that extracts to a folder first passes every entry it extracts
 * through EnsureEntryInsideFolder, which throws before an entry that would resolve outside that
 * folder is written. BackUpFolderToEltAndDelete stores a folder under Parent\Name in an existing
 * archive. UnZipELTFolderToWorkArea extracts such a folder, lifts it to the work area root and
 * merges it through others.other.MergeTwoFolder.
 */
using System.IO;
using Ionic.Zip;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace C_Zip
{
    public class ZipClass
    {
        /// <summary>
        /// The archive is built in memory and nothing is written until Save at the end. Paths that
        /// do not exist are skipped without notice. Without KeepDirStructureFlag every file goes to
        /// the archive root, so two files with the same name from different folders map to the same
        /// entry name.
        /// </summary>
        public void AddFileToNewZipFile(List<string> FilesToZip, string ZipFileName, string PassWord, bool KeepDirStructureFlag)
        {
            using (ZipFile zip = new ZipFile())
            {
                // Encryption is turned on only for a non-empty password. It is set before the loop
                // so the files added below are written with it.
                if (PassWord != "")
                {
                    zip.Password = PassWord;
                    zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                }


                foreach (var FileFullPath in FilesToZip)
                {
                    //Check if path exist
                    if (File.Exists(FileFullPath))
                    {
                        if (KeepDirStructureFlag)
                        {
                            zip.AddFile(FileFullPath);
                        }
                        else
                        {
                            zip.AddFile(FileFullPath, "");
                        }
                    }
                }
                zip.Save(ZipFileName);
            }
        }

        /// <summary>
        /// Opens an archive that must already exist and replaces everything under Parent\Name with
        /// the current contents of FolderPathToBackup. The source is deleted only after the using
        /// block has saved and closed the archive, so an exception while saving leaves the source
        /// folder in place.
        /// </summary>
        public void BackUpFolderToEltAndDelete(string FolderPathToBackup, string FolderNameInZip, string ParentFolderInZip, string ZipFile,
            bool DeleteSource)
        {
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(ZipFile))
            {
                // For example, "A\B" and "C" give "A\B\C". Entry names use '/', so the check below
                // tests the prefix "A/B/C/": "A/B/C/x.txt" is removed, while the trailing slash
                // keeps "A/B/CD/y.txt".
                string path = ParentFolderInZip + "\\" + FolderNameInZip;
                //遍历并删除已经存在的文件夹
                for (int i = zip.Count - 1; i >= 0; i--)
                {
                    ZipEntry entry = zip[i];
                    // Only the entries under Parent/Name/ are removed, so the other folders under
                    // ParentFolderInZip stay. The loop runs backwards so that removing an entry
                    // does not shift entries not yet visited.
                    if (entry.FileName.StartsWith(path.Replace("\\", "/") + "/"))
                        zip.RemoveEntry(entry.FileName);
                }
                // The folder's files and subfolders are added under the same Parent\Name path that
                // was just cleared.
                zip.AddDirectory(FolderPathToBackup, path);
                zip.Save();
            }

            if (DeleteSource)
            {
                Directory.Delete(FolderPathToBackup, true);
            }
        }

        /// <summary>
        /// Clears WorkArea\Parent first so files from an earlier run are not mixed in, and extracts
        /// the matching entries under WorkArea. It then lifts WorkArea\Parent\Name up to
        /// WorkArea\Name, merging if that folder already exists, and finally deletes
        /// WorkArea\Parent.
        /// </summary>
        public void UnZipELTFolderToWorkArea(string WorkAreaPathToUnZip, string FolderNameInZip, string ParentFolderInZip, string ZipFile)
        {

            //Delete the folder from CompToolWorkArea if it exists.
            if (Directory.Exists(WorkAreaPathToUnZip + "\\" + ParentFolderInZip))
            {
                Directory.Delete(WorkAreaPathToUnZip + "\\" + ParentFolderInZip, true);
            }

            //Unzip the folder back to CompToolWorkArea
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(ZipFile))
            {
                // This is a substring test on the whole entry name, so a FolderNameInZip of "C"
                // also selects entries under "ABC/" or files whose names contain "C".
                var Filelists = from e in zip.Entries
                                where e.FileName.Contains(FolderNameInZip)
                                select e;
                foreach (ZipEntry e in Filelists)
                {
                    EnsureEntryInsideFolder(WorkAreaPathToUnZip, e);
                    e.Extract(WorkAreaPathToUnZip);
                }
            }

            if (Directory.Exists(WorkAreaPathToUnZip + "\\" + ParentFolderInZip))
            {
                //存在ELT\Tools\Default
                if (Directory.Exists(WorkAreaPathToUnZip + "\\" + ParentFolderInZip + "\\" + FolderNameInZip))
                {
                    // Directory.Move throws when the destination already exists, so an existing
                    // WorkArea\Name is merged into instead of replaced.
                    if (Directory.Exists(WorkAreaPathToUnZip + "\\" + FolderNameInZip))
                    {
                        DirectoryInfo d1 = new DirectoryInfo(WorkAreaPathToUnZip + "\\" + ParentFolderInZip + "\\" + FolderNameInZip);
                        DirectoryInfo d2 = new DirectoryInfo(WorkAreaPathToUnZip + "\\" + FolderNameInZip);
                        // Files with the same name in d2 are overwritten by those from d1. d1
                        // itself is removed by the delete of the parent folder below.
                        others.other.MergeTwoFolder(d1, d2);

                    }
                    else
                    {
                        Directory.Move(WorkAreaPathToUnZip + "\\" + ParentFolderInZip + "\\" + FolderNameInZip, WorkAreaPathToUnZip + "\\" + FolderNameInZip);
                    }
                }

                // Removes the whole parent folder, including any other matched entries that were
                // extracted there.
                Directory.Delete(WorkAreaPathToUnZip + "\\" + ParentFolderInZip, true);
            }

        }

        /// <summary>
        /// Both the input file and the archive must exist; otherwise an Exception carrying the path
        /// is thrown before the archive is opened. UpdateItem with "" places the file at the
        /// archive root, replacing an entry of the same name or adding a new one. The archive
        /// comment is overwritten each time.
        /// </summary>
        public void AddFileToOldZipFile(string File, string ZipFileName, string ZipComment)
        {
            string ErrorMessage = "";

            if (System.IO.File.Exists(File))
            {
                string fullpath = System.IO.Path.GetDirectoryName(File);
                string file_with_ext = System.IO.Path.GetFileName(File);
                string file_without_ext = System.IO.Path.GetFileNameWithoutExtension(File);
                string ext_only = System.IO.Path.GetExtension(File);
            }
            else
            {
                ErrorMessage = ErrorMessage + "Input file not exist: " + File + "\n\r";
                throw new Exception(ErrorMessage);
            }

            if (!System.IO.File.Exists(ZipFileName))
            {
                ErrorMessage = ErrorMessage + "Output Zip file path error: " + ZipFileName + "\n\r";
                throw new Exception(ErrorMessage);
            }

            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                zip.UpdateItem(File, "");
                zip.Comment = ZipComment;
                zip.Save();
            }
        }

        /// <summary>
        /// Same as the overload above, but the password and AES-256 are set on the archive before
        /// UpdateItem, so the updated entry is written with them.
        /// </summary>
        public void AddFileToOldZipFile(string File, string ZipFileName, string ZipComment, string Pass)
        {
            string ErrorMessage = "";

            if (System.IO.File.Exists(File))
            {
                string fullpath = System.IO.Path.GetDirectoryName(File);
                string file_with_ext = System.IO.Path.GetFileName(File);
                string file_without_ext = System.IO.Path.GetFileNameWithoutExtension(File);
                string ext_only = System.IO.Path.GetExtension(File);
            }
            else
            {
                ErrorMessage = ErrorMessage + "Input file not exist: " + File + "\n\r";
                throw new Exception(ErrorMessage);
            }

            if (!System.IO.File.Exists(ZipFileName))
            {
                ErrorMessage = ErrorMessage + "Output Zip file path error: " + ZipFileName + "\n\r";
                throw new Exception(ErrorMessage);
            }

            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                zip.Password = Pass;
                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                zip.UpdateItem(File, "");
                zip.Comment = ZipComment;
                zip.Save();
            }
        }

        /// <summary>
        /// Matches on a substring of the full entry name, so "a.xml" also finds "dir/data.xml". The
        /// result is true if any entry matches.
        /// </summary>
        public bool FileExistInZip(string ZipFullPath, string FileToCheck)
        {
            bool Flag = false;
            using (ZipFile zip = ZipFile.Read(ZipFullPath))
            {
                foreach (ZipEntry e in zip)
                {
                    if (e.FileName.Contains(FileToCheck))
                    {
                        Flag = true;
                    }
                }
            }
            return Flag;
        }

        /// <summary>
        /// Each name must be the exact entry name as stored in the archive. A failure on one name,
        /// including the path check, is shown in a message box, and the loop goes on with the next
        /// name.
        /// </summary>
        public void UnZipFiles(List<string> FilesToUnZip, string ZipFileName, string UnZipPath, string Pass)
        {
            string ErrorMessage = "";
            if (!System.IO.File.Exists(ZipFileName))
            {
                ErrorMessage = ErrorMessage + "Zip file not exist:" + ZipFileName + "\n\r";
                throw new Exception(ErrorMessage);
            }

            if (!System.IO.Directory.Exists(UnZipPath))
            {
                ErrorMessage = ErrorMessage + "UnZip path not exist:" + UnZipPath + "\n\r";
                throw new Exception(ErrorMessage);
            }

            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                foreach (var FileToUnZip in FilesToUnZip)
                {
                    ZipEntry e = zip[FileToUnZip];
                    try
                    {
                        EnsureEntryInsideFolder(UnZipPath, e);
                        e.Password = Pass;
                        e.Extract(UnZipPath);
                    }
                    catch (Exception Ex)
                    {
                        System.Windows.Forms.MessageBox.Show(Ex.Message);
                    }
                }
            }
        }

        //把Zip包里面的某个特定的xml文件读成XML
        public static XElement UnZipFileToXElement(string File, string ZipFileName, string Pass)
        {
            // The whole entry is decompressed into memory, and the archive is closed before
            // parsing starts.
            System.IO.MemoryStream tempFileData = new System.IO.MemoryStream();
            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {

                ZipEntry e = zip[File];
                e.Password = Pass;
                e.Extract(tempFileData);
            }

            //写入数据之后会将指针定在结尾的位置，因此需要将指针重新指向开始的位置，方便再次
            //使用该数据
            tempFileData.Seek(0, System.IO.SeekOrigin.Begin);

            System.IO.StreamReader sr = new System.IO.StreamReader(tempFileData);
            // Throws if the entry's text is not well-formed XML.
            XElement XEle = XElement.Load(sr);
            return XEle;
        }

        //把Zip包里面的某个特定的xml文件读成XML
        public XElement unZipFileToXElement(string File, string ZipFileName, string Pass)
        {
            // Same steps as the static UnZipFileToXElement, available on an instance.
            System.IO.MemoryStream tempFileData = new System.IO.MemoryStream();
            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                ZipEntry e = zip[File];
                e.Password = Pass;
                e.Extract(tempFileData);
            }

            //写入数据之后会将指针定在结尾的位置，因此需要将指针重新指向开始的位置，方便再次
            //使用该数据
            tempFileData.Seek(0, System.IO.SeekOrigin.Begin);

            System.IO.StreamReader sr = new System.IO.StreamReader(tempFileData);
            XElement XEle = XElement.Load(sr);
            return XEle;
        }

        /// <summary>
        /// Extracts every entry with the same password. The path check runs per entry, so an entry
        /// that resolves outside the folder throws partway through, after the earlier entries have
        /// already been written.
        /// </summary>
        public void unZipFiles(string TargetFolder, string ZipFileName, string Pass)
        {
            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                foreach (ZipEntry e in zip)
                {
                    EnsureEntryInsideFolder(TargetFolder, e);
                    e.Password = Pass;
                    e.Extract(TargetFolder);
                }
            }
        }

        /// <summary>
        /// The name must be the exact entry name. The change reaches disk only through Save.
        /// </summary>
        public void DeleteFileFromZip(string FileNameToBeDelete, string ZipFileName, string Pass)
        {
            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                zip.Password = Pass;
                zip.RemoveEntry(FileNameToBeDelete);
                zip.Save();
            }
        }

        //把Zip包里面的某个特定的文本文件读成String
        public string UnZipFileToString(string File, string ZipFileName, string Pass)
        {
            // The text is decoded by StreamReader's default, which is UTF-8 unless a byte order
            // mark says otherwise.
            System.IO.MemoryStream tempFileData = new System.IO.MemoryStream();
            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                ZipEntry e = zip[File];
                e.Password = Pass;
                e.Extract(tempFileData);
            }

            //写入数据之后会将指针定在结尾的位置，因此需要将指针重新指向开始的位置，方便再次
            //使用该数据
            tempFileData.Seek(0, System.IO.SeekOrigin.Begin);

            System.IO.StreamReader sr = new System.IO.StreamReader(tempFileData);
            return sr.ReadToEnd();
        }

        //解压文件，通过包含名字的方式
        public void UnZipFilebyName(string FileToUnZip, string ZipFileName, string UnZipPath)
        {
            // Every entry whose name contains FileToUnZip is extracted, so "a.txt" matches both
            // "x/a.txt" and "ba.txt". Existing files in UnZipPath are overwritten without a
            // prompt.
            string ErrorMessage = "";
            if (!System.IO.File.Exists(ZipFileName))
            {
                ErrorMessage = ErrorMessage + "Zip file not exist:" + ZipFileName + "\n\r";
                throw new Exception(ErrorMessage);
            }

            if (!System.IO.Directory.Exists(UnZipPath))
            {
                ErrorMessage = ErrorMessage + "UnZip path not exist:" + UnZipPath + "\n\r";
                throw new Exception(ErrorMessage);
            }

            using (ZipFile zip = ZipFile.Read(ZipFileName))
            {
                foreach (ZipEntry e in zip)
                {
                    if (e.FileName.Contains(FileToUnZip))
                    {
                        EnsureEntryInsideFolder(UnZipPath, e);
                        e.Extract(UnZipPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves where an entry would land and throws IOException if that lies outside
        /// BaseFolder. For example, with BaseFolder C:\work, "sub/a.txt" resolves to
        /// C:\work\sub\a.txt and passes, while "../x.txt" resolves to C:\x.txt and throws.
        /// </summary>
        private static void EnsureEntryInsideFolder(string BaseFolder, ZipEntry e)
        {
            // An empty or null folder means the current directory, which matches where extraction
            // to an empty path would go.
            string root = Path.GetFullPath(string.IsNullOrEmpty(BaseFolder) ? "." : BaseFolder);
            // The trailing separator keeps a sibling such as C:\work2 from passing the prefix test
            // for C:\work.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, e.FileName.Replace('/', Path.DirectorySeparatorChar)));
            // The comparison ignores case because Windows paths are case-insensitive.
            if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry path is outside the extraction folder: " + e.FileName);
        }

    }
}
