/*
 * A serializable inspector wrapper for a DisableNarrationType selection that defaults to NONE. Its
 * implicit conversion lets a plain enum value be assigned wherever this wrapper is expected.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Audio.Narration {
  [System.Serializable]
  public class SelectionDisableNarrationType : SelectionCustomEnum<DisableNarrationType> {
    public SelectionDisableNarrationType() : base(DisableNarrationType.NONE) { }

    public SelectionDisableNarrationType(DisableNarrationType disableNarrationType) : base(disableNarrationType) { }

    public static implicit operator SelectionDisableNarrationType(DisableNarrationType disableNarrationType) {
      return new SelectionDisableNarrationType(disableNarrationType);
    }
  }
}
