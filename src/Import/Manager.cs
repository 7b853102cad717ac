/*
 * Holds the static state that one import run shares: the known file types, the accessorial list
 * from the database, the special service name map and the CSV files found in the chosen folder.
 * GetFiles fills all of these and replaces them on each call. It must run before GetFileList and
 * before any accessorial CSV is converted. Each file is described by a site name and a file type
 * taken from its file name, and MakeFullFileName turns that pair back into a file name.
 */
using System;
using System.Collections.Generic;
using System.IO;



namespace WeltaZo.Setup.Database.Import
{
    public class Manager
    {


        public String Path;

        public static List<String> Files;
        public static List<DataFile> FileList;
        public static List<AccessorialInfo> Accessorials;
        public static Dictionary<String, int> CarrierServices;
        public static string OriginZip;
        public static int CarrierServiceID;

        /// <summary>
        /// Only the top level of the folder is scanned. Each CSV file found there becomes one
        /// DataFile.
        /// </summary>
        public static void GetFiles(String path)
        { 
            LoadKnownFiles();
            LoadProperties();
            LoadSpecialServiceNames();

            DirectoryInfo d = new DirectoryInfo(path);
            FileInfo[] items = d.GetFiles("*.csv");
            FileList = new List<DataFile>();
            foreach (FileInfo item in items)
            {
                // "East - Pricing.csv" gives "East - Pricing", then "East " and " Pricing", split at
                // the last '-', so a site name may hold '.' or '-'. A name without '-' throws. A
                // type not in Files is never loaded.
                String name = System.IO.Path.GetFileNameWithoutExtension(item.Name);
                String[] nameParts = { name.Substring(0, name.LastIndexOf('-')), name.Substring(name.LastIndexOf('-') + 1) };

                FileList.Add(new DataFile(nameParts[0].Trim(), nameParts[1].Trim()));
            }
        }

        private static void LoadKnownFiles()
        {
            // LoopFiles loads the file types in the order they are added here.
            Files = new List<string>();
            Files.Add("Accessorials");
            Files.Add("Pricing");
            Files.Add("Routing");
        }

        private static void LoadSpecialServiceNames()
        {
            // Keys are service names as written in the accessorial CSV. Values are the
            // AccessorialName each key must match in Accessorials. Lookup is case-sensitive, and a
            // CSV name missing here throws KeyNotFoundException during the conversion.
            SpecialServiceNames = new Dictionary<string, string>();
            SpecialServiceNames.Add("Adult Signature Required", "Adult Signature Required");
            SpecialServiceNames.Add("COD", "Collect On Delivery");
            SpecialServiceNames.Add("Proof of Delivery (Fax or Mail)", "Proof of Delivery(Fax or Mail)");
            SpecialServiceNames.Add("Direct Signature Required", "Direct Signature Required");
            SpecialServiceNames.Add("Indirect Signature Required", "Indirect Signature Required");
            SpecialServiceNames.Add("On-Call Pickup", "On-Call Pickup");
            SpecialServiceNames.Add("Over Max Limits", "Over Max Limits");
            SpecialServiceNames.Add("Declared Value", "Declared Value");

        }

        private static void LoadProperties()
        {
            Accessorials = PITHelper.GetSpecialServicesList();
        }

        public static List<DataFile> GetFileList(string fileType)
        {
            // The match is exact and case-sensitive, so a file typed "pricing" is not returned for
            // "Pricing".
            return FileList.FindAll(f => f.FileType.Equals(fileType));
        }

        public static string MakeFullFileName(DataFile d)
        {
            // Example: site "East" and type "Pricing" give "East - Pricing.csv", which LoadData
            // combines with the chosen folder.
            return d.SiteName + " - " + d.FileType + ".csv";
        }

        public static Dictionary<string, string> SpecialServiceNames { get; set; }
    }

    class ObjectHelper
    {
    }

    public class DataFile
    {
        public DataFile(string siteName, string fileType)
        {
            SiteName = siteName;
            FileType = fileType;

        }
        public string SiteName { get; set;}
        public string FileType { get; set;}
    }
}
