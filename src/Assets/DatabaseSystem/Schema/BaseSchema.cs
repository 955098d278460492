/*
 * Serializable ScriptableObject base that stores schema items in a list and finds them by list
 * position or by id. Id lookups scan the list and use the first item whose id matches. Typed
 * getters return null when the id is absent or the item is not of the requested type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Object = System.Object;


namespace ZalviRel
{
    [Serializable]
    public abstract class BaseSchema<SchemaType> : ScriptableObject, ISchema where SchemaType : class, IDbItem
    {
        [HideInInspector]
        public int nextItemId = 1;
        
        public List<SchemaType> m_database = new List<SchemaType>(8);

        /// <summary>
        /// ElementAt throws for an out-of-range index, and the as cast gives null if the item is
        /// not of type Type.
        /// </summary>
        public Type GetElementByIndex<Type>(int index) where Type : class, IDbItem
        {
            return m_database.ElementAt(index) as Type;
        }
        
        public Type GetElementById<Type>(int id) where Type : class, IDbItem
        {
            int index = FindIndexById(id);
            // A missing id gives index -1, which returns null instead of throwing.
            return index < 0 ? null : m_database.ElementAt(index) as Type;
        }
        
        public Object GetElementById(int id, System.Type type)
        {
            int index = FindIndexById(id);
            return index < 0 ? null : m_database.ElementAt(index);
        }
        
        public bool ContainsElementByIndex<Type>(int index) where Type : class, IDbItem
        {
            return index >= 0 && index < m_database.Count;
        }
        
        public bool ContainsElementById<Type>(int id) where Type : class, IDbItem
        {
            // A missing id maps to -1, which fails the lower bound check, so this returns false.
            return ContainsElementByIndex<Type>(FindIndexById(id));
        }
        
        private int FindIndexById(int id)
        {
            // This is a linear scan that returns -1 when no item matches.
            return m_database.FindIndex(item => item.id == id);
        }
        
        public int Count
        {
            get { return m_database.Count; }
        }
    }
}
