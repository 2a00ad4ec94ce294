/*
 * Holds the sentinel ids and their checks: a local id is invalid only at -1, a task id at -1 or 0,
 * and a market id when null, empty or "-1".
 */
namespace Jupiter.BaseLib
{
    public static class OrderIdDefinition
    {
        public const int InvalidLocalId = -1;
        public const int InvalidTaskId = -1;
        public const string InvalidMarketId = "-1";

        public static bool IsValidLocalId(int id)
        {
            return id != InvalidLocalId;
        }

        public static bool IsValidTaskId(int id)
        {
            return (id != InvalidTaskId) && (id != 0);
        }

        public static bool IsValidMarketId(string id)
        {
            return !string.IsNullOrEmpty(id) && (id != InvalidMarketId);
        }
    }
}
