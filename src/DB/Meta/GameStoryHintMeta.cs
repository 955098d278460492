/*
 * Serializable record describing one story hint: its open condition, target place, highlight,
 * action list, dialog lines and behavior flags. The id lives in a serialized private field behind
 * the IDbItem property, and ToString gives #id: name.
 */
using System;
using System.Collections.Generic;
using DB.Enums;
using DB.Meta.SmallSerializables;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class GameStoryHintMeta : ZalviRel.IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string name;
        public string tag;

        public GameStoryHintOpenCondition openCondition;
        public GameStoryHintAppearPlace targetPlace;
        public GameStoryHintHighlightType highlight;

        public List<GameStoryHintAction> actions;
        public List<GameStoryDialogItem> dialog;

        public bool disable;
        public bool exclusive;
        public bool onceBetweenRaces;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }

        public bool IsPassiveAppearMode()
        {
            // Passive means the open condition names a place other than None; a null condition
            // counts as not passive.
            return openCondition != null && openCondition.place != GameStoryHintAppearPlace.None;
        }
    }
}
