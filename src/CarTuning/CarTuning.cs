/*
 * Holds one named shader parameter and its value, tagged with its kind. Each constructor fills the
 * value field for its kind, sets type to match and puts neutral defaults (0, black, null, zero
 * vector) in the other fields, so readers should switch on type.
 */
using UnityEngine;

namespace CarTuning
{
    /// <summary>
    /// A struct, so assigning it copies all fields, including the Texture reference.
    /// </summary>
    public struct ShaderParameter
    {
        public ShaderParameter(string name, float value)
        {
            this.name = name;
            fValue = value;
            cValue = Color.black;
            tValue = null;
            vValue = Vector4.zero;
            type = ShaderParameterTypes.Float;
        }

        public ShaderParameter(string name, Color value)
        {
            this.name = name;
            fValue = 0f;
            cValue = value;
            tValue = null;
            vValue = Vector4.zero;
            type = ShaderParameterTypes.Color;
        }

        public ShaderParameter(string name, Texture value)
        {
            this.name = name;
            fValue = 0f;
            cValue = Color.black;
            tValue = value;
            vValue = Vector4.zero;
            type = ShaderParameterTypes.Texture;
        }

        public ShaderParameter(string name, Vector4 value)
        {
            this.name = name;
            fValue = 0f;
            cValue = Color.black;
            tValue = null;
            vValue = value;
            type = ShaderParameterTypes.Vector;
        }

        public string name;

        public float fValue;

        public Color cValue;

        public Texture tValue;

        public Vector4 vValue;

        /// <summary>
        /// Decides which one of fValue, cValue, tValue and vValue holds the real value.
        /// </summary>
        public ShaderParameterTypes type;
    }
}
