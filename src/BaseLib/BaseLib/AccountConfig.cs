/*
 * Groups an account id with its account record and two ApiConfig entries, a common one and a front
 * one.
 */
using System;
namespace Jupiter.BaseLib
{
    /// <summary>
    /// Class AccountConfig
    /// </summary>
    public class AccountConfig
    {
        public string AccountId = String.Empty;
        public AccountInformation AccountInformation;
        public ApiConfig ApiCommonConfig;
        public ApiConfig FrontConfig;
    }
}
