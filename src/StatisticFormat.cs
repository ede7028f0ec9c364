namespace RunestoneRecords
{
    /// <summary>
    /// How a recorded value is shown; see StatisticsFormatting.Format.
    /// </summary>
    internal enum StatisticFormat
    {
        Number,
        Distance,
        Duration
    }
}
