/*
 * Maps content-relative paths to a local Content folder and to a content project folder, opens
 * streams for loading and saving, and lists or validates file names. Init must run first: it reads
 * ContentProjectDir.txt through the load path and stores that folder only if it exists. Saves are
 * written under Content with OpenContentStreamForSave, and CommitSaveContent then copies the
 * written file to the same relative path in the project folder, so both calls must use the same
 * relative location.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace Clunky
{
    public enum FileFindMode
    {
        Recursive,
        CurrentFolderAndImmediateChildFolders
    }

    public static class FileSystem
    {
        /// <summary>
        /// Empty until Init stores an existing project directory.
        /// </summary>
        public static string SaveContentLocation
        {
            get { return contentProjectLocation; }
        }
        public static bool IsProjectFound()
        {
            return !contentProjectLocation.Equals("");
        }
        /// <summary>
        /// With no project found, the folder is empty and Path.Combine returns the relative
        /// location unchanged.
        /// </summary>
        public static string GetContentFilePathInProject(string contentRelLocation)
        {
            return Path.Combine(contentProjectLocation, contentRelLocation);
        }
        /// <summary>
        /// Prefixes the Content folder; both loading and local saving go through this path.
        /// </summary>
        public static string GetContentFilePath(string contentRelLocation)
        {
            return Path.Combine("Content", contentRelLocation);
        }
        /// <summary>
        /// Trims the whitespace around the file's text and keeps it only if it is non-empty and
        /// names an existing directory; otherwise the project stays unfound and no message is
        /// shown. A popup appears only when the file cannot be opened.
        /// </summary>
        public static void Init()
        {
            string failMessage = "";
            Stream stream = OpenContentStreamForLoad("ContentProjectDir.txt", out failMessage);
            if (stream != null)
            {
                StreamReader reader = new StreamReader(stream);
                string content = reader.ReadToEnd();
                content = StringUtil.RemoveLeadingAndTrailingWhitespace(content);
                if (!content.Equals("") && Directory.Exists(content))
                {
                    contentProjectLocation = content;
                }
            }
            else
            {
                Popup.OhShit("Can't initialize content file saving, cannot read file ContentProjectDir.txt (error message: " + failMessage + ")");
            }
        }
        /// <summary>
        /// Process-relative locations are opened directly as read-only files that others may also
        /// read; all others go through AssetStorage under Content. Any exception becomes a null
        /// stream plus its message; on success failMessage is empty.
        /// </summary>
        public static Stream OpenContentStreamForLoad(string contentRelLocation, out string failMessage, bool isLocationProcessRelative = false)
        {
            string resultLocation = isLocationProcessRelative ? contentRelLocation : GetContentFilePath(contentRelLocation);
            Stream result = null;
            failMessage = "";
            try
            {
                if (isLocationProcessRelative)
                {
                    result = new FileStream(resultLocation, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                else
                {
                    result = AssetStorage.OpenStream(resultLocation);
                }
            }
            catch (Exception e)
            {
                failMessage = e.Message;
            }
            return result;
        }
        /// <summary>
        /// Registers the file with TheVersions before opening it, so the change is recorded even if
        /// the open then fails.
        /// </summary>
        public static Stream OpenContentStreamForSave(string contentRelLocation, out string failMessage)
        {
            TheVersions.TryAddOrEditContent(contentRelLocation);
            return OpenContentStreamForSave_NoVersionControl(contentRelLocation, out failMessage);
        }
        public static Stream OpenContentStreamForSave_NoVersionControl(string contentRelLocation, out string failMessage, bool isLocationProcessRelative = false)
        {
            string resultLocation = isLocationProcessRelative ? contentRelLocation : GetContentFilePath(contentRelLocation);
            Stream result = null;
            failMessage = "";
            try
            {
                // Creates any missing folders. FileMode.Create then truncates an existing file,
                // and FileShare.None keeps others out until the stream is closed.
                Directory.CreateDirectory(Path.GetDirectoryName(resultLocation));
                result = new FileStream(resultLocation, FileMode.Create, FileAccess.Write, FileShare.None);
            }
            catch (Exception e)
            {
                failMessage = e.Message;
                return null;
            }
            return result;
        }
        /// <summary>
        /// Call after the save stream is closed, since that stream holds the file exclusively. The
        /// file under Content is copied over the file at the same place in the project, creating
        /// folders as needed.
        /// </summary>
        public static void CommitSaveContent(string contentRelLocation)
        {
            if (!IsProjectFound())
            {
                Popup.OhShit("Can't save to project, project not found");
                return;
            }
            string saveLocation = GetContentFilePath(contentRelLocation);
            if (!File.Exists(saveLocation))
            {
                Popup.OhShit("File save failed, no file exists");
                return;
            }

            string newLocation = GetContentFilePathInProject(contentRelLocation);
            Directory.CreateDirectory(Path.GetDirectoryName(newLocation));
            File.Copy(saveLocation, newLocation, true);
        }
        /// <summary>
        /// Appends to results, without clearing it, the paths of matching files relative to
        /// rootPath with the extension removed; an extension without a leading dot gets one.
        /// Example: rootPath "maps", extension "level" and file maps/town/a.level found recursively
        /// give town/a, joined with the platform separator. A missing rootPath adds nothing.
        /// </summary>
        public static void GatherFileLocations(string extension, string rootPath, FileFindMode findMode, List<string> results)
        {
            if (extension.First() != '.')
            {
                extension = "." + extension;
            }
            SearchOption searchOption = SearchOption.TopDirectoryOnly;
            switch (findMode)
            {
                case FileFindMode.Recursive:
                    searchOption = SearchOption.AllDirectories;
                    break;
                case FileFindMode.CurrentFolderAndImmediateChildFolders:
                    // The top folder is searched here; files in the immediate child folders are
                    // added after the search below.
                    searchOption = SearchOption.TopDirectoryOnly;
                    break;
            }
            if (!Directory.Exists(rootPath))
            {
                return;
            }
            var paths = Directory.EnumerateFiles(rootPath, "*" + extension, searchOption);
            // Adds the files directly inside each child folder, one level deep, after the
            // top-level files.
            if (findMode == FileFindMode.CurrentFolderAndImmediateChildFolders)
            {
                paths = paths.Concat(Directory.EnumerateDirectories(rootPath).SelectMany(dir => Directory.EnumerateFiles(dir, "*" + extension, SearchOption.TopDirectoryOnly)));
            }
            string absoluteRootPath = rootPath;
            // A trailing separator keeps the stripped relative path from starting with one.
            if (!absoluteRootPath.EndsWith("" + Path.DirectorySeparatorChar))
            {
                absoluteRootPath += Path.DirectorySeparatorChar;
            }
            foreach (var path in paths)
            {
                string relativePath = path;
                if (extension.Length > 0 && relativePath.EndsWith(extension))
                {
                    relativePath = relativePath.Substring(0, path.Length - extension.Length);
                }
                if (relativePath.StartsWith(absoluteRootPath))
                {
                    relativePath = relativePath.Substring(absoluteRootPath.Length);
                }
                results.Add(relativePath);
            }
        }
        /// <summary>
        /// Trims the text and rejects it if empty, then matches it against word characters, spaces
        /// and asterisks wrapped in StringUtil.RegExBegin and RegExEnd. The trimmed text is
        /// returned even when validation fails.
        /// </summary>
        public static bool ValidateName(string text, out string wellformedText)
        {
            wellformedText = StringUtil.RemoveLeadingAndTrailingWhitespace(text);
            if (wellformedText != "")
            {
                // Regex "^[\w+ ]+$" requires exactly 1 match but allows for multiple of one letter
                string regEx = StringUtil.RegExBegin
                + @"[\w *]+" + StringUtil.RegExEnd;
                bool success = Regex.IsMatch(wellformedText, regEx);
                return success;
            }
            return false;
        }
        /// <summary>
        /// Returns the text before the last platform separator, without the separator, or "" when
        /// there is none; with '/' as separator, "a/b/c.xml" gives "a/b".
        /// </summary>
        public static string GetContainingPath(string filePath)
        {
            int lastSlashIndex = filePath.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastSlashIndex != -1)
                return filePath.Substring(0, lastSlashIndex);
            return "";
        }

        /// <summary>
        /// Empty means no project was found; IsProjectFound tests exactly this.
        /// </summary>
        private static string contentProjectLocation = "";
    }
}
