using System;
using System.IO;
using PriroNex.Class;
using Xunit;

namespace PriroNex.Tests
{
    public class PriroNexConfigTests
    {
        static readonly string Home = Directory.CreateTempSubdirectory("prironex-home").FullName;
        static readonly PriroNexConfig Cfg = Create();

        // the settings live under $HOME/.config; the seed is App.config, copied beside the tests as PriroNex.Tests.dll.config
        static PriroNexConfig Create()
        {
            Directory.CreateDirectory(Path.Combine(Home, ".config")); // GetFolderPath gives "" for a missing folder
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            return PriroNexConfig.Instance;
        }

        [Fact]
        public void MigrationFromSeedReachesLatestVersion()
        {
            Assert.StartsWith(Home, Cfg.DataPath);
            Assert.Equal("3.5.28.1", Cfg.GetRegistryValue<string>("Version"));
            Assert.Equal("1", Cfg.GetRegistryValue<string>("PreviewZoom"));
            Assert.Null(Cfg.GetRegistryValue<string>("DeactiveItemBacground", null));
            Assert.Equal("0xFFE4EFF8", Cfg.GetRegistryValue<string>("DeactiveItemBackground"));
            Assert.Equal(TimePrecision.Cents.ToString(), Cfg.GetRegistryValue<string>("TimePrecision"));
            Assert.Equal("0", Cfg.GetRegistryValue<string>("ConnectionType"));
            string saved = File.ReadAllText(Assert.Single(Directory.GetFiles(Cfg.DataPath, "*.config")));
            Assert.Contains("3.5.28.1", saved);
            Assert.Contains("BezierEasePoints", saved);
            Assert.Contains("ServerPort", saved);
        }

        [Fact]
        public void SetSaveGetRoundTrip()
        {
            Cfg.SetRegistryValue("FontFolder", "/fonts/Ünïcode x");
            Cfg.SetRegistryValue("BaudRate", 19200);
            Cfg.SetRegistryValue("XScale", 1.25);
            Cfg.SaveRegistryValue();
            Cfg.ReLoadUserSettings();
            Assert.Equal("/fonts/Ünïcode x", Cfg.GetRegistryValue<string>("FontFolder"));
            Assert.Equal(19200, Cfg.GetRegistryValue<int>("BaudRate"));
            Assert.Equal(1.25, Cfg.GetRegistryValue<double>("XScale"));
        }

        // only keys of the seed or the migration chain are written; a missing key reads as "", -1 or false
        [Fact]
        public void UnknownKeysAreNotSavedAndReadAsDefaults()
        {
            Cfg.SetRegistryValue("NoSuchKey", 7);
            Cfg.SaveRegistryValue();
            Cfg.ReLoadUserSettings();
            Assert.Equal(-1, Cfg.GetRegistryValue<int>("NoSuchKey"));
            Assert.Equal(string.Empty, Cfg.GetRegistryValue<string>("NoSuchKey"));
            Assert.False(Cfg.GetRegistryValue<bool>("NoSuchKey"));
            Assert.Equal(9, Cfg.GetRegistryValue("NoSuchKey", 9));
        }
    }
}
