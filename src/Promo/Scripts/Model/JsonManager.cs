// This class is used to save and cache the raw json content sent from the back-end.
//
// This class will keep all data in a single file.
//
// Ex. usage
// JsonManager.Save("Hello world!");
// JsonManager.Get(); // This will return the cached content or null.

using CrossPromo;
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace CrossPromo
{
    public class JsonManager
    {
        public JsonManager() { }

        /// <summary>
        /// Deletes the old file first, because OpenOrCreate writes over an existing file without
        /// shortening it, and shorter new content would leave stale bytes at the end. Failures are
        /// logged, not thrown.
        /// </summary>
        public static void Save(string content)
        {
            try
            {
                Delete();
                System.IO.Directory.CreateDirectory(StoragePath.persistentDataPath + "/mhxp");
                FileStream stream = File.Open (StoragePath.persistentDataPath + "/mhxp/data.json", FileMode.OpenOrCreate);
                // GetBytes does not emit a byte order mark, so the file holds plain UTF-8 even
                // though the encoding is created with one enabled.
                byte[] encoded = new UTF8Encoding (true).GetBytes (content);
                stream.Write (encoded, 0, encoded.Length);
                stream.Close ();
            }
            catch (Exception e)
            {
                Logger.Error("Failed to save data at " + StoragePath.persistentDataPath + "/mhxp/data.json. " + e.Message);
            }
        }

        /// <summary>
        /// Returns the whole file, or null when it is missing or cannot be read; callers treat null
        /// and empty content the same.
        /// </summary>
        public static string Get()
        {
            try
            {
                if (File.Exists(StoragePath.persistentDataPath + "/mhxp/data.json"))
                {
                    // If reading throws, the catch logs the path and message and null is returned.
                    StreamReader theReader = new StreamReader(StoragePath.persistentDataPath + "/mhxp/data.json");
                    string content = theReader.ReadToEnd();
                    theReader.Close();
                    return content;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to read data at " + StoragePath.persistentDataPath + "/mhxp/data.json. " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the file is missing; other failures are logged.
        /// </summary>
        public static void Delete()
        {
            try
            {
                if (File.Exists(StoragePath.persistentDataPath + "/mhxp/data.json"))
                {
                    File.Delete(StoragePath.persistentDataPath + "/mhxp/data.json");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to delete data at " + StoragePath.persistentDataPath + "/mhxp/data.json. " + e.Message);
            }
        }
    }
}
