/*
 * Declares four named order strategies; this file gives them no behaviour.
 */
using Newtonsoft.Json;


namespace Jupiter.BaseLib
{
    public enum ComboAccountOrderStrategy
    {
        AvailableCashOrVolume,
        TotalAsset,
        StraightAverage,
        CustomConfig
    }
}
