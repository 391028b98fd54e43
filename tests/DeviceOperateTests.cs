using System;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Tar;
using NetFloorTool.Device;
using Xunit;

namespace NetFloorTool.Tests
{
    // CheckConfigFile works in the current directory, so these tests run in a temporary one.
    public class DeviceOperateTests : IDisposable
    {
        readonly string OldDirectory = Directory.GetCurrentDirectory();
        readonly string TempDirectory = Directory.CreateTempSubdirectory().FullName;

        public DeviceOperateTests()
        {
            Directory.SetCurrentDirectory(TempDirectory);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(OldDirectory);
            Directory.Delete(TempDirectory, true);
        }

        static string MakeDatabase(string Name, string CreateSql, string InsertSql)
        {
            string FileName = Path.GetFullPath(Name);
            using (SQLiteConnection Connect = new SQLiteConnection("Data Source=" + FileName + "; Version=3;"))
            {
                Connect.Open();
                new SQLiteCommand(CreateSql, Connect).ExecuteNonQuery();
                SQLiteCommand Insert = new SQLiteCommand(InsertSql, Connect);
                Insert.Parameters.AddWithValue("@room", 30215);
                Insert.Parameters.AddWithValue("@value", "12345");
                Insert.ExecuteNonQuery();
            }
            return FileName;
        }

        static string CardDatabase()
        {
            return MakeDatabase("Card.db", "create table T_CARD (room integer, card integer, type integer)",
                "insert into T_CARD values (@room, @value, 0)");
        }

        static string ContactDatabase()
        {
            return MakeDatabase("Contact.db", "create table T_ContactBook (room integer, name text, uuid text, sipaccount text, mappingroom text)",
                "insert into T_ContactBook values (@room, 'Anna', @value, '', '')");
        }

        [Fact]
        public void CardFileIsCheckedForItsTable()
        {
            string TextFile = Path.GetFullPath("plain.txt");
            File.WriteAllText(TextFile, "not a database");

            Assert.True(DeviceOperate.CheckCardDBFile(CardDatabase()));
            Assert.False(DeviceOperate.CheckCardDBFile(ContactDatabase()));
            Assert.False(DeviceOperate.CheckCardDBFile(TextFile));
        }

        [Fact]
        public void ContactFileIsCheckedForItsTable()
        {
            string TextFile = Path.GetFullPath("plain.txt");
            File.WriteAllText(TextFile, "not a database");

            Assert.True(DeviceOperate.CheckContactDBFile(ContactDatabase()));
            Assert.False(DeviceOperate.CheckContactDBFile(CardDatabase()));
            Assert.False(DeviceOperate.CheckContactDBFile(TextFile));
        }

        static string Md5(byte[] Data)
        {
            return Convert.ToHexString(MD5.HashData(Data)).ToLowerInvariant();
        }

        static string MakeTar(params (string Name, string Text)[] Entries)
        {
            string FileName = Path.GetFullPath("Config.bin");
            using (TarOutputStream Tar = new TarOutputStream(File.Create(FileName), Encoding.ASCII))
            {
                foreach (var Entry in Entries)
                {
                    byte[] Data = Encoding.ASCII.GetBytes(Entry.Text);
                    TarEntry Header = TarEntry.CreateTarEntry(Entry.Name);
                    Header.Size = Data.Length;
                    Tar.PutNextEntry(Header);
                    Tar.Write(Data, 0, Data.Length);
                    Tar.CloseEntry();
                }
            }
            return FileName;
        }

        static string Info(string File, string Verify)
        {
            return "{\"Info\":[{\"File\":\"" + File + "\",\"Verify\":\"" + Verify + "\"}]}";
        }

        [Fact]
        public void ConfigFileNeedsInfoSettingAndMatchingMd5()
        {
            string Settings = "settings data";
            string Good = Md5(Encoding.ASCII.GetBytes(Settings));

            Assert.True(DeviceOperate.CheckConfigFile(MakeTar(("Info.json", Info("Data.bin", Good)), ("Setting.json", "{}"), ("Data.bin", Settings))));
            Assert.False(DeviceOperate.CheckConfigFile(MakeTar(("Info.json", Info("Data.bin", Md5(new byte[1]))), ("Setting.json", "{}"), ("Data.bin", Settings))));
            Assert.False(DeviceOperate.CheckConfigFile(MakeTar(("Info.json", Info("Data.bin", Good)), ("Data.bin", Settings))));
        }

        [Fact]
        public void ConfigFileMayNotLeadOutsideItsFolder()
        {
            string Settings = "settings data";
            File.WriteAllText("Outside.bin", Settings);
            string Good = Md5(Encoding.ASCII.GetBytes(Settings));

            Assert.False(DeviceOperate.CheckConfigFile(MakeTar(("Info.json", Info("../Outside.bin", Good)), ("Setting.json", "{}"))));
            Assert.False(DeviceOperate.CheckConfigFile(MakeTar(("Info.json", Info("Data.bin", Good)), ("Setting.json", "{}"), ("Data.bin", Settings), ("../Escape.bin", Settings))));
            Assert.False(File.Exists("Escape.bin"));
        }
    }
}
