using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Tar;
using System.Windows;
using System.Windows.Controls;

using System.Data.SQLite;

using NetFloorTool.Network;
using NetFloorTool.Com;

namespace NetFloorTool.Device
{
    class DeviceOperate
    {
        public static string CardDBTableString = "T_CARD";
        public static string ContactDBTableString = "T_ContactBook";

        public static bool CheckConfigFile(string FileName)
        {
            string ExtractPath;
            ExtractPath = Directory.GetCurrentDirectory() + @"//ConfigFile";
            
            try
            {
                if (Directory.Exists(ExtractPath))
                {
                    Directory.Delete(ExtractPath, true);
                }
                Directory.CreateDirectory(ExtractPath);

                using (Stream scanStream = File.OpenRead(FileName))
                using (TarInputStream tarScan = new TarInputStream(scanStream))
                {
                    TarEntry entry;
                    while ((entry = tarScan.GetNextEntry()) != null)
                    {
                        string EntryName = entry.Name;
                        if (Path.IsPathRooted(EntryName))
                            EntryName = EntryName.Substring(Path.GetPathRoot(EntryName).Length);
                        if (!IsInsideFolder(ExtractPath, ExtractPath + @"//" + EntryName))
                            return false;
                    }
                }

                Stream inStream = File.OpenRead(FileName);
                TarArchive tarArchive = TarArchive.CreateInputTarArchive(inStream);
                tarArchive.ExtractContents(ExtractPath);

                if (!File.Exists(ExtractPath + "//Info.json")
                    || !File.Exists(ExtractPath + "//Setting.json"))
                {
                    inStream.Close();
                    return false;
                }
                inStream.Close();

                //Read Info File
                StreamReader Info = File.OpenText(ExtractPath + "//Info.json");
                string StrInfo = Info.ReadToEnd();
                Info.Close();

                JArray InfoArray = (JArray)JObject.Parse(StrInfo)["Info"];
                string TarFile = (string)InfoArray[0]["File"];
                string MD5 = (string)InfoArray[0]["Verify"];

                if (!IsInsideFolder(ExtractPath, ExtractPath + @"//" + TarFile))
                {
                    return false;
                }

                //Check MD5
                FileStream file = new FileStream(ExtractPath + @"//" + TarFile, FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                StringBuilder verifystring = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    verifystring.Append(retVal[i].ToString("x2"));
                }
                if (verifystring.ToString() != MD5)
                {
                    return false;
                }
                return true;
                
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        private static bool IsInsideFolder(string BasePath, string TargetPath)
        {
            char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string FullBase = Path.GetFullPath(BasePath).TrimEnd(Separators);
            string FullTarget = Path.GetFullPath(TargetPath);
            return FullTarget.TrimEnd(Separators).Equals(FullBase, StringComparison.OrdinalIgnoreCase)
                || FullTarget.StartsWith(FullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }


        public static bool CheckCardDBFile(string FileName)
        {
            try
            {
                using (SQLiteConnection Connect = new SQLiteConnection("Data Source=" + FileName + "; Version=3;"))
                {
                    Connect.Open();
                    string dbSql = "select * from " + CardDBTableString + " order by room desc";
                    using (SQLiteCommand cmd = new SQLiteCommand(dbSql, Connect))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                uint Card = Convert.ToUInt32(reader["card"].ToString());
                            }
                            reader.Close();
                            Connect.Close();
                        }

                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public static bool CheckContactDBFile(string FileName)
        {
            try
            {
                using (SQLiteConnection Connect = new SQLiteConnection("Data Source=" + FileName + "; Version=3;"))
                {
                    Connect.Open();
                    string dbSql = "select * from " + ContactDBTableString + " order by room desc";
                    using (SQLiteCommand cmd = new SQLiteCommand(dbSql, Connect))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                string Name = reader["Name"].ToString();
                            }
                            reader.Close();
                            Connect.Close();
                        }

                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
    }
}
