namespace DB.Meta
{
    public class DatabasesAccessor
    {
        private static DatabasesAccessor s_instance;

        public static DatabasesAccessor Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DatabasesAccessor();
                }
                return s_instance;
            }
        }

        public UpgradeMetaZalviRel dbUpgradeMetaMivatro;
        public EngineUpgradeMetaZalviRel dbEngineUpgradeMetaMivatro;
        public TransmissionUpgradeMetaZalviRel dbTransmissionUpgradeMetaMivatro;
        public SuspensionUpgradeMetaZalviRel dbSuspensionUpgradeMetaMivatro;
        public WheelsUpgradeMetaZalviRel dbWheelsUpgradeMetaMivatro;
        public PlayerCarWheelsMetaZalviRel dbPlayerCarWheelsMetaMivatro;
        public ContainerMetaZalviRel dbContainerMetaMivatro;
        public RivalsBehaviourModelMetaDatabase dbRivalsBehaviourModelMeta;
    }
}
