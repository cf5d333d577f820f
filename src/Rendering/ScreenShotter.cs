using System;
using System.IO;
using UnityEngine;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Writes captured screenshots to disk and reports where they went.
    /// </summary>
    public static class ScreenShotter
    {
        private const string DEFAULT_FOLDER_NAME = "Screenshots";

        /// <summary>
        /// A null folder means the Screenshots folder under the persistent data path, and a null
        /// file name one made from the time and the size. Returns the feedback line to show.
        /// </summary>
        public static string Save(byte[] pngBytes, Vector2Int size, string folder, string fileName)
        {
            if (folder == null)
            {
                folder = Path.Combine(Application.persistentDataPath, DEFAULT_FOLDER_NAME);
            }
            if (fileName == null)
            {
                fileName = $"Screenshot_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_{size.x}x{size.y}.png";
            }

            string path = Path.Combine(folder, fileName);
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(path, pngBytes);
            }
            catch (Exception e)
            {
                return $"Couldn't save screenshot to {path}: {e.Message}";
            }
            return $"Saved {size.x}x{size.y} screenshot to {path}";
        }
    }
}
