/*
 * Collects extension methods for Material, Shader, vectors and Gradient. The Reset methods fetch
 * each named property's declared default through the Default helpers, which find the property's
 * index on the shader. The keyword helpers either toggle a single keyword or keep one keyword per
 * group enabled, and ToTex bakes a gradient into a texture row.
 */
using UnityEngine;

using Object = UnityEngine.Object;

namespace Assets.Code
{
    public static class ShaderUtils
    {
        #region Set Properties To Default
        /// <summary>
        /// Sets the floats to their default value in the shader
        /// </summary>
        public static void ResetFloats(this Material material, params string[] props)
        {
            // A material without a shader, or a null list, is left untouched; null or empty names
            // inside the list are skipped one by one.
            if (!material.shader || props == null)
                return;

            foreach (var prop in props)
                if (!string.IsNullOrEmpty(prop))
                    material.SetFloat(prop, material.DefaultFloat(prop));
        }
        /// <summary>
        /// Sets the vectors to their default value in the shader
        /// </summary>
        public static void ResetVectors(this Material material, params string[] props)
        {
            if (!material.shader || props == null)
                return;

            foreach (var prop in props)
                if (!string.IsNullOrEmpty(prop))
                    material.SetVector(prop, material.DefaultVector(prop));
        }
        /// <summary>
        /// Sets the colors to their default value in the shader
        /// </summary>
        public static void ResetColors(this Material material, params string[] props)
        {
            if (!material.shader || props == null)
                return;

            foreach (var prop in props)
                if (!string.IsNullOrEmpty(prop))
                    material.SetColor(prop, material.DefaultColor(prop));
        }
        #endregion

        #region Get Properties Default Values
        public static float DefaultFloat(this Material material, string propertyName)
            => DefaultFloat(material.shader, propertyName);
        public static float DefaultFloat(this Shader shader, string propertyName)
            => shader.GetPropertyDefaultFloatValue(shader.FindPropertyIndex(propertyName));

        public static Vector4 DefaultVector(this Material material, string propertyName)
            => DefaultVector(material.shader, propertyName);
        public static Vector4 DefaultVector(this Shader shader, string propertyName)
            => shader.GetPropertyDefaultVectorValue(shader.FindPropertyIndex(propertyName));

        public static Color DefaultColor(this Material material, string propertyName)
            => DefaultColor(material.shader, propertyName);
        public static Color DefaultColor(this Shader shader, string propertyName)
            => shader.GetPropertyDefaultVectorValue(shader.FindPropertyIndex(propertyName)).ToColor();
        #endregion

        #region Vector Conversions
        public static Color ToColor(this Vector4 v) => new Color(v.x, v.y, v.z, v.w);
        /// <summary>
        /// The three-component Color constructor sets alpha to 1.
        /// </summary>
        public static Color ToColor(this Vector3 v) => new Color(v.x, v.y, v.z);
        public static Vector2 XZ(this Vector3 v3) => new Vector2(v3.x, v3.z);
        public static Vector2 YZ(this Vector3 v3) => new Vector2(v3.y, v3.z);
        public static Vector2 ZW(this Vector4 v4) => new Vector2(v4.z, v4.w);
        public static Vector4 XYZW(this Vector2 xy, Vector2 zw) => new Vector4(xy.x, xy.y, zw.x, zw.y);
        #endregion

        #region Set Keywords
        public static void SetKeyword(this Material material, string keyword, bool enable)
        {
            // A null material is ignored rather than throwing.
            if (material == null) {  return; }

            if (enable)
                material.EnableKeyword(keyword);
            else
                material.DisableKeyword(keyword);

            material.Dirty();
        }

        /// <summary>
        /// Treats group as mutually exclusive keywords: with group {A, B, C} and A enabled,
        /// enabling B disables A and then enables B; keywords outside the group stay as they are.
        /// </summary>
        public static void EnableKeyword(this Material material, string keyword, string[] group)
        {
            // A null or empty keyword changes nothing, not even the other members of the group.
            if (string.IsNullOrEmpty(keyword))
                return;

            // Disables every other enabled keyword on the material that is in the group,
            // before turning this one on.
            foreach (var kw in material.shaderKeywords)
                if (kw != keyword && group != null && System.Array.IndexOf(group, kw) >= 0)
                    material.DisableKeyword(kw);

            // With a null group nothing was disabled above, so the call only enables the keyword,
            // and only if it is off.
            if (!material.IsKeywordEnabled(keyword))
                material.EnableKeyword(keyword);
        }

        public static void Dirty(this Material material)
        {
        }
        #endregion

        #region Other Stuff
        /// <summary> 
        /// Convert a gradient to a texture.
        /// </summary>
        public static Texture2D ToTex(this Gradient gradient,
            TextureWrapMode textureWrapMode = TextureWrapMode.Clamp, FilterMode filterMode = FilterMode.Point,
            int width = 256, int height = 1, bool isLinear = false, bool hasMipMap = false
        )
        {
            // The texture is created without mipmaps, and isLinear selects linear rather than sRGB
            // handling of the stored colors.
            var tex = new Texture2D(width, height, TextureFormat.ARGB32, false, isLinear);
            tex.wrapMode = textureWrapMode;
            tex.filterMode = filterMode;

            // Samples at x / width, so a 256-wide texture covers 0 to 255/256 and never reads the
            // gradient's end at 1; only row 0 is written.
            for (var x = 0; x < width; x++)
                tex.SetPixel(x, 0, gradient.Evaluate((float)x / width));

            // Uploads the pixels to the GPU without recalculating mipmaps.
            tex.Apply(false);
            return tex;
        }
        #endregion
    }
}
