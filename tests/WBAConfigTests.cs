/*
 * Round-trips a WBAConfig through XML and binary files and compares one-line summaries of whole
 * configs. Bad input must give null and exactly one OnMsg message that starts with the loader's
 * name. OnMsg is static, so each test detaches its handler in a finally block to stop it
 * collecting messages from later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CalteDor;
using Xunit;

namespace CalteDor.Tests
{
    public class WBAConfigTests
    {
        /// <summary>
        /// Two versions, each with platform codes and a file; MD5 and Buffer only when binary keeps them.
        /// </summary>
        private static WBAConfig Sample(bool binary)
        {
            // For i = 1, version v1 has platform codes 1 and 11, is the default, and its file
            // f1.bin is not forced. Version v2 has codes 2 and 12 and a forced file. Buffer is {1,
            // i} only when binary is true.
            return new WBAConfig
            {
                MD5 = binary ? "cfg-md5" : null,
                Versions = Enumerable.Range(1, 2).Select(i => new WBAConfig.WBAVersion
                {
                    Version = "v" + i, PlatformCodes = new List<int> { i, 10 + i }, Description = "desc " + i,
                    CSVName = "fw" + i + ".csv", BinVersion = "b" + i, Default = i == 1,
                    Files = new List<WBAConfig.WBAVersion.ConfigFile>
                    {
                        new WBAConfig.WBAVersion.ConfigFile
                        {
                            Description = "file " + i, FileName = "f" + i + ".bin", Location = "/fw/" + i, MD5 = "md5-" + i,
                            ForceDownload = i == 2, Buffer = binary ? new byte[] { 1, (byte)i } : null
                        }
                    }
                }).ToList()
            };
        }

        private static string Describe(WBAConfig c)
        {
            // With binary true, version 1 sums up as cfg-md5;v1|1,11|desc 1|fw1.csv|b1|True|file
            // 1/f1.bin//fw/1/md5-1/False/01-01. A null Buffer prints none, and a null MD5 prints
            // nothing.
            return c.MD5 + ";" + string.Join(";", c.Versions.Select(v => string.Join("|", v.Version, string.Join(",", v.PlatformCodes),
                v.Description, v.CSVName, v.BinVersion, v.Default, string.Join(",", v.Files.Select(f => string.Join("/",
                f.Description, f.FileName, f.Location, f.MD5, f.ForceDownload, f.Buffer == null ? "none" : BitConverter.ToString(f.Buffer)))))));
        }

        /// <summary>
        /// Runs the test with a temporary file and the OnMsg messages it raises.
        /// </summary>
        private static void WithFileAndMessages(Action<string, List<string>> test)
        {
            string file = Path.GetTempFileName();
            List<string> msgs = new List<string>();
            WBAConfig.MsgDelegate handler = msgs.Add;
            WBAConfig.OnMsg += handler;

            try
            {
                test(file, msgs);
            }
            finally
            {
                WBAConfig.OnMsg -= handler;
                File.Delete(file);
            }
        }

        [Fact]
        public void XmlRoundTripKeepsAllButIgnoredFieldsAndBadTextGivesNull()
        {
            WithFileAndMessages((file, msgs) =>
            {
                WBAConfig.SaveXML(file, Sample(true));

                // The XML saved from a full config must match the summary of Sample(false). So MD5
                // and every Buffer come back null, or MD5 empty, while all other fields survive.
                Assert.Equal(Describe(Sample(false)), Describe(WBAConfig.LoadXML(File.ReadAllText(file))));
                Assert.Empty(msgs);

                Assert.Null(WBAConfig.LoadXML("<NotAConfig/>"));
                Assert.StartsWith("LoadXML, ", Assert.Single(msgs));
            });
        }

        [Fact]
        public void BinaryRoundTripKeepsAllFieldsAndBinderRejectsUnlistedTypes()
        {
            WithFileAndMessages((file, msgs) =>
            {
                WBAConfig.SaveBinary(file, Sample(true));

                // Unlike the XML round trip, the binary one keeps MD5 and Buffer.
                Assert.Equal(Describe(Sample(true)), Describe(WBAConfig.LoadBinary(file)));
                Assert.Empty(msgs);

                using (FileStream fs = File.Create(file))
                {
                    // Overwrites the file with a valid BinaryFormatter stream of a List<string>.
                    // LoadBinary must turn this into null and a message naming that type.
                    new BinaryFormatter().Serialize(fs, new List<string> { "x" });
                }

                Assert.Null(WBAConfig.LoadBinary(file));
                string msg = Assert.Single(msgs);
                Assert.StartsWith("LoadBinary, ", msg);
                Assert.Contains("System.Collections.Generic.List`1[[System.String", msg);
            });
        }
    }
}
