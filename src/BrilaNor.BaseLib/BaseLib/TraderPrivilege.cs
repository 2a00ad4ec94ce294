/*
 * Pairs a trader id and password with a list of account numbers.
 */
using System.Collections.Generic;

namespace Jupiter.BaseLib
{
    public class TraderPrivilege
    {
        public string TraderId;
        public string Password;

        public List<string> accountNoList;
    }
}
