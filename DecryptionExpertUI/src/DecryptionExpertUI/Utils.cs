namespace NetmonDecryptionExpert
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Class contains methods that are used all over the UI.
    /// </summary>
    public static class Utils
    {
        /// <summary>        
        /// Function creates a directory if it does not exist.
        /// </summary>
        /// <param name="pathToSearch">Path of the directory to be checked for existence</param>
        /// <returns>True if the directory exists or is created. false if the directory does not exist and could not be created.</returns>
        public static bool CreateDirectoryIfNotExists(string pathToSearch)
        {
            // Get the directory when user has selected file.... not directory
            string directoryName = Utils.GetDirectory(pathToSearch);

            // If the directory does not exist create a new directory.
            if (!Directory.Exists(directoryName))
            {
                try
                {
                    Directory.CreateDirectory(directoryName);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the string to return the directory of the file.
        /// </summary>
        /// <param name="filePath">Path of the file</param>
        /// <returns>Directory of the file.</returns>
        public static string GetDirectory(string filePath)
        {
            string directory = string.Empty;

            if (!string.IsNullOrEmpty(filePath))
            {
                for (int i = filePath.Length - 1; i > 0; --i)
                {
                    if (filePath[i] == Path.DirectorySeparatorChar)
                    {
                        directory = filePath.Substring(0, i + 1);
                        break;
                    }
                }
            }

            return directory;
        }

        /// <summary>
        /// Checks whether a file can be created at the specified location.
        /// If User has insufficient privileges or the drive does not exist then creates file in temp drive 
        /// by extracting the file name from the filePath param.
        /// </summary>
        /// <param name="filePath">The location where the user wants to create the file</param>
        /// <returns>Path where the file is actually created.</returns>
        public static string CheckFileCreation(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return string.Empty;
            }

            // Local variables
            string tempFolderPath = Path.GetTempPath().Trim();
            string[] splitPath = filePath.Split(Path.DirectorySeparatorChar);
            
            // Create the file.
            try
            {
                StreamWriter testWriter = File.CreateText(filePath);
                testWriter.Close();

                File.Delete(filePath);
            }
            catch (UnauthorizedAccessException)
            {
                // User can't create the file to the specified location.
                // Show the message to the user.
                MessageBox.Show("User do not have sufficient privileges to create " + splitPath[splitPath.Length - 1] + " at " + filePath + "\nFile is created at: " + tempFolderPath);

                // Now change the file path.
                // Create teh file in temp folder.
                filePath = tempFolderPath + splitPath[splitPath.Length - 1];
            }
            catch (IOException)
            {
                // Drive/Folder does not exist.
                // Create the file in Temp folder
                filePath = tempFolderPath + splitPath[splitPath.Length - 1];
            }
            catch
            {
                // unknown error
                filePath = tempFolderPath + splitPath[splitPath.Length - 1];
            }

            return filePath;
        }

        /// <summary>
        /// Append one array to another
        /// </summary>
        /// <param name="originalArray">Original Array</param>
        /// <param name="arraytoAppend">Array to append</param>
        public static void AppendArray(ref byte[] originalArray, byte[] arraytoAppend)
        {
            if (originalArray != null && arraytoAppend != null)
            {
                byte[] combinedArray = new byte[originalArray.Length + arraytoAppend.Length];
                Array.Copy(originalArray, 0, combinedArray, 0, originalArray.Length);
                Array.Copy(arraytoAppend, 0, combinedArray, originalArray.Length, arraytoAppend.Length);

                originalArray = combinedArray;
            }
        }
    }
}
