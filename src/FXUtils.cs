using System.Collections.Generic;
using UnityEngine;

//================================================================
//! Helpers shared by the rendering effects: gradient blending,
//! material keywords, safe destruction and debug drawing.
//================================================================
public static class FXUtils
{
  public static void SetKeyword(Material material, string keyword, bool isEnabled)
  {
    if (isEnabled)
    {
      material.EnableKeyword(keyword);
    }
    else
    {
      material.DisableKeyword(keyword);
    }
  }

  //! Destroys in play mode, immediately otherwise.
  public static void Destroy(Object obj, float delay = 0.0f)
  {
    if (Application.isPlaying)
    {
      Object.Destroy(obj, delay);
    }
    else
    {
      Object.DestroyImmediate(obj);
    }
  }

  //! The gradient with every colour and alpha scaled by weight.
  public static Gradient WeightedGradient(Gradient gradient, float weight)
  {
    return Combine(new[] { gradient }, (colors, time) => colors[0] * weight);
  }

  //! The sum of the gradients, evaluated at every key time of any of them.
  public static Gradient SumGradient(Gradient[] gradients)
  {
    return Combine(gradients, (colors, time) =>
    {
      Color sum = Color.clear;
      foreach (Color color in colors)
      {
        sum += color;
      }
      return sum;
    });
  }

  public static Gradient Lerp(Gradient from, Gradient to, float t)
  {
    return Combine(new[] { from, to }, (colors, time) => Color.Lerp(colors[0], colors[1], t));
  }

  private static Gradient Combine(Gradient[] gradients, System.Func<Color[], float, Color> combine)
  {
    SortedSet<float> times = new SortedSet<float>();
    foreach (Gradient gradient in gradients)
    {
      foreach (GradientColorKey colorKey in gradient.colorKeys) times.Add(colorKey.time);
      foreach (GradientAlphaKey alphaKey in gradient.alphaKeys) times.Add(alphaKey.time);
    }
    if (times.Count == 0)
    {
      times.Add(0.0f);
    }

    List<GradientColorKey> colorKeys = new List<GradientColorKey>();
    List<GradientAlphaKey> alphaKeys = new List<GradientAlphaKey>();
    Color[] colors = new Color[gradients.Length];
    foreach (float time in times)
    {
      for (int i = 0; i < gradients.Length; ++i)
      {
        colors[i] = gradients[i].Evaluate(time);
      }
      Color combined = combine(colors, time);
      colorKeys.Add(new GradientColorKey(combined, time));
      alphaKeys.Add(new GradientAlphaKey(combined.a, time));
    }

    Gradient result = new Gradient();
    result.SetKeys(colorKeys.ToArray(), alphaKeys.ToArray());
    return result;
  }

  public static void DrawRotatedWireSphere(Transform transform, float radius, Color color)
  {
    Matrix4x4 previousMatrix = Gizmos.matrix;
    Color previousColor = Gizmos.color;
    Gizmos.matrix = transform.localToWorldMatrix;
    Gizmos.color = color;
    Gizmos.DrawWireSphere(Vector3.zero, radius);
    Gizmos.matrix = previousMatrix;
    Gizmos.color = previousColor;
  }

  //! Draws a text label in the scene view; the player has none.
  public static void DrawLabel(Transform transform, Vector3 offset, string format, params object[] args)
  {
#if UNITY_EDITOR
    UnityEditor.Handles.Label(transform.position + offset, string.Format(format, args));
#endif
  }
}
