namespace EvdavioCommonDotNet
{
    /// <summary>
    /// The instrument models this tool knows; Invalid stands for a model it does not know.
    /// </summary>
    public enum InstrumentType
    {
        Invalid,
        PIO_9216
    }

    public static class InstrumentModelEnum
    {
        /// <summary>
        /// Gives the model string that an instrument of this type reports, such as "PIO-9216".
        /// </summary>
        public static string InstrumentTypeToModelString(InstrumentType type)
        {
            switch (type)
            {
                case InstrumentType.PIO_9216:
                    return "PIO-9216";
                default:
                    return "Unknown";
            }
        }
    }
}
