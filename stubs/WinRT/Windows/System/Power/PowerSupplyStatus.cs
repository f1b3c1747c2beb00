// Stand-in for WinRT Windows.System.Power.PowerSupplyStatus (Windows.winmd), with the same values.
namespace Windows.System.Power
{
    /// <summary>
    /// The status of the power supply.
    /// </summary>
    public enum PowerSupplyStatus
    {
        /// <summary>No power supply is present.</summary>
        NotPresent = 0,

        /// <summary>The power supply is inadequate.</summary>
        Inadequate = 1,

        /// <summary>The power supply is adequate.</summary>
        Adequate = 2,
    }
}
