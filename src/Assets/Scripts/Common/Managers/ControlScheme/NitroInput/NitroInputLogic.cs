namespace PelvaLix.InputControl.NitroInput
{
    /// <summary>
    /// Holds the player car's CarNitro. The reference is null while no player car exists, and every
    /// query below dereferences it unchecked.
    /// </summary>
    public class NitroInputLogic
    {
        private CarNitro m_playerCarNitro;

        public NitroInputLogic()
        {
            UpdatePlayerCarReference();
        }

        /// <summary>
        /// Обновляет ссылку на игровой автомобиль, если она отвалилась 
        /// </summary>
        public void UpdatePlayerCarReference()
        {
            // Call again after the player car changes, otherwise the old car's nitro is still
            // used.
            var playerCar = RaceGameCtx.SafeGetPlayerCar();
            m_playerCarNitro = playerCar == null ? null : playerCar.GetComponent<CarNitro>();
        }

        /// <summary>
        /// Активировано ли нитро
        /// </summary>
        public bool IsNitroActivated()
        {
            return m_playerCarNitro.activated;
        }

        /// <summary>
        /// Разрешено ли использование нитро в данный момент
        /// </summary>
        public bool IsNitroReadyToActivate()
        {
            return m_playerCarNitro.IsReadyToActivate();
        }

        /// <summary>
        /// Выключает нитро
        /// </summary>
        public void DeactivateNitro()
        {
            m_playerCarNitro.activated = false;
        }
    }
}
