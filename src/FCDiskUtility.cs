/*
 * Reads, writes and deletes files under the app's persistent data path, either at its root or, for
 * the cache instance, under a cache subfolder. The constructor chooses the role and publishes
 * itself as the matching static instance. Only the cache role keeps _onDisk, an in-memory set of
 * file names known to be on disk, so writes of known files are skipped and existence checks avoid
 * the file system. Failures in Add are caught, shown to the player, uploaded as user errors and
 * turned into a false return.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class FCDiskUtility
{
    public static FCDiskUtility instanceCache;
    public static FCDiskUtility instance;
    string _rootFolder;
    bool _isCache;

    public HashSet<string> _onDisk;

    public FCDiskUtility(bool isCache)
    {
        _isCache = isCache;
        if(isCache)
        {
            instanceCache = this;
            _onDisk = new HashSet<string>();
            _rootFolder = string.Format("{0}/cache/", Application.persistentDataPath);
            CreateRootFolder();
        }
        else
        {
            instance = this;
            _rootFolder = string.Format("{0}/", Application.persistentDataPath);
        }
    }

    public bool Add(string filename, byte[] bytes)
    {
        string fullPath = GetFullPath(filename);

        // A cache file already recorded as written is not rewritten and counts as success.
        if(_isCache && _onDisk.Contains(filename))
            return true;

        bool success = true;
        try
        {
            // Creates any subfolders in the name, e.g. "themes/a.png" needs rootFolder + "themes".
            string directory = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
        catch(Exception ex)
        {
            success = false;
            HandleDiskFullException(ex, fullPath);
        }

        if(success)
        {
            FileInfo fileInfo = new FileInfo(fullPath);
            if (fileInfo == null)
            {
                FC.Debug.LogError("FCCacheDisk: Add: get file info for writing failed: " + fullPath);
            }
            else
            {
                try
                {
                    // An existing file is deleted first so the write starts from an empty file.
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    HandleDiskFullException(ex, fullPath);
                }
            }
        }

        if(success)
        {
            try
            {
                FileStream myStream = File.Create(fullPath);
                myStream.Write(bytes, 0, bytes.Length);
                myStream.Close();
            }
            catch(Exception ex)
            {
                success = false;
                HandleDiskFullException(ex, fullPath);
            }
        }

        if(success)
            if(_isCache)
                _onDisk.Add(filename);

        return success;
    }

    public byte[] Get(string filename)
    {
        string fullPath = GetFullPath(filename);
        if (DoesFileExist(fullPath))
        {
            return File.ReadAllBytes(fullPath);
        }

        return null;
    }

    public string GetFullPathIfExists(string filename)
    {
        string filePath = GetFullPath(filename);
        // A file found on disk is added to the set, so later calls for it skip File.Exists.
        if(_onDisk.Contains(filename))
            return filePath;
        if(DoesFileExist(filePath))
        {
            _onDisk.Add(filename);
            return filePath;
        }
        
        return null;
    }

    public void Delete(string filename)
    {
        DeleteFile(filename);
    }

    void CreateRootFolder()
    {
        if (!Directory.Exists(GetFullPath(string.Empty)))
        {
            Directory.CreateDirectory(GetFullPath(string.Empty));
        }
    }

    public string GetFullPath(string filename)
    {
        return string.Format("{0}{1}", _rootFolder, filename);
    }

    bool DoesFileExist(string fullPath)
    {
        return File.Exists(fullPath);
    }

    void HandleDiskFullException(Exception ex, string extraInfo = null)
    {
        if(ex.ToString().Contains("Disk full"))
        {
            // Lack of storage is detected by the "Disk full" text in the exception and gets its
            // own message and error category.
            Brain.instance.ShowGenericErrorMessage("Error: Your device is out of storage space. Free up space on your device to enable Lucky Reels to load faster.", null, "OK");
            RemoteSaves.instance.UploadUserError("download_error", "device out of storage space", false);
        }
        else
        {
            Brain.instance.ShowGenericErrorMessage("Error: " + ex.Message, null, "Retry");
            FC.Debug.Log(ex.ToString());
            if(extraInfo != null)
                FC.Debug.Log("ExtraInfo: " + extraInfo);
            string exText = ex.ToString();
            // The uploaded text is cut to at most 200 characters.
            RemoteSaves.instance.UploadUserError("disk_error", exText.Substring(0, Math.Min(200, exText.Length)), false);
        }
    }

    void DeleteFile(string filename)
    {
        // The name is forgotten before deletion, so a later Add writes the file again.
        if(_isCache)
            _onDisk.Remove(filename);
        string fullPath = GetFullPath(filename);
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }
    }

    // WARNING: deletes the entire directory of the file!
    public void DeleteDirectory(string filename)
    {
        // Appending a dummy file name makes GetDirectoryName return the folder named by filename
        // itself, e.g. "themes/x" gives rootFolder + "themes/x".
        string dirPath = Path.GetDirectoryName(GetFullPath(filename + "/blah.txt"));
        if(Directory.Exists(dirPath))
        {
            Directory.Delete(dirPath, true);
            // With an empty filename the recursive delete removes the root itself, so the root
            // folder is recreated.
            CreateRootFolder();
        }
    }
}
