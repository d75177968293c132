/*
 * Keeps promo images as files named by hash in an images folder under persistent data. Download
 * records the hash and either accepts a valid cached file or fetches the URL with one retry;
 * AssertAndSaveImage writes the bytes, checks them and then calls the callback. cleanup deletes
 * every file in the folder not recorded by this instance, so all of a load's images must go
 * through one instance before it is called.
 */
using CrossPromo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;

namespace CrossPromo
{
    public class ImageManager : MHObject
    {
        /// <summary>
        /// Every hash passed to Download on this instance, recorded before any check, so cleanup
        /// treats it as in use whether or not its download succeeds.
        /// </summary>
        public List<string> downloadedImages = new List<string>();

        public delegate void Callback();

        public ImageManager() { }

        /// <summary>
        /// A cached file counts only if it loads as a sprite with non-zero width and height; then
        /// the callback runs before Download returns. Otherwise any broken file is deleted and a
        /// download coroutine starts on the shared MonoBehaviour.
        /// </summary>
        public void Download(string imageURL, string fileHash, Callback callback)
        {
            downloadedImages.Add(fileHash);

            if (FileExists(fileHash))
            {
                Sprite sprite = ImageUtil.LoadSpriteFromFile(expandImageHash(fileHash));
                if (sprite != null && sprite.rect.width != 0 && sprite.rect.height != 0)
                {
                    Log("Successful load from cache " + imageURL);
                    callback();
                    return;
                }
                Log("Failed load from cache " + imageURL + ". Deleting this from cache!");
                System.IO.File.Delete(getFileDir() + "/" + fileHash);
            }

            MHObject.mono.StartCoroutine(DownloadRoutine(imageURL, fileHash, callback));
        }

        /// <summary>
        /// Two attempts at most, the second after a random 2 to 4 second wait; if both fail the
        /// callback is never invoked.
        /// </summary>
        IEnumerator DownloadRoutine(string imageURL, string fileHash, Callback callback)
        {
            // Attempt to download the image
            WWW www = new WWW(imageURL);
            yield return www;

            // Assert and save
            if (AssertAndSaveImage(www, fileHash, callback)) yield break;

            // Download failed and we can't read from cache. We will reattempt the download after 2-4 seconds
            Log("Image " + imageURL + " failed, retry in 2-4seconds");

            // Wait 2 - 4 seconds
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));

            // Reattempt downloading the image
            www = new WWW(imageURL);
            yield return www;

            // Assert and save
            AssertAndSaveImage(www, fileHash, callback);

            yield break;
        }

        /// <summary>
        /// Returns false on a request error before writing anything. Otherwise the bytes are
        /// written to the cache path first and then checked: a Content-Length differing from the
        /// bytes downloaded, or bytes that do not form a sprite, delete the file and return false.
        /// Only after the checks pass does the callback run; an exception it throws is logged and
        /// the result is still true.
        /// </summary>
        protected bool AssertAndSaveImage(WWW www, string fileHash, Callback callback)
        {
            try
            {
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("ImageManager " + www.error);
                    return false;
                }
                string imagePath = expandImageHash(fileHash);
                System.IO.File.WriteAllBytes(imagePath, www.bytes);

                Sprite sprite = ImageUtil.LoadSpriteFromFile(imagePath);

                string contentHeaderAttribute = GetContentLengthHeader(www.responseHeaders);
                // A missing header makes GetContentLengthHeader return an empty string, which no
                // key matches, so the length check is skipped with a warning.
                if (www.responseHeaders.ContainsKey(contentHeaderAttribute))
                {
                    int contentLength = 0;
                    int.TryParse(www.responseHeaders[contentHeaderAttribute], out contentLength);
                    if (contentLength != www.bytesDownloaded)
                    {
                        Debug.LogError("The image is not fully downloaded - " + contentLength + " vs " + www.bytesDownloaded);
                        System.IO.File.Delete(imagePath);
                        return false;
                    }
                    Log("Image is fully downloaded " + www.url);
                }
                else
                {
                    Debug.LogWarning("ImageManager Request w/o Content-Length response header.");
                }
                if (sprite == null)
                {
                    Debug.LogError("ImageManager Cannot create a sprite from the downloaded image");
                    System.IO.File.Delete(imagePath);
                    return false;
                }
                Log("Image is OK as sprite " + www.url);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return false;
            }

            try
            {
                callback();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            return true;
        }

        /// <summary>
        /// Finds the response key naming the content length, ignoring case and surrounding spaces
        /// and accepting three spellings; the key is returned as written, the last match wins, and
        /// an empty string means none.
        /// </summary>
        protected string GetContentLengthHeader(Dictionary<string, string> headers)
        {
            string foundHeader = "";
            foreach (string header in headers.Keys)
            {
                switch (header.Trim().ToLower())
                {
                    case "content-length":
                    case "content length":
                    case "contentlength":
                        foundHeader = header;
                        break;
                }
            }
            return foundHeader;
            
        }

        public void cleanup()
        {
            // Delete all unused files in cache
            string[] files = System.IO.Directory.GetFiles(getFileDir());
            foreach (string filepath in files)
            {
                // Strips the folder path and the separator, leaving the bare file name to compare
                // with the recorded hashes.
                string file = filepath.Substring(getFileDir().Length + 1);
                if (!downloadedImages.Contains(file))
                {
                    System.IO.File.Delete(filepath);
                    Logger.Info("MHXP Deleted file: " + file);
                }
            }
        }

        public string expandImageHash(string imageHash)
        {
            return getFileDir() + "/" + imageHash;
        }

        public bool FileExists(string imageHash)
        {
            return System.IO.File.Exists(getFileDir() + "/" + imageHash);
        }

        /// <summary>
        /// Creates the images folder when missing, so every caller gets a path that exists.
        /// </summary>
        private string getFileDir()
        {
            string path = StoragePath.persistentDataPath + "/mhxp/" + "images";

            // Create the folder if it doesnt exist yet
            if (!System.IO.Directory.Exists(path)) {
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
