/*
 * Holds the outcome of one consumption pass: the summed chance change and the number of tokens
 * taken from the performer and from the target. The fields are readonly and are set only in the
 * constructor.
 */
namespace Assets.Code.Token
{
  public class TokenConsumeInSkillResult
  {
    public readonly float m_DeltaChance;
    public readonly int m_PerformerNumberOfTokensConsumed;
    public readonly int m_TargetNumberOfTokensConsumed;

    public TokenConsumeInSkillResult(float deltaChance, int performerNumberOfTokensConsumed, int targetNumberOfTokensConsumed)
    {
      m_DeltaChance = deltaChance;
      m_PerformerNumberOfTokensConsumed = performerNumberOfTokensConsumed;
      m_TargetNumberOfTokensConsumed = targetNumberOfTokensConsumed;
    }

    /// <summary>
    /// Recomputed from the two side counts on each call.
    /// </summary>
    public int GetNumberOfTokensConsumed() => GetNumberOfPerformerTokensConsumed() + GetNumberOfTargetTokensConsumed();

    public int GetNumberOfPerformerTokensConsumed() => m_PerformerNumberOfTokensConsumed;

    public int GetNumberOfTargetTokensConsumed() => m_TargetNumberOfTokensConsumed;
  }
}
