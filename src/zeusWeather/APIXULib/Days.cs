namespace APIXULib
{
    // Forecast length asked of APIXU, in days.
    public enum Days
    {
        Ten = 10
    }
}
