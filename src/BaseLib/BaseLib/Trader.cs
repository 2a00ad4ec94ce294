/*
 * Holds a trader id and that trader's local-id prefix range, as filled by GetAllTrader.
 */
namespace Jupiter.BaseLib
{
    /// <summary>
    /// Class Trader
    /// </summary>
    public class Trader
    {
        public string TraderId { get; set; }
        public int LocalIdMinPrefix { get; set; }
        public int LocalIdMaxPrefix { get; set; }
    }
}
