/*
 * Copies the wallet's three balances into public int fields, which JsonUtility writes out when the
 * SaveData base saves this object.
 */
using System;
using Evrivik.RCTM.SaveManager;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// The saved Wallet: coins (soft), tickets (hard) and hearts.
    /// </summary>
    [Serializable]
    public class WalletSaveData : SaveData<Wallet, WalletSaveData>
    {
        public int softCurrency;
        public int hardCurrency;
        public int heartCurrency;

        /// <summary>
        /// CreateSaveDataObject calls this on a new instance, so later wallet changes are only
        /// saved once a new instance is made.
        /// </summary>
        protected override void FillSaveDataObject(Wallet owner)
        {
            softCurrency = owner.SoftCurrency;
            hardCurrency = owner.HardCurrency;
            heartCurrency = owner.HeartCurrency;
        }
    }
}
