/*
 * Converts data type names to and from their table-reference names by adding or removing the
 * "TableRef" suffix, and strips namespaces from qualified database names. It also reads and writes
 * the record id held by a reference object. SetRecordId builds a new reference object from a type
 * name, so the caller's variable is replaced rather than updated.
 */
namespace ZalviRel
{
    #region TableRecordRef
    public class TableRecordRefBase
    {
        // CustomType -> TableRecordRef of CustomType
        public const string NAME_POSTFIX = "TableRef";

        /// <summary>
        /// Id of the referenced record; GetRecordId reports -1 instead when there is no reference
        /// object.
        /// </summary>
        public int recordId;
    }

    #region Utils for Type names convertation
    public static class TableRecordRefsUtils
    {
        public static bool IsTableReferenceType(string type)
        {
            return type.EndsWith(TableRecordRefBase.NAME_POSTFIX);
        }

        public static string TypeToTableReferenceType(string type)
        {
            // Adds the suffix only once: "Weapon" becomes "WeaponTableRef", and "WeaponTableRef"
            // is returned unchanged.
            return IsTableReferenceType(type) ? type : (type + TableRecordRefBase.NAME_POSTFIX);
        }

        public static string TypeFromTableReferenceType(string type)
        {
            // A bare "TableRef" is kept as is, so stripping never yields an empty name;
            // "WeaponTableRef" gives "Weapon".
            if (!IsTableReferenceType(type) || type.Length <= TableRecordRefBase.NAME_POSTFIX.Length)
            {
                return type;
            }

            return type.Substring(0, type.Length - TableRecordRefBase.NAME_POSTFIX.Length);
        }

        public static string UnqualifiedDBName(string qName, bool appendDatabase = false)
        {
            // Keeps only the text after the last dot: "A.B.Items" with appendDatabase true gives
            // "ItemsDatabase".
            int lastSplitPos = qName.LastIndexOf(".");
            string res = qName;
            if (lastSplitPos >= 0)
            {
                res = qName.Substring(lastSplitPos + 1);
            }
            if (appendDatabase)
            {
                res += "Database";
            }

            return res;
        }

        public static int GetRecordId(object item)
        {
            // The cast throws if a non-null item is not a TableRecordRefBase.
            return item != null ? ((TableRecordRefBase)item).recordId : -1;
        }

        public static void SetRecordId(ref object item, IDbItem dbItem, string dbRecordTypeName)
        {
            // Replaces item with a new instance of the named type, then stores the database item's
            // id in it.
            item = System.Activator.CreateInstance(GenericUtils.GetTypeAtAnyPrice(dbRecordTypeName));
            ((TableRecordRefBase)item).recordId = dbItem.id;
        }
    }
    #endregion
    #endregion
}
