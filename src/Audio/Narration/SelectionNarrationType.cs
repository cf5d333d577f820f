/*
 * A serializable inspector wrapper for a NarrationType selection that defaults to
 * AFFINITY_LEANING_CHANGE, with an implicit conversion from plain NarrationType values.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Audio.Narration {
  [System.Serializable]
  public class SelectionNarrationType : SelectionCustomEnum<NarrationType> {
    public SelectionNarrationType() : base(NarrationType.AFFINITY_LEANING_CHANGE) { }

    public SelectionNarrationType(NarrationType narrationType) : base(narrationType) { }

    public static implicit operator SelectionNarrationType(NarrationType narrationType) {
      return new SelectionNarrationType(narrationType);
    }
  }
}
