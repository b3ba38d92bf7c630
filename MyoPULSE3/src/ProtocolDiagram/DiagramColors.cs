/*
 * Holds fixed layout values for protocol nodes (size and title font) and publishes this object and
 * those values into a supplied ResourceDictionary under keys starting with DiagramColors, so they
 * can be looked up as resources. The constructor must set the values before publishing them. It
 * also formats millisecond durations for display.
 */
using System.Windows;
using System.Windows.Media;

namespace ProtocolDiagram
{
    public class DiagramColors : OBRAZO.NotifyPropertyChanged
    {
        private ResourceDictionary dictionary;

        public DiagramColors(ResourceDictionary dict)
        {
            this.dictionary = dict;
            // Must run before SetResources, which copies the current property values into the
            // dictionary.
            SetInitialColors();
            SetResources();
        }

        public Brush ProtocolNodeBackground { get; set; }

        public double ProtocolNodeWidth { get; set; }

        public double ProtocolNodeHeight { get; set; }

        public string ProtocolNodeTitleFontFamilyName { get; set; }

        public int ProtocolNodeTitleFontSize { get; set; }

        /// <summary>
        /// time is in milliseconds; unit=false drops the suffix. Examples: 999 gives "999 ms.",
        /// 1500 gives "1.500 s.", 61500 gives "1:01.500 m.", 3723004 gives "1:02:03.004 hours".
        /// </summary>
        public string FormatTime(ulong time, bool unit = true)
        {
            string t;
            if (time < 1000)
                t = string.Format("{0}{1}", time, unit ? " ms." : "");
            else if (time < 60000)
                t = string.Format("{0}.{1:D3}{2}", time / 1000, time % 1000, unit ? " s." : "");
            else if (time < 3600000)
            {
                ulong min = time / 1000 / 60;
                ulong s = (time / 1000) % 60;
                ulong ms = time % 1000;
                t = string.Format("{0}:{1:D2}.{2:D3}{3}", min, s, ms, unit ? " m." : "");
            }
            else
            {
                // >= 3600000
                ulong tsec = time / 1000;
                ulong hrs = tsec / 3600;
                ulong secondsInHour = tsec % 3600;
                ulong min = secondsInHour / 60;
                ulong sec = secondsInHour % 60;
                ulong ms = time % 1000;
                t = string.Format("{0}:{1:D2}:{2:D2}.{3:D3}{4}", hrs, min, sec, ms, unit ? " hours" : "");
            }
            return t;
        }

        private void SetInitialColors()
        {
            this.ProtocolNodeWidth = 300;
            this.ProtocolNodeHeight = 400;
            this.ProtocolNodeTitleFontFamilyName = "Verdana";
            this.ProtocolNodeTitleFontSize = 18;
        }

        private void SetResources()
        {
            // The entries hold the values at construction, so changing the properties later does
            // not update them.
            dictionary["DiagramColors"] = this;
            dictionary["DiagramColors_ProtocolNodeWidth"] = this.ProtocolNodeWidth;
            dictionary["DiagramColors_ProtocolNodeHeight"] = this.ProtocolNodeHeight;
            dictionary["DiagramColors_ProtocolNodeTitleFontFamilyName"] = this.ProtocolNodeTitleFontFamilyName;
            dictionary["DiagramColors_ProtocolNodeTitleFontSize"] = this.ProtocolNodeTitleFontSize;
        }
    }
}
