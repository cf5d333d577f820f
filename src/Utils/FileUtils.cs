/*
 * Helpers for finding, reading, writing and deleting files. The recursive lookup collects matching
 * files depth first, and it enters a subfolder only when the DLC manager reports owning a DLC
 * named like that folder. Writes go through SaveToFile, which takes a semaphore for the given path
 * so that overlapping writes to the same path string run one after another. SaveTextToFile only
 * encodes the text and forwards it there.
 */
using Assets.Code.DLC;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Assets.Code.Utils
{
    public static class FileUtils
    {
        private static void GetValidFilePathsRecursiveInternal(string folder, string searchPattern, List<string> outFilePaths)
        {
            // Files in the current folder are always added before any subfolder is checked; only
            // subfolders are filtered.
            var unfilteredFiles = Directory.GetFiles(folder, searchPattern); //would be nice to do our filtering right here but MS didnt provide an api for that
            outFilePaths.AddRange(unfilteredFiles);

            foreach(var directory in Directory.GetDirectories(folder))
            {
                var shouldExploreSubDir = true;
                if(DLCManager.Instance != null)
                {
                    var dirInfo = new DirectoryInfo(directory);
                    var dirName = dirInfo.Name;
                    // The check uses the folder's own name, not its path, and it is repeated at
                    // every depth. A nested folder is reached only if it and every folder between
                    // it and the start folder pass.
                    shouldExploreSubDir &= DLCManager.Instance.DoesOwnDLCByName(dirName);
                }
                else
                {
                    // With no manager every subfolder is explored, and this warning is logged once
                    // for each subfolder visited.
                    Debug.LogWarning($"File: DLC Manager is not initialized so assuming all sub folders are valid");
                }

                if (shouldExploreSubDir)
                {
                    GetValidFilePathsRecursiveInternal(directory, searchPattern, outFilePaths) ;
                }
            }
        }

        public static List<string> GetValidFilePathsRecursive(string folder, string searchPattern)
        {
            var files = new List<string>();
            GetValidFilePathsRecursiveInternal(folder, searchPattern, files);
            return files;
        }

        /// <summary>
        /// When catchException is true, a failed read is logged and an empty string is returned,
        /// the same result as an empty file. When it is false, the exception reaches the caller.
        /// </summary>
        public static string ReadAllText(string path, bool catchException = true)
        {
            string contents = String.Empty;
            if (catchException)
            {
                try
                {
                    contents = File.ReadAllText(path);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Read of {path} failed: {e}");
                    return contents;
                }
            }
            else
            {
                contents = File.ReadAllText(path);
            }
            return contents;
        }

        private static readonly Dictionary<string, SemaphoreSlim> SemaphoreSlims = new Dictionary<string, SemaphoreSlim>();

        public static void SaveTextToFile(string filePath, string content)
        {
            byte[] dataToWrite = System.Text.Encoding.Default.GetBytes(content);
            SaveToFile(filePath, dataToWrite);
        }

        public static void SaveToFile(string filePath, byte[] data)
        {
            SemaphoreSlim semaphoreSlim;
            // A semaphore is created the first time a given path string is seen and is kept for
            // all later calls with that string.
            if (!SemaphoreSlims.TryGetValue(filePath, out semaphoreSlim))
            {
                semaphoreSlim = new SemaphoreSlim(1, 1);
                SemaphoreSlims.Add(filePath, semaphoreSlim);
            }

            semaphoreSlim.Wait();
            try
            {
                File.WriteAllBytes(filePath, data);
            }
            catch (Exception e)
            {
                Debug.LogError($"Save file {filePath} operation failed. {'\n'}{e}");
                Debug.LogError("Dispose exception: " + (e as ObjectDisposedException)?.Message);
                // After logging, the original exception is rethrown. The finally block still
                // releases the semaphore, so later writes to this path are not blocked.
                throw;
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public static void DeleteDirectory(DirectoryInfo directory)
        {
            // Destroy directory handles recursively deleting all sub directories and files
            directory.Delete(true);
        }
    }
}
