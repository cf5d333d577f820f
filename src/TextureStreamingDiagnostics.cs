/*
 * Logs Unity's texture streaming statistics on a fixed timer: Start schedules Log, which writes
 * one line of memory figures in millions of bytes followed by streaming counts.
 */
using UnityEngine;

public class TextureStreamingDiagnostics : MonoBehaviour
{
    /// <summary>
    /// Read only once, in Start, so changing it afterward does not change the interval.
    /// </summary>
    [SerializeField] private float m_UpdateDelay = 3f;

    void Start() {
        // The method is found by its name string, so renaming Log stops the logging with no
        // compile error; the zero first delay logs right away.
        InvokeRepeating("Log", 0, m_UpdateDelay);
    }

    void Log() {
        string separator = ", ";
        string formatString = "F1"; // 1 Number to the right of the decimal
        // Multiplying bytes by 1e-06 gives millions of bytes, so 52,428,800 becomes 52.4.
        Debug.Log(
            "***currentTextureMemory=" + (UnityEngine.Texture.currentTextureMemory * 1e-06).ToString(formatString) + separator +
            "desiredTextureMemory=" + (UnityEngine.Texture.desiredTextureMemory * 1e-06).ToString(formatString) + separator +
            "targetTextureMemory=" + (UnityEngine.Texture.targetTextureMemory * 1e-06).ToString(formatString) + separator +
            "totalTextureMemory=" + (UnityEngine.Texture.totalTextureMemory * 1e-06).ToString(formatString) + separator +
            "nonStreamingTextureMemory=" + (UnityEngine.Texture.nonStreamingTextureMemory * 1e-06).ToString(formatString) + separator +
            "streamingRendererCount=" + UnityEngine.Texture.streamingRendererCount.ToString() + separator +
            "streamingTextureCount=" + UnityEngine.Texture.streamingTextureCount.ToString() + separator +
            "streamingMipmapUploadCount=" + UnityEngine.Texture.streamingMipmapUploadCount.ToString() + separator +
            "streamingTextureLoadingCount=" + UnityEngine.Texture.streamingTextureLoadingCount.ToString() + separator +
            "streamingTexturePendingLoadCount=" + UnityEngine.Texture.streamingTexturePendingLoadCount.ToString() + separator +
            "nonStreamingTextureCount=" + UnityEngine.Texture.nonStreamingTextureCount.ToString()
        );
    }
}
