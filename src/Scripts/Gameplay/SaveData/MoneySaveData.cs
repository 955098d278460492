/*
 * Holds the player's two balances, money and gold, seeded from the global starting values, and
 * notifies subscribers on every set.
 */
using System;
using DB.Globals;
using UnityEngine;

namespace SaveData
{
    [Serializable]
    public class MoneySaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        public int money { get; private set; }
        public int gold { get; private set; }

        public MoneySaveData()
        {
            var generalParams = GlobalParams.instance.general;
            money = generalParams.startingCreditsNumber;
            gold  = generalParams.startingGoldNumber;
        }

        /// <summary>
        /// The value is stored as given, with no check for negatives, and a notification is raised
        /// even when nothing changed.
        /// </summary>
        public void SetMoney(int money)
        {
            this.money = money;
            DataInvalidatedEvent.Call(this);
        }

        public void SetGold(int gold)
        {
            this.gold = gold;
            DataInvalidatedEvent.Call(this);
        }

        public override string ToString()
        {
            return $"Money: {money} > Gold: {gold}";
        }
    }
}
