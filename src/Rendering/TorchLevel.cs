/*
 * A serializable level entry pairing a lookup texture, a blend amount from 0 to 1 and an integer
 * range. Implicit conversions let it stand in for its texture, a presence check or a display name.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.Rendering
{
    [Serializable]
    public class TorchLevel
    {
        public Texture2D lut;
        [Range(0, 1)] public float lutAmount = 0.15f;
        public Vector2Int range;

        public static implicit operator Texture2D(TorchLevel t) => t.lut;
        //Exist Check
        public static implicit operator bool(TorchLevel exists) => exists != null;
        public static implicit operator string(TorchLevel t) => t.lut ? t.lut.name : "New Level";
    }
}
