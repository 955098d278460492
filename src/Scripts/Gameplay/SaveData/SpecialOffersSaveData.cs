/*
 * Holds the ids of shown offers and currently actual offers. Callers edit the lists directly and
 * then call the public Save to notify subscribers.
 */
using System;
using System.Collections.Generic;
using DB.Meta;

namespace SaveData
{
    public class SpecialOffersSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;
        public List<int> shownOffersIds;
        public List<int> actualOffersIds;

        public SpecialOffersSaveData()
        {
            shownOffersIds = new List<int>();
            actualOffersIds = new List<int>();
        }

        public void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
