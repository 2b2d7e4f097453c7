/*
 * Holds a list of versions, each with its files, and saves or loads it as XML or through
 * BinaryFormatter. Each method catches its own errors, reports them through the static OnMsg event
 * and, for the loaders, returns null. Binary loading goes through ConfigBinder, which resolves
 * each type name the stream names and accepts only the listed configuration types.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace CalteDor
{
    [Serializable()]
    public class WBAConfig
    {
        #region Delegates

        public delegate void MsgDelegate(string msg);

        #endregion

        #region Events

        public static event MsgDelegate OnMsg;

        #endregion

        #region Properties

        public List<WBAVersion> Versions { get; set; }

        /// <summary>
        /// XmlIgnore keeps MD5 out of the XML form only. BinaryFormatter works on fields, so the
        /// binary form still carries it.
        /// </summary>
        [XmlIgnore]
        public string MD5 { get; set; }
              
        #endregion
        
        #region Static Methods

        private static void SendMessage(string msg)
        {
            if (OnMsg != null)
            {
                OnMsg(msg);
            }
        }

        private static void SendMessage(string txt, Exception ex)
        {
            SendMessage(string.Format("{0}, {1}", txt, ex.Message));
        }

        /// <summary>
        /// Overwrites the file with UTF-8 text. A failure is reported through OnMsg but not
        /// rethrown, so callers get no other sign of it.
        /// </summary>
        public static void SaveXML(string fileName, WBAConfig config)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(WBAConfig));

                    ser.Serialize(sw, config);
                }
            }
            catch (Exception ex)
            {
                SendMessage("SaveXML", ex);
            }
        }

        /// <summary>
        /// Takes the XML text itself, not a file name, and encodes the string as UTF-8 into a
        /// stream before deserializing.
        /// </summary>
        public static WBAConfig LoadXML(string s)
        {
            WBAConfig config = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(s)))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(WBAConfig));

                    config = (WBAConfig)ser.Deserialize(ms);
                }
            }
            catch (Exception ex)
            {
                SendMessage("LoadXML", ex);
            }

            return config;
        }

        public static void SaveBinary(string fileName, WBAConfig config)
        {
            try
            {
                // FileMode.Create replaces any existing file.
                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    BinaryFormatter f = new BinaryFormatter();

                    f.Serialize(fs, config);
                }
            }
            catch (Exception ex)
            {
                SendMessage("SaveBinary", ex);
            }
        }

        public static WBAConfig LoadBinary(string fileName)
        {
            WBAConfig config = null;

            try
            {
                // FileShare.None keeps other handles off the file while it is read.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    BinaryFormatter f = new BinaryFormatter();
                    // The binder decides which type each serialized name maps to. A type outside
                    // its list throws SerializationException, which the catch below turns into an
                    // OnMsg message and a null result.
                    f.Binder = new ConfigBinder();

                    config = (WBAConfig)f.Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                SendMessage("LoadBinary", ex);
            }

            return config;
        }
        #endregion

        #region Binder

        private sealed class ConfigBinder : SerializationBinder
        {
            /// <summary>
            /// Lists every type the object graph of a WBAConfig may contain, including the arrays
            /// that BinaryFormatter writes for each List&lt;T&gt;. A new serializable member type
            /// must be added here or loading fails.
            /// </summary>
            private static readonly Type[] allowedTypes = new Type[]
            {
                typeof(WBAConfig),
                typeof(WBAVersion),
                typeof(WBAVersion.ConfigFile),
                typeof(List<WBAVersion>),
                typeof(List<WBAVersion.ConfigFile>),
                typeof(List<int>),
                typeof(WBAVersion[]),
                typeof(WBAVersion.ConfigFile[]),
                typeof(int[]),
                typeof(byte[]),
                typeof(string)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The two names are joined into an assembly-qualified name. Type.GetType returns
                // null for a name it cannot resolve, and that case is rejected like any unlisted
                // type.
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));

                if (type == null || Array.IndexOf(allowedTypes, type) < 0)
                {
                    throw new SerializationException(string.Format("Type not allowed: {0}", typeName));
                }

                return type;
            }
        }

        #endregion

        #region Structures

        [Serializable()]
        public class WBAVersion
        {
            #region Properties

            public string Version { get; set; }
            public List<int> PlatformCodes { get; set; }

            public string Description { get; set; }

            public string CSVName { get; set; }

            public string BinVersion { get; set; }

            public bool Default { get; set; }
            public List<ConfigFile> Files { get; set; }

            #endregion

            #region Public Methods

            /// <summary>
            /// The Version string is what any string conversion of an entry shows.
            /// </summary>
            public override string ToString()
            {
                return this.Version;
            }

            #endregion

            #region Structures

            [Serializable()]
            public class ConfigFile
            {
                #region Properties

                public string Description { get; set; }

                public string FileName { get; set; }
                public string Location { get; set; }

                public string MD5 { get; set; }

                public bool ForceDownload { get; set; }

                /// <summary>
                /// Like MD5, Buffer is skipped in XML but kept by binary serialization.
                /// </summary>
                [XmlIgnore]
                public byte[] Buffer { get; set; }

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
