/*
 * Holds per-category upgrade lists, each stored as serialized table references and turned into the
 * referenced upgrade records on demand. Thirteen categories follow one pattern: a public list of
 * refs, a private cache list, and a Get method that reads each ref's recordId and fetches the
 * record from a table, by default the one DatabasesAccessor supplies for that record type. The
 * five engine categories use the engine table, clutch through gearbox the transmission table,
 * dampers through packers the suspension table, and the two wheel categories their own tables.
 * Each Get method returns its shared cache, so every call overwrites what an earlier call
 * returned.
 */
using System;
using System.Collections.Generic;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;
using DB.Enums;

namespace DB.Meta
{
    [Serializable]
    public class UpgradeDataMivatro : IDbItem, IExternalStaticData
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

#pragma warning disable CS0414, CS0108, CS0109
        /// <summary>
        /// Private and not serialized, so it starts null and is built on the first GetTurbo call;
        /// after that the same list instance is returned every time.
        /// </summary>
        private List<EngineUpgradeMetaMivatro> m_turbo__localList;
        /// <summary>
        /// This is the serialized data: each entry carries a recordId into the engine upgrade
        /// table, and the resolved list keeps the same order.
        /// </summary>
        [SerializeField]
        public List<EngineUpgradeMetaMivatroTableRef> turbo;
        /// <summary>
        /// A caller-supplied db is resolved against in place of the accessor's default table.
        /// </summary>
        public List<EngineUpgradeMetaMivatro> GetTurbo(EngineUpgradeMetaZalviRel db = null)
        {
            // The default table is read from m_DBAccessorRef, which was set when this record was
            // constructed.
            if( db == null ) db = m_DBAccessorRef.dbEngineUpgradeMetaMivatro;
            // The starting capacity is turbo's count at the first call; later calls reuse the
            // list, which grows as needed if turbo has grown. turbo must be non-null here, because
            // its Count is read.
            m_turbo__localList = m_turbo__localList ?? new List<EngineUpgradeMetaMivatro>(turbo.Count);
            // Clearing before refilling stops earlier results from piling up, but it also empties
            // any list a caller kept from a previous call.
            m_turbo__localList.Clear();
            foreach (var element in turbo)
            {
                // Refs with recordIds 3, 7, 3 give three entries: record 3, record 7, then record
                // 3 again, so duplicates are kept and order follows turbo.
                m_turbo__localList.Add( db.GetElementById<EngineUpgradeMetaMivatro>(element.recordId) );
            }
            // The cached instance is returned, so a caller who needs the result after another
            // GetTurbo call must copy it first.
            return m_turbo__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        /// <summary>
        /// Cache for GetEcu, kept separate from the turbo cache so the two results never overwrite
        /// each other.
        /// </summary>
        private List<EngineUpgradeMetaMivatro> m_ecu__localList;
        [SerializeField]
        public List<EngineUpgradeMetaMivatroTableRef> ecu;
        /// <summary>
        /// Same resolve-into-cache steps as GetTurbo, reading the ecu refs against the engine
        /// upgrade table.
        /// </summary>
        public List<EngineUpgradeMetaMivatro> GetEcu(EngineUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbEngineUpgradeMetaMivatro;
            m_ecu__localList = m_ecu__localList ?? new List<EngineUpgradeMetaMivatro>(ecu.Count);
            m_ecu__localList.Clear();
            foreach (var element in ecu)
            {
                m_ecu__localList.Add( db.GetElementById<EngineUpgradeMetaMivatro>(element.recordId) );
            }
            return m_ecu__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        /// <summary>
        /// Cache for GetPistonBlock; null until its first call.
        /// </summary>
        private List<EngineUpgradeMetaMivatro> m_pistonBlock__localList;
        [SerializeField]
        public List<EngineUpgradeMetaMivatroTableRef> pistonBlock;
        /// <summary>
        /// Resolves the pistonBlock refs through the engine table into this cache; an empty
        /// pistonBlock gives an empty list.
        /// </summary>
        public List<EngineUpgradeMetaMivatro> GetPistonBlock(EngineUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbEngineUpgradeMetaMivatro;
            m_pistonBlock__localList = m_pistonBlock__localList ?? new List<EngineUpgradeMetaMivatro>(pistonBlock.Count);
            m_pistonBlock__localList.Clear();
            foreach (var element in pistonBlock)
            {
                m_pistonBlock__localList.Add( db.GetElementById<EngineUpgradeMetaMivatro>(element.recordId) );
            }
            return m_pistonBlock__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<EngineUpgradeMetaMivatro> m_exhaust__localList;
        [SerializeField]
        public List<EngineUpgradeMetaMivatroTableRef> exhaust;
        /// <summary>
        /// Resolves the exhaust refs through the engine table, one record per ref, in list order.
        /// </summary>
        public List<EngineUpgradeMetaMivatro> GetExhaust(EngineUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbEngineUpgradeMetaMivatro;
            m_exhaust__localList = m_exhaust__localList ?? new List<EngineUpgradeMetaMivatro>(exhaust.Count);
            m_exhaust__localList.Clear();
            foreach (var element in exhaust)
            {
                m_exhaust__localList.Add( db.GetElementById<EngineUpgradeMetaMivatro>(element.recordId) );
            }
            return m_exhaust__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<EngineUpgradeMetaMivatro> m_crankshaft__localList;
        [SerializeField]
        public List<EngineUpgradeMetaMivatroTableRef> crankshaft;
        /// <summary>
        /// The last engine category; like the others it defaults to dbEngineUpgradeMetaMivatro and
        /// returns its cached list.
        /// </summary>
        public List<EngineUpgradeMetaMivatro> GetCrankshaft(EngineUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbEngineUpgradeMetaMivatro;
            m_crankshaft__localList = m_crankshaft__localList ?? new List<EngineUpgradeMetaMivatro>(crankshaft.Count);
            m_crankshaft__localList.Clear();
            foreach (var element in crankshaft)
            {
                m_crankshaft__localList.Add( db.GetElementById<EngineUpgradeMetaMivatro>(element.recordId) );
            }
            return m_crankshaft__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<TransmissionUpgradeMetaMivatro> m_clutch__localList;
        [SerializeField]
        public List<TransmissionUpgradeMetaMivatroTableRef> clutch;
        /// <summary>
        /// A transmission category: the element type, cache and default table switch to
        /// TransmissionUpgradeMetaMivatro and dbTransmissionUpgradeMetaMivatro, while the steps
        /// match GetTurbo.
        /// </summary>
        public List<TransmissionUpgradeMetaMivatro> GetClutch(TransmissionUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbTransmissionUpgradeMetaMivatro;
            m_clutch__localList = m_clutch__localList ?? new List<TransmissionUpgradeMetaMivatro>(clutch.Count);
            m_clutch__localList.Clear();
            foreach (var element in clutch)
            {
                m_clutch__localList.Add( db.GetElementById<TransmissionUpgradeMetaMivatro>(element.recordId) );
            }
            return m_clutch__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<TransmissionUpgradeMetaMivatro> m_differential__localList;
        [SerializeField]
        public List<TransmissionUpgradeMetaMivatroTableRef> differential;
        /// <summary>
        /// Resolves the differential refs against the transmission table into their own cache.
        /// </summary>
        public List<TransmissionUpgradeMetaMivatro> GetDifferential(TransmissionUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbTransmissionUpgradeMetaMivatro;
            m_differential__localList = m_differential__localList ?? new List<TransmissionUpgradeMetaMivatro>(differential.Count);
            m_differential__localList.Clear();
            foreach (var element in differential)
            {
                m_differential__localList.Add( db.GetElementById<TransmissionUpgradeMetaMivatro>(element.recordId) );
            }
            return m_differential__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<TransmissionUpgradeMetaMivatro> m_gearbox__localList;
        [SerializeField]
        public List<TransmissionUpgradeMetaMivatroTableRef> gearbox;
        /// <summary>
        /// Resolves the gearbox refs against the transmission table; a caller-supplied db overrides
        /// that default.
        /// </summary>
        public List<TransmissionUpgradeMetaMivatro> GetGearbox(TransmissionUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbTransmissionUpgradeMetaMivatro;
            m_gearbox__localList = m_gearbox__localList ?? new List<TransmissionUpgradeMetaMivatro>(gearbox.Count);
            m_gearbox__localList.Clear();
            foreach (var element in gearbox)
            {
                m_gearbox__localList.Add( db.GetElementById<TransmissionUpgradeMetaMivatro>(element.recordId) );
            }
            return m_gearbox__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<SuspensionUpgradeMetaMivatro> m_dampers__localList;
        [SerializeField]
        public List<SuspensionUpgradeMetaMivatroTableRef> dampers;
        /// <summary>
        /// A suspension category: records come from dbSuspensionUpgradeMetaMivatro unless db is
        /// given.
        /// </summary>
        public List<SuspensionUpgradeMetaMivatro> GetDampers(SuspensionUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbSuspensionUpgradeMetaMivatro;
            m_dampers__localList = m_dampers__localList ?? new List<SuspensionUpgradeMetaMivatro>(dampers.Count);
            m_dampers__localList.Clear();
            foreach (var element in dampers)
            {
                m_dampers__localList.Add( db.GetElementById<SuspensionUpgradeMetaMivatro>(element.recordId) );
            }
            return m_dampers__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<SuspensionUpgradeMetaMivatro> m_antiRoll__localList;
        [SerializeField]
        public List<SuspensionUpgradeMetaMivatroTableRef> antiRoll;
        /// <summary>
        /// Resolves the antiRoll refs through the suspension table; calling it again clears and
        /// refills the list returned before.
        /// </summary>
        public List<SuspensionUpgradeMetaMivatro> GetAntiRoll(SuspensionUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbSuspensionUpgradeMetaMivatro;
            m_antiRoll__localList = m_antiRoll__localList ?? new List<SuspensionUpgradeMetaMivatro>(antiRoll.Count);
            m_antiRoll__localList.Clear();
            foreach (var element in antiRoll)
            {
                m_antiRoll__localList.Add( db.GetElementById<SuspensionUpgradeMetaMivatro>(element.recordId) );
            }
            return m_antiRoll__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<SuspensionUpgradeMetaMivatro> m_packers__localList;
        [SerializeField]
        public List<SuspensionUpgradeMetaMivatroTableRef> packers;
        /// <summary>
        /// Resolves the packers refs through the suspension table into their own cache.
        /// </summary>
        public List<SuspensionUpgradeMetaMivatro> GetPackers(SuspensionUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbSuspensionUpgradeMetaMivatro;
            m_packers__localList = m_packers__localList ?? new List<SuspensionUpgradeMetaMivatro>(packers.Count);
            m_packers__localList.Clear();
            foreach (var element in packers)
            {
                m_packers__localList.Add( db.GetElementById<SuspensionUpgradeMetaMivatro>(element.recordId) );
            }
            return m_packers__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<WheelsUpgradeMetaMivatro> m_wheels__localList;
        [SerializeField]
        public List<WheelsUpgradeMetaMivatroTableRef> wheels;
        /// <summary>
        /// Resolves the wheels refs into WheelsUpgradeMetaMivatro records, whose Apply writes tyre
        /// values into a car description.
        /// </summary>
        public List<WheelsUpgradeMetaMivatro> GetWheels(WheelsUpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbWheelsUpgradeMetaMivatro;
            m_wheels__localList = m_wheels__localList ?? new List<WheelsUpgradeMetaMivatro>(wheels.Count);
            m_wheels__localList.Clear();
            foreach (var element in wheels)
            {
                m_wheels__localList.Add( db.GetElementById<WheelsUpgradeMetaMivatro>(element.recordId) );
            }
            return m_wheels__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109
#pragma warning disable CS0414, CS0108, CS0109
        private List<PlayerCarWheelsMetaMivatro> m_wheelsForCars__localList;
        [SerializeField]
        public List<PlayerCarWheelsMetaMivatroTableRef> wheelsForCars;
        /// <summary>
        /// Uses a different record type and table from GetWheels, namely PlayerCarWheelsMetaMivatro
        /// through dbPlayerCarWheelsMetaMivatro.
        /// </summary>
        public List<PlayerCarWheelsMetaMivatro> GetWheelsForCars(PlayerCarWheelsMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbPlayerCarWheelsMetaMivatro;
            m_wheelsForCars__localList = m_wheelsForCars__localList ?? new List<PlayerCarWheelsMetaMivatro>(wheelsForCars.Count);
            m_wheelsForCars__localList.Clear();
            foreach (var element in wheelsForCars)
            {
                m_wheelsForCars__localList.Add( db.GetElementById<PlayerCarWheelsMetaMivatro>(element.recordId) );
            }
            return m_wheelsForCars__localList;
        }
#pragma warning restore CS0414, CS0108, CS0109

        /// <summary>
        /// Declared after the Get methods, but as a field initializer it is set at construction,
        /// before any of them can run.
        /// </summary>
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        /// <summary>
        /// The default name is only a label; nothing in this class limits the table to one record.
        /// </summary>
        public string   name = "Upgrades data (Singleton!)";

        public override string ToString()
        {
            return $"#{id}: {name}";
        }
        public void Register( List<IListToDictionary> allLists )
        {
        }
    }
}
