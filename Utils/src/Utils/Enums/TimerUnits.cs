namespace Utils.Enums
{
    /// <summary>
    /// Unit of a timer amount.
    /// </summary>
    public enum TimerUnits
    {
        Seconds,
        Minutes,
        Hours
    }
}
