/*
 * Serializable schema node entry pairing a node kind with an extType string.
 */
using System;

namespace ZalviRel
{
    [Serializable]
    public class SchemaNodeData
    {
        public NodeType key;
        public string extType;
    }
}
