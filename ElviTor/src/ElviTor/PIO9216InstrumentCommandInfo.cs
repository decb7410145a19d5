/*
 * One row of the command table in PIO9216InstrumentCommandCollection. It pairs a PIO9216Setting
 * with its long option name and inclusive int and float bounds, which isLegalValue uses to check a
 * value.
 */
using PIO9216DotNetInterface;
using ElviTor;

namespace ElviTor
{
    class PIO9216InstrumentCommandInfo
    {
        public PIO9216InstrumentCommandInfo(string longName, PIO9216Setting whichSetting, int minInt, int maxInt, float minFloat, float maxFloat)
        {
            LongName = longName;
            Setting = whichSetting;
            MinInt = minInt;
            MaxInt = maxInt;
            MinFloat = minFloat;
            MaxFloat = maxFloat;
        }

        public string LongName { get; set; }
        public PIO9216Setting Setting { get; set; }
        public int MinInt { get; set; }
        public int MaxInt { get; set; }
        public float MinFloat { get; set; }
        public float MaxFloat { get; set; }
    }
}
