using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class AssetBundleUtil
{
    public const string PATH_ASSETBUNDLE = "AssetBundles/";
    public const string PATH_ASSETBUNDLEMANIFEST = "/Assets/Resources/";
    public const string FILENAME_ASSETBUNDLEMANIFEST = "assetBundleManifest.txt";
    public const string platform = "android";
    public const string ext = "unitypackage";

    public static ManifestEntry[] UploadAssetBundles(bool upload = false, bool uploadManifest = false)
    {
        string[] manifestFiles = GetABManifestFiles();
        Dictionary<string, string> bundleFiles = GetABFiles(manifestFiles);

        Dictionary<string, ManifestEntry> uploadedEntries = new Dictionary<string, ManifestEntry>();

        foreach (var fileName in manifestFiles)
        {
            string platform = string.Empty;
#if UNITY_ANDROID
            platform = AssetBundleUtil.platform;
#endif
            //ignore the manifest file
            if(!bundleFiles.ContainsKey(fileName)) continue;

            string manifestCRCValue = GetManifestCRC(File.ReadAllLines(PATH_ASSETBUNDLE + fileName));
            string season = string.Empty; 
            string filename = string.Empty;
            string filenamewithotherdstuff = string.Empty;
            string type;

            string simplefilename = Path.GetFileNameWithoutExtension(fileName);

            string resolution = "x2";

            
            //Is a promo
            if(fileName.Contains("$promo"))
            {
                string[] promoParts = fileName.Split('$');
                season = promoParts[2].Replace("-",string.Empty);
                filename = promoParts[3].Split('.')[0];
                resolution = promoParts[3].Split('.')[1];
                type = "promo";
                simplefilename = filename+"."+platform+".prefab";
            }
            else
            {
                string[] parts = fileName.Split('.');
                filename = parts[0].Replace("-",string.Empty);
                resolution = parts[1];
                type = "machine";
            }

            uploadedEntries.Add(simplefilename,new ManifestEntry(type,filename,manifestCRCValue,season,"2x"));
        }

        SaveAssetBundleManifest(uploadedEntries);

        if (upload)
        {

            foreach(var entry in uploadedEntries)
            {
                UploadBundle(entry.Key, entry.Value);
            }

            if(uploadManifest)
            {
                CommitBundleManifest();
            }
        }

        return uploadedEntries.Values.ToArray();

    }

    static void SaveAssetBundleManifest(Dictionary<string, ManifestEntry> newEntries)
    {
        string file = PATH_ASSETBUNDLEMANIFEST + FILENAME_ASSETBUNDLEMANIFEST;

        Dictionary<string, ManifestEntry> manifest = new Dictionary<string, ManifestEntry>();

        if (File.Exists(file))
        {
            manifest = ParseManifest(File.ReadAllLines(file));
            File.Delete(file);
        }

        List<string> lines = new List<string>();
        foreach (string bundleName in newEntries.Keys)
        {
            if (manifest.ContainsKey(bundleName))
            {
                if (manifest[bundleName].crc == newEntries[bundleName].crc)
                {
                    lines.Add(manifest[bundleName].Serialize());
                    continue; // their are the same, do no write a new entry
                }

            }
            lines.Add(newEntries[bundleName].Serialize());
        }

        File.WriteAllLines(Application.dataPath.Replace("/Assets", "") + file, lines.ToArray());
    }

    static Dictionary<string, ManifestEntry> ParseManifest(string[] fileData)
    {
        Dictionary<string, ManifestEntry> manifest = new Dictionary<string, ManifestEntry>();

        foreach (string line in fileData)
        {
            ManifestEntry e = new ManifestEntry();
            e.Deserialize(line);
            manifest.Add(e.bundle, e);
        }
        return manifest;
    }

    static string GetManifestCRC(string[] fileData)

    {
        string crcLine = fileData[1];

        return crcLine.Remove(0, "CRC: ".Length);;
    }

    static void PrepareAssetBundleFiles(Dictionary<string, string> files)
    {
        string source = string.Empty;
        string destination = string.Empty;

        foreach (var f in files.Values)
        {
            source = PATH_ASSETBUNDLE + f;
            destination = string.Format("{0}.{1}.{2}", source, AssetBundleUtil.platform, AssetBundleUtil.ext);

            if (File.Exists(destination))
            {
                continue;
            }

            File.Move(source, destination);
        }
    }

    static string[] GetABManifestFiles()
    {
        string[] manifestFiles = Directory.GetFiles(PATH_ASSETBUNDLE, "*.manifest");

        for (int i = 0; i < manifestFiles.Length; i++)
        {
            manifestFiles[i] = Path.GetFileName(manifestFiles[i]);
        }
        return manifestFiles;
    }

    static Dictionary<string, string> GetABFiles(string[] manifestFiles, bool addBundle = false)
    {
        Dictionary<string, string> bundles = new Dictionary<string, string>();
        foreach (var f in manifestFiles)
        {
            if (f == "AssetBundles.manifest" && !addBundle) continue;
            bundles.Add(f, Path.GetFileNameWithoutExtension(f));
        }
        return bundles;
    }

    public static void UploadBundle(string fileName, ManifestEntry entry)
    {
        string path = "s3://bundles.example/bundles/" + entry.Serialize();

        if(FileExistsOnS3(path))
        {
            return;
        }

        string source = PATH_ASSETBUNDLEMANIFEST + FILENAME_ASSETBUNDLEMANIFEST;
    }

    public static bool FileExistsOnS3(string path)
    {
        return false;
    }

    public static void CommitBundleManifest()
    {
        string source = PATH_ASSETBUNDLEMANIFEST + FILENAME_ASSETBUNDLEMANIFEST;
    }

    public struct ManifestEntry
    {
        public string season;
        public string bundle;
        public string crc;
        public string res;
        public string type;

        public ManifestEntry(string type, string bundle, string crc, string season, string res = "2x")
        {
            
            if (bundle.Contains(".")) {
                Debug.LogWarning(string.Format("Bundle name {0} contains a full stop(.), please replace these with -. Will be replaced via code.", bundle));
                bundle = bundle.Replace(".","-");
            } 

            this.bundle = bundle;
            this.crc = crc;
            this.season = season;
            this.res = res;
            this.type = type;
        }

        public string Serialize()
        {
            return string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}", type, season, bundle, crc, platform, res, ext);
        }
        public void Deserialize(string data)
        {
            string[] parts = data.Split('.');
            if (parts.Length != 7) throw new System.Exception(string.Format("Invalid length of file({0}), cannot proceed with upload",data));

            this.type = parts[0];
            this.season = parts[1];
            this.bundle = parts[2];
            this.crc = parts[3];
            this.res = parts[5];
        }
    }
}
