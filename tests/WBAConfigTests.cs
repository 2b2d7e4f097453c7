using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CalteDor;
using Xunit;

namespace CalteDor.Tests
{
    public class WBAConfigTests
    {
        private static WBAConfig Sample()
        {
            WBAConfig config = new WBAConfig { MD5 = "cfg-md5", Versions = new List<WBAConfig.WBAVersion>() };

            for (int i = 1; i <= 2; i++)
            {
                config.Versions.Add(new WBAConfig.WBAVersion
                {
                    Version = "v" + i,
                    PlatformCodes = new List<int> { i, 10 + i },
                    Description = "desc " + i,
                    CSVName = "fw" + i + ".csv",
                    BinVersion = "b" + i,
                    Default = i == 1,
                    Files = new List<WBAConfig.WBAVersion.ConfigFile>
                    {
                        new WBAConfig.WBAVersion.ConfigFile
                        {
                            Description = "file " + i, FileName = "f" + i + ".bin", Location = "/fw/" + i,
                            MD5 = "md5-" + i, ForceDownload = i == 2, Buffer = new byte[] { 1, (byte)i }
                        }
                    }
                });
            }

            return config;
        }

        private static void AssertSame(WBAConfig expected, WBAConfig actual, bool binary)
        {
            Assert.Equal(binary ? expected.MD5 : null, actual.MD5);
            Assert.Equal(expected.Versions.Count, actual.Versions.Count);

            for (int i = 0; i < expected.Versions.Count; i++)
            {
                WBAConfig.WBAVersion e = expected.Versions[i], a = actual.Versions[i];
                Assert.Equal(new object[] { e.Version, e.Description, e.CSVName, e.BinVersion, e.Default },
                             new object[] { a.Version, a.Description, a.CSVName, a.BinVersion, a.Default });
                Assert.Equal(e.PlatformCodes, a.PlatformCodes);

                WBAConfig.WBAVersion.ConfigFile ef = e.Files[0], af = Assert.Single(a.Files);
                Assert.Equal(new object[] { ef.Description, ef.FileName, ef.Location, ef.MD5, ef.ForceDownload },
                             new object[] { af.Description, af.FileName, af.Location, af.MD5, af.ForceDownload });
                Assert.Equal(binary ? ef.Buffer : null, af.Buffer);
            }
        }

        private static List<string> Messages(out WBAConfig.MsgDelegate handler)
        {
            List<string> msgs = new List<string>();
            handler = msgs.Add;
            WBAConfig.OnMsg += handler;
            return msgs;
        }

        [Fact]
        public void XmlRoundTripKeepsAllButIgnoredFieldsAndBadTextGivesNull()
        {
            string file = Path.GetTempFileName();
            List<string> msgs = Messages(out WBAConfig.MsgDelegate handler);

            try
            {
                WBAConfig config = Sample();
                WBAConfig.SaveXML(file, config);

                AssertSame(config, WBAConfig.LoadXML(File.ReadAllText(file)), false);
                Assert.Empty(msgs);

                Assert.Null(WBAConfig.LoadXML("<NotAConfig/>"));
                Assert.StartsWith("LoadXML, ", Assert.Single(msgs));
            }
            finally
            {
                WBAConfig.OnMsg -= handler;
                File.Delete(file);
            }
        }

        [Fact]
        public void BinaryRoundTripKeepsAllFieldsAndBinderRejectsUnlistedTypes()
        {
            string file = Path.GetTempFileName();
            List<string> msgs = Messages(out WBAConfig.MsgDelegate handler);

            try
            {
                WBAConfig config = Sample();
                WBAConfig.SaveBinary(file, config);

                AssertSame(config, WBAConfig.LoadBinary(file), true);
                Assert.Empty(msgs);

                using (FileStream fs = File.Create(file))
                {
                    new BinaryFormatter().Serialize(fs, new List<string> { "x" });
                }

                Assert.Null(WBAConfig.LoadBinary(file));
                string msg = Assert.Single(msgs);
                Assert.StartsWith("LoadBinary, ", msg);
                Assert.Contains("System.Collections.Generic.List`1[[System.String", msg);
            }
            finally
            {
                WBAConfig.OnMsg -= handler;
                File.Delete(file);
            }
        }
    }
}
