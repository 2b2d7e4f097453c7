/*
 * Holds what a discovery reply reports about one device and formats a hardware address from raw
 * reply bytes. Setting Version also derives KernelVersion.
 */
using System;

namespace CalteDor
{
    public class WBAController
    {
        #region Fields

        private double kernelVersion;

        private string version = String.Empty;

        #endregion

        #region Properties

        public System.Net.IPEndPoint IPA { get; set; }

        public string Name { get; set; }
        public int PlatformCode { get; set; }

        public string Version { get
        {
            return this.version;
        }
            set
            {
                this.version = value;

                // The value must not be null. The first space-separated word, stripped of all but
                // digits and dots, is parsed with the invariant culture. "V2.05 build" gives 2.05,
                // while "1.2.3" fails and leaves KernelVersion at its previous value, 0 at first.
                string[] s = this.version.Split(' ');

                if (s.Length > 0)
                {
                    double v = 0.0;

                    string sv = System.Text.RegularExpressions.Regex.Replace(s[0], "[^.0-9]", "");

                    if (double.TryParse(sv, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out v))
                    {
                        this.kernelVersion = v;
                    }
                }
            }
        }

        public double KernelVersion
        {
            get
            {
                return this.kernelVersion;
            }
        }

        public string Startup { get; set; }

        public bool Present { get; set; }
        public string MACAddress { get; set; }

        #endregion

        #region Static Methods

        /// <summary>
        /// Formats six bytes from indx as colon-separated uppercase hex, such as 00:1A:2B:3C:4D:5E,
        /// or returns an empty string when buf ends before indx + 6.
        /// </summary>
        public static string BufToMAC(byte[] buf, int indx)
        {
            string ret = String.Empty;

            if (buf.Length >= (indx + 6))
            {
                System.Text.StringBuilder s = new System.Text.StringBuilder();

                for (int i = 0; i < 6; i++)
                {
                    if (i != 0)
                    {
                        s.Append(':');
                    }

                    s.Append(buf[indx + i].ToString("X2"));
                }

                ret = s.ToString();
            }

            return ret;
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            // Only the MAC address appears in the string form.
            return String.Format("MAC: {0}", this.MACAddress);
        }

        #endregion
    }
}
