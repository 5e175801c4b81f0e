/*
 * Helpers used across the program: finding an open Windows Forms window by its exact type,
 * splitting a path into its parts, and copying one folder tree into another. The zip code uses
 * MergeTwoFolder to fold an extracted folder into one that already exists.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;


namespace others
{
    class other
    {
        /// <summary>
        /// Compares exact runtime types, so a form of a derived type does not match. Returns the
        /// first match, or null if none is open; GetOpenForm below does the same.
        /// </summary>
        public static Form IsFormAlreadyOpen(Type FormType)
        {
            foreach (Form OpenForm in Application.OpenForms)
            {
                if (OpenForm.GetType() == FormType)
                    return OpenForm;
            }
            return null;
        }

        public static Form GetOpenForm(Type FormType)
        {
            foreach (Form OpenForm in Application.OpenForms)
            {
                if (OpenForm.GetType() == FormType)
                    return OpenForm;
            }
            return null;
        }

        /// <summary>
        /// Returns four strings in a fixed order, so callers index 0 to 3. For example, C:\a\b.txt
        /// gives C:\a, b.txt, b and .txt.
        /// </summary>
        public List<string> GetPathInfo(string FullPath)
        {
            List<string> list = new List<string>();

            //Get path
            string path = Path.GetDirectoryName(FullPath);
            list.Add(path);

            //Get file name with extension
            string filename_with_ext = Path.GetFileName(FullPath);
            list.Add(filename_with_ext);

            //Get file name without extension
            string filename_without_ext = Path.GetFileNameWithoutExtension(FullPath);
            list.Add(filename_without_ext);

            //Get extension only
            string ext_only = Path.GetExtension(FullPath);
            list.Add(ext_only);

            return list;
        }



        /// <summary>
        /// Copies the files at each level, then recurses into each subfolder; the source folder is
        /// left in place.
        /// </summary>
        public static void MergeTwoFolder(DirectoryInfo source, DirectoryInfo target)
        {
            // This case-insensitive check stops a folder from being merged into itself.
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }
            foreach (FileInfo file in source.GetFiles())
            {
                System.Console.WriteLine(@"Copying {0}\{1}", target.FullName, file.Name);
                // Overwrite is true, so a target file with the same name is replaced by the copy
                // from the source.
                file.CopyTo(Path.Combine(target.ToString(), file.Name), true);
            }
            foreach (DirectoryInfo sourceChildDirectory in source.GetDirectories())
            {
                // CreateSubdirectory also returns a folder that already exists, so existing target
                // subfolders are reused.
                DirectoryInfo targetChildDirectory = target.CreateSubdirectory(sourceChildDirectory.Name);
                MergeTwoFolder(sourceChildDirectory, targetChildDirectory);
            }
        }
    }
}
