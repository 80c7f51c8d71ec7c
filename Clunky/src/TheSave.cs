using System;
using System.Linq;

namespace Clunky
{
    /// <summary>
    /// Helpers for managing the game's save file
    /// </summary>
    public static class TheSave
    {
        /// <summary>
        /// Fires when we receive a load game event from the game
        /// </summary>
        public delegate void OnLoadGameDelegate(); public static OnSaveGameDelegate onLoadDelegate = null;

        /// <summary>
        /// Fires when we receive a save game event from the game
        /// </summary>
        public delegate void OnSaveGameDelegate(); public static OnSaveGameDelegate onSaveDelegate = null;

        /// <summary>
        /// Saver/loader for creating and reading save files
        /// </summary>
        public static SaverLoader saverLoader = null;

        /// <summary>
        /// Debug for allowing inventory contents to persist on level load in editor
        /// </summary>
        private static bool isLoadedPendingStart = false;

        /// <summary>
        /// True when a save is loaded during gameplay in editor
        /// </summary>
        public static bool IsLoadedPendingStart
        {
            get { return isLoadedPendingStart; }
        }

        /// <summary>
        /// Where the game acutally saves to
        /// </summary>
        public static string saveFilePath = "saves/game.save";

        /// <summary>
        /// Save function. Saves data to saveFilePath.
        /// </summary>
        public static void SaveGame()
        {
            XmlSavey assSavey = new XmlSavey();
            // Writing to a .tmp file next to the save means a write that fails partway never
            // touches the real save.
            string tmpFilename = System.IO.Path.ChangeExtension( saveFilePath, "tmp" );
            if( assSavey.Open_NoVersionControl( tmpFilename, true ) )
            {
                // write assets
                saverLoader.Save( assSavey );

                assSavey.Close();

                // Close runs before the error check so the file is complete on disk before it is
                // copied over.
                if( !assSavey.HasFoundError() ) // Don't update the save file just yet unless we are 100% sure it is valid
                {
                    System.IO.File.Copy( tmpFilename, saveFilePath, true );
                }
                // The temp file is deleted whether or not it was good, and the save callback fires
                // even when the copy was skipped.
                System.IO.File.Delete( tmpFilename );

                if( onSaveDelegate != null ) { onSaveDelegate(); }
            }
        }

        /// <summary>
        /// Lets you know if a save file exists already
        /// </summary>
        public static bool CheckHasSave()
        {
            return System.IO.File.Exists( saveFilePath );
        }

        /// <summary>
        /// Creates a copy of the current save file.
        /// </summary>
        public static void BackupSave()
        {
            if( !CheckHasSave() )
            {
                return;
            }

            // Backups always go under "saves/backups" whatever saveFilePath is set to.
            string saveFileDir = System.IO.Path.Combine( "saves", "backups" );
            if( !System.IO.Directory.Exists( saveFileDir ) )
            {
                System.IO.Directory.CreateDirectory( saveFileDir );
            }

            var existingFiles = System.IO.Directory.EnumerateFiles( saveFileDir );
            int maxExistingBackupIndex = 0;
            string backupPrefix = "backup";
            string backupExtension = ".save";
            int backupFileNameStartIndex = backupPrefix.Length;
            // Characters around the number: "backup12.save" is 13 long, 13 minus 11 leaves 2
            // characters starting at index 6, which is "12".
            int backupFileNameEndExcludeLength = backupPrefix.Length + backupExtension.Length;
            foreach( var filepath in existingFiles )
            {
                string filename = System.IO.Path.GetFileName( filepath );
                bool nameStartsWithBackupPrefix = filename.StartsWith( backupPrefix );
                // Skips "backup.save", which has no number between the prefix and the extension.
                bool nameIsAlsoOnlyTheBackupPrefix = filename.Length <= backupFileNameEndExcludeLength;
                bool nameEndsWithBackupExtension = filename.EndsWith( backupExtension );

                if( nameStartsWithBackupPrefix && nameEndsWithBackupExtension && !nameIsAlsoOnlyTheBackupPrefix )
                {
                    string numStr = filename.Substring( backupFileNameStartIndex, filename.Length - backupFileNameEndExcludeLength );
                    int numOfFile = 0;
                    // Names whose middle is not an integer, such as "backupA.save", are ignored.
                    if( int.TryParse( numStr, out numOfFile ) )
                    {
                        maxExistingBackupIndex = Math.Max( maxExistingBackupIndex, numOfFile );
                    }
                }
            }

            // Numbering carries on after the highest one found, so gaps are never filled: with
            // backup1 and backup5 the next is backup6. It starts at backup1.
            string backupFilename = System.IO.Path.Combine( saveFileDir, backupPrefix + ( maxExistingBackupIndex + 1 ) + backupExtension );
            // No overwrite flag, so this throws if the target file already exists.
            System.IO.File.Copy( saveFilePath, backupFilename );
        }

        /// <summary>
        /// Deletes the save file in its entirety.
        /// </summary>
        public static void DeleteSave()
        {
            if( CheckHasSave() )
            {
                System.IO.File.Delete( saveFilePath );
            }
        }

        /// <summary>
        /// Loads a saved game and returns a string for any error that occurs - otherwise returns null
        /// </summary>
        public static string LoadGame()
        {
            if( CheckHasSave() )
            {
                XmlLoady assLoady = new XmlLoady();                
                if( assLoady.Open( saveFilePath, true ) == XmlLoady.Result.ShitsOK )
                {
                    XmlLoady.TagBlock tempTagBlock = null;
                    assLoady.BeginReadingNextTagBlock( out tempTagBlock ); //see whether this xml file is for this saverloader
                    // The root tag is checked first so a file from some other saver is rejected
                    // before any data is applied.
                    if( tempTagBlock == null || tempTagBlock.name != saverLoader.tagName )
                    {
                        assLoady.Error( "root tag " + saverLoader.tagName + " not found" );
                        string rootError = null;
                        // The error just recorded is read back so the caller gets it as the return
                        // value.
                        assLoady.GetError( out rootError );
                        assLoady.Close();
                        return rootError;
                    }

                    saverLoader.Load( assLoady );
                    string loadError = null;
                    assLoady.GetError( out loadError );
                    assLoady.Close();
                    if( !string.IsNullOrEmpty( loadError ) )
                    {
                        return loadError;
                    }

                    // The flag is true only while the load callback runs, so handlers can tell a
                    // save-driven load apart from a normal one.
                    isLoadedPendingStart = true;

                    if( onLoadDelegate != null ) { onLoadDelegate(); }

                    isLoadedPendingStart = false;

                    return null;
                }
                else
                {
                    assLoady.Close();
                    return "Failed to load save file.";
                }
            }

            return "Save file does not exist.";
        }

    }
}
