/*
 * Tile variant of the car card that adds a click event carrying the linked car meta; Reset clears
 * this event along with the base events.
 */
using System;
using DB.Meta;

namespace UI.Templates
{
    public class CarTileCard : CarChoiceCard
    {
        public event Action<PlayerCarMetaMivatro> CarClickEvent;

        public override void Reset()
        {
            base.Reset();
            
            CarClickEvent = null;
        }
        
        public void OnClick()
        {
            CarClickEvent.SafeCall(m_linkedCarMeta);
        }
    }
}
