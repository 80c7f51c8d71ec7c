/*
 * Wraps Windows Forms message boxes, file and folder pickers and a text prompt for use from a game
 * window. Most methods record whether the game is fullscreen, switch to windowed mode so the
 * dialog can be seen, and restore the earlier mode once the dialog closes. HoldOnASec is the
 * exception: it leaves windowed mode on and hands its progress popup back to the caller.
 * ChooseFileToEdit and ChooseSaveLocation limit picks to the project's content folder and return
 * paths relative to it. They return null when the user cancels or the choice is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Clunky
{
    public static class Popup
    {
        /// <summary>
        /// Windowed mode is not restored here; the caller gets the popup to update and close.
        /// </summary>
        public static ProgressPopup HoldOnASec(string message)
        {
            TheGraphics.SetFullScreen(false);
            ProgressPopup popup = new ProgressPopup();
            popup.MessageText = message;
            popup.Show();
            return popup;
        }

        public static void HeyGuessWhat(string message)
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            MessageBox.Show(message, "Hey guess what...");
            TheGraphics.SetFullScreen(isFull);
        }

        public static void OhShit(string message)
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            MessageBox.Show(message, "Error");
            TheGraphics.SetFullScreen(isFull);
        }

        /// <summary>
        /// True only for Yes; any other way of closing the box counts as no.
        /// </summary>
        public static bool Ask(string message)
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            DialogResult result = MessageBox.Show(message, "Decision Time!", MessageBoxButtons.YesNo);
            TheGraphics.SetFullScreen(isFull);
            return (result == DialogResult.Yes);
        }

        /// <summary>
        /// True only when OK is pressed.
        /// </summary>
        public static bool WaitAreYouReallySure(string message)
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            DialogResult result = MessageBox.Show(message, "Wait, are you really sure...", MessageBoxButtons.OKCancel);
            TheGraphics.SetFullScreen(isFull);
            return (result == DialogResult.OK);
        }

        private static OpenFileDialog CreateOpenFileDialog(string titleBarText, string contentDir = null, string filterString = null)
        {
            OpenFileDialog theFileDialog = new OpenFileDialog();
            // A caller's filter is joined to the catch-all entry with a pipe; with null, only the
            // all-files entry is offered.
            theFileDialog.Filter = filterString + ((filterString != null) ? "|" : "") + "All files (*.*)|*.*";
            theFileDialog.FilterIndex = 0;
            theFileDialog.RestoreDirectory = true;
            theFileDialog.Multiselect = false;
            theFileDialog.CheckFileExists = true;
            theFileDialog.CheckPathExists = true;
            theFileDialog.ShowReadOnly = false;
            theFileDialog.Title = titleBarText;
            // An explicit folder wins. Otherwise the project's content save location is used when
            // a project exists, and the dialog's own default when it does not.
            if (contentDir != null)
            {
                theFileDialog.InitialDirectory = contentDir;
            }
            else if (FileSystem.IsProjectFound())
            {
                theFileDialog.InitialDirectory = FileSystem.SaveContentLocation;
            }
            return theFileDialog;
        }

        public static string ChooseExistingFile(string titleBarText, string contentDir = null, string filterString = null)
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            OpenFileDialog theFileDialog = CreateOpenFileDialog(titleBarText, contentDir, filterString);
            theFileDialog.CheckFileExists = true;
            DialogResult result = theFileDialog.ShowDialog();
            TheGraphics.SetFullScreen(isFull);
            if (result == DialogResult.OK)
            {
                return theFileDialog.FileName;
            }
            return null;
        }

        public static string ChooseExistingOrNewFile(string titleBarText, string contentDir = null, string filterString = null)
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            OpenFileDialog theFileDialog = CreateOpenFileDialog(titleBarText, contentDir, filterString);
            // Allows typing a name that does not exist yet, which ChooseSaveLocation relies on to
            // create new files.
            theFileDialog.CheckFileExists = false;
            DialogResult result = theFileDialog.ShowDialog();
            TheGraphics.SetFullScreen(isFull);
            if (result == DialogResult.OK)
            {
                return theFileDialog.FileName;
            }
            return null;
        }

        public static string GimmeAString(string message, string defaultText = null)
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            InputPopup popup = new InputPopup();
            popup.Text = message;
            if (defaultText != null)
            {
                popup.textBox1.Text = defaultText;
            }
            Game.StartForceModal();
            DialogResult result = popup.ShowDialog();
            Game.StopForceModal();
            TheGraphics.SetFullScreen(isFull);
            // OK returns the box text as typed, possibly empty; any other result gives null.
            if (result == DialogResult.OK)
            {
                return popup.textBox1.Text;
            }
            return null;
        }

        public static string ChooseFileToEdit(string contentSubDir = null)
        {
            

            if (!FileSystem.IsProjectFound())
            {
                OhShit("The project was not found for loading/saving files");
                return null;
            }

            string startContentDir = FileSystem.SaveContentLocation;
            if (contentSubDir != null)
            {
                startContentDir = Path.Combine(startContentDir, contentSubDir);
            }
            // The trailing separator makes the prefix check end at a folder boundary and leaves no
            // leading separator after stripping. For example, Content plus Levels becomes
            // Content/Levels/, and a pick of Content/Levels/a.lvl comes back as a.lvl.
            if (!startContentDir.EndsWith("" + Path.DirectorySeparatorChar))
            {
                startContentDir = startContentDir + Path.DirectorySeparatorChar;
            }
            string savefileName = ChooseExistingFile("Choose file to load", startContentDir);
            if (savefileName == null)
            {
                return null;
            }
            // Files outside the folder, including ones in a sibling folder whose name merely
            // starts the same way, are refused with an error box.
            if (!savefileName.StartsWith(startContentDir))
            {
                OhShit("Cannot load/save files unless they are in the required directory: " + startContentDir);
                return null;
            }
            else
            {
                savefileName = savefileName.Remove(0, startContentDir.Length);
                if (string.IsNullOrWhiteSpace(savefileName))
                {
                    return null;
                }
                else
                {
                    return savefileName;
                }
            }
        }

        public static string ChooseSaveLocation(string contentSubDir = null, string fileExtension = null)
        {
            

            if (!FileSystem.IsProjectFound())
            {
                OhShit("The project was not found for loading/saving files");
                return null;
            }

            string startContentDir = FileSystem.SaveContentLocation;
            if (contentSubDir != null)
            {
                startContentDir = Path.Combine(startContentDir, contentSubDir);
            }
            if (!startContentDir.EndsWith("" + Path.DirectorySeparatorChar))
            {
                startContentDir = startContentDir + Path.DirectorySeparatorChar;
            }
            string savefileName = ChooseExistingOrNewFile("Choose filename to save file", startContentDir);
            if (savefileName == null)
            {
                return null;
            }
            if (!savefileName.StartsWith(startContentDir))
            {
                OhShit("Cannot load/save files unless they are in the content directory: " + startContentDir);
                return null;
            }
            else
            {
                // The overwrite confirmation comes before the extension checks, so a confirmed
                // overwrite can still be refused below.
                bool alreadyExists = File.Exists(savefileName);
                if (alreadyExists && (!WaitAreYouReallySure("Overwrite existing file? " + savefileName)))
                {
                    return null;
                }
                else
                {
                    savefileName = savefileName.Remove(0, startContentDir.Length);
                    if (string.IsNullOrWhiteSpace(savefileName))
                    {
                        return null;
                    }
                    else
                    {
                        // With a required extension, a matching one is stripped from the result
                        // (castle.lvl with .lvl returns castle) and a different one is refused. A
                        // name with no extension is accepted only when it names a new file.
                        if (fileExtension != null)
                        {
                            string foundExt = Path.GetExtension(savefileName);
                            if (!string.IsNullOrEmpty(foundExt))
                            {
                                if (foundExt == fileExtension)
                                {
                                    savefileName = savefileName.Substring(0, savefileName.Length - foundExt.Length);
                                }
                                else
                                {
                                    OhShit("Bad file extension: " + foundExt + "  The extension must be " + fileExtension);
                                    return null;
                                }
                            }
                            else
                            {
                                if (alreadyExists)
                                {
                                    OhShit("To save over a file the extension must be " + fileExtension);
                                    return null;
                                }
                            }
                        }

                        return savefileName;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the chosen full folder path, or null on cancel.
        /// </summary>
        public static string ChooseFolder()
        {
            bool isFull = TheGraphics.IsFullScreen;
            TheGraphics.SetFullScreen(false);
            FolderBrowserDialog theFolderDialog = new FolderBrowserDialog();
            DialogResult result = theFolderDialog.ShowDialog();
            TheGraphics.SetFullScreen(isFull);
            if (result == DialogResult.OK)
            {
                return theFolderDialog.SelectedPath;
            }
            return null;
        }

    }
}
