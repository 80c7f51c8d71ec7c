/*
 * Runs a version-control command-line tool's add and edit commands on a content file, and gathers
 * what they print into the static consoleText log and a progress popup.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Clunky {
    internal class TheVersions {

        public static string consoleText = "";
        public static void ClearConsoleText () {
            consoleText = "";
        }

        /// <summary>
        /// Reads all standard output, then all standard error, and trims both. It builds a report
        /// of the command plus any non-empty sections before waiting for exit, then appends that
        /// report to consoleText and returns it.
        /// </summary>
        private static string RunCommand ( string cmdLine, string arguments ) {
            string retVal = "Command:\n" + cmdLine + " " + arguments + "\n\n";
            Process pProcess = new Process();
            pProcess.StartInfo.UseShellExecute = false;
            pProcess.StartInfo.RedirectStandardOutput = true;
            pProcess.StartInfo.RedirectStandardError = true;
            pProcess.StartInfo.FileName = cmdLine;
            pProcess.StartInfo.CreateNoWindow = false;
            pProcess.StartInfo.ErrorDialog = true;
            pProcess.StartInfo.Arguments = arguments;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            pProcess.Start();

            string output = StringUtil.RemoveLeadingAndTrailingWhitespace(pProcess.StandardOutput.ReadToEnd());
            string error = StringUtil.RemoveLeadingAndTrailingWhitespace(pProcess.StandardError.ReadToEnd());
            if ( output.Length > 0 ) {
                retVal += "Output:\n" + output + "\n";
            }
            if ( error.Length > 0 ) {
                retVal += "Errors:\n" + error + "\n";
            }
            pProcess.WaitForExit();
            consoleText += retVal;
            return retVal;
        }

        public static bool TryAddOrEditContent ( string contentRelLocation ) {
            if ( !FileSystem.IsProjectFound() ) {
                Popup.OhShit("content project not found :(");
                return false;
            }
            string filePath = FileSystem.GetContentFilePathInProject(contentRelLocation);
            // Embedded quotes are removed and a null path becomes empty, so the argument is always
            // a single quoted token.
            string quotedFilePath = "\"" + (filePath ?? "").Replace("\"", "") + "\"";

            string diableThis_CommandPath = "\"C:\\Program Files\\Perforce\\p4.exe\"";
            ProgressPopup progress = Popup.HoldOnASec("Accessing version control...");
            // Add runs before edit, and both reports go to the popup. The method returns true
            // whenever the project was found, whatever the commands printed.
            string versionOutputString = RunCommand(diableThis_CommandPath, "add " + quotedFilePath);
            versionOutputString += RunCommand(diableThis_CommandPath, "edit " + quotedFilePath);
            progress.MessageText += "\n" + versionOutputString;
            progress.SetToDone();
            return true;
        }
    }
}
