/*
 * Holds a nullable color, a main texture path and shader parameters for a material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CarTuning
{
    public class MaterialParameters
    {
        public Color? color;

        public string mainTexturePath;

        public List<ShaderParameter> shaderParameters;
    }
}
