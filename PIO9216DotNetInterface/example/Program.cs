using System;
using EvdavioCommonDotNet;
using PIO9216DotNetInterface;

namespace PIO9216Example
{
    /// <summary>
    /// Drives the first PIO-9216 found through the library: prints its model and serial number,
    /// changes three settings and prints each value read back.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            PIO9216Control control = new PIO9216Control();
            EvdavioInstrumentInfo info = control.getInstrumentInfo();
            Console.WriteLine("Model: " + info.ModelString);
            Console.WriteLine("Serial number: " + info.SerialNumberString);

            control.SetMasterClockState(OnOffEnum.Off);
            control.SetStereoMono(StereoMonoEnum.Mono);
            control.SetDataJustification(DataJustificationEnum.RightJustified);

            Console.WriteLine(control.QueryInstrument(PIO9216Setting.SETTING_MASTER_STATE));
            Console.WriteLine(control.QueryInstrument(PIO9216Setting.SETTING_DATA_STEREOMONO));
            Console.WriteLine(control.QueryInstrument(PIO9216Setting.SETTING_DATA_JUSTIFICATION));
            control.GetInstrumentSerialPort().Close();
        }
    }
}
