/*
 * Serializable table record reference for InventoryMetaMivatro, adding nothing to
 * TableRecordRefBase.
 */
using System;
using ZalviRel;

namespace DB.Meta
{
    [Serializable]
    public class InventoryMetaMivatroTableRef : TableRecordRefBase
    {
    }
}
