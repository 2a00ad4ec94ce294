/*
 * Holds the user's session and order-entry preferences as public fields with defaults.
 * EnabledAccountIdSet is a set, so adding an account id twice keeps a single entry.
 */
using System;
using System.Collections.Generic;
namespace Jupiter.BaseLib
{
public class PreferenceConfig
{
public bool EnableComboMode;
public bool EnableTaskMode;
public string TradingFilePath;
public string TraderId = String.Empty;
/// <summary>
/// Captured from the local clock, time of day included, when the object is constructed.
/// </summary>
public DateTime TradingDate = DateTime.Now;
public HashSet<string> EnabledAccountIdSet = new HashSet<string>();
public string MdSourceName = string.Empty;
public string MdLine = string.Empty;
public bool FilterSettledOrder = true;
public ComboAccountOrderStrategy ChosenComboOrderStrategy;
public bool EnableAutoSplitOrder;
public int AutoSplitOrderNumber;
public Dictionary<String, int> ComboOrderCustomConfigWeightSet = new Dictionary<string, int>();
public bool UsingInnerNet;
public string NewOrderWindowPreferredAccountId = string.Empty;
public bool RememberUserPassword;
public string SavedUserPassword = string.Empty;
}
}
