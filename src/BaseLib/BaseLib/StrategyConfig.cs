/*
 * Pairs a broker name and account number with a single byte value, MuXing.
 */
using System;

namespace Jupiter.BaseLib
{
    public class StrategyConfig
    {
        public String BrokerName { get; set; }
        public String AccountNo { get; set; }
        public Byte MuXing { get; set; }
    }
}
