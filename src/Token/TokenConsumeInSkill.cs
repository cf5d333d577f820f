/*
 * Picks the token types that apply after a damage calculation, and consumes tokens of one type
 * from a skill's target and performer containers. Every consume overload ends in the six-argument
 * AttemptConsumeTokens, which fills in the attempt limit, the consume cap and the mode. That
 * method drains the target container before the performer's and sums the chance of each consumed
 * token into a TokenConsumeInSkillResult with per-side counts.
 */
using System.Collections.Generic;
using Assets.Code.Math;

namespace Assets.Code.Token
{
  public static class TokenConsumeInSkill
  {
    /// <summary>
    /// A hit adds ON_KILLED first when isKill is set, then one hit type chosen by isDamaging. A
    /// miss adds one miss type chosen by isSkillDamaging and ignores the other flags. For example,
    /// a damaging hit that kills gives [ON_KILLED, ON_DAMAGING_HIT], so the list holds one or two
    /// entries.
    /// </summary>
    public static IReadOnlyList<TokenType> GetPostDamageCalculationTokenTypes(
      bool isHit,
      bool isDamaging,
      bool isKill,
      bool isSkillDamaging
    )
    {
      var postDamageCalculationTokenTypes = new List<TokenType>();
      if (isHit)
      {
        if (isKill)
          postDamageCalculationTokenTypes.Add(TokenType.ON_KILLED);
        if (isDamaging)
          postDamageCalculationTokenTypes.Add(TokenType.ON_DAMAGING_HIT);
        else
          postDamageCalculationTokenTypes.Add(TokenType.ON_NON_DAMAGING_HIT);
      }
      else
      {
        if (isSkillDamaging)
          postDamageCalculationTokenTypes.Add(TokenType.ON_DAMAGING_MISS);
        else
          postDamageCalculationTokenTypes.Add(TokenType.ON_NON_DAMAGING_MISS);
      }

      return postDamageCalculationTokenTypes;
    }

    /// <summary>
    /// Uses TARGET_THEN_PERFORMER with an attempt limit of 1 and a consume cap of 0, and returns
    /// true when the result counts at least one token consumed on either side.
    /// </summary>
    public static bool AttemptConsumeToken(
      TokenContainer performerTokenContainer,
      TokenContainer targetTokenContainer,
      TokenType tokenType
    ) =>
      AttemptConsumeTokens(
        performerTokenContainer,
        targetTokenContainer,
        tokenType,
        TokenConsumeInSkillType.TARGET_THEN_PERFORMER,
        1,
        0
      ).GetNumberOfTokensConsumed() > 0;

    /// <summary>
    /// Same limits as the overload above, but the caller picks the consume mode.
    /// </summary>
    public static bool AttemptConsumeToken(
      TokenContainer performerTokenContainer,
      TokenContainer targetTokenContainer,
      TokenType tokenType,
      TokenConsumeInSkillType tokenConsumeInSkillType
    ) =>
      AttemptConsumeTokens(
        performerTokenContainer,
        targetTokenContainer,
        tokenType,
        tokenConsumeInSkillType,
        1,
        0
      ).GetNumberOfTokensConsumed() > 0;

    /// <summary>
    /// Through the four-argument overload, the attempt limit and the cap both equal the combined
    /// instance count, and BOTH_ALWAYS gives each side that cap.
    /// </summary>
    public static TokenConsumeInSkillResult AttemptConsumeAllTokens(
      TokenContainer performerTokenContainer,
      TokenContainer targetTokenContainer,
      TokenType tokenType
    ) =>
      AttemptConsumeTokens(
        performerTokenContainer,
        targetTokenContainer,
        tokenType,
        TokenConsumeInSkillType.BOTH_ALWAYS
      );

    public static TokenConsumeInSkillResult AttemptConsumeTokens(
      TokenContainer performerTokenContainer,
      TokenContainer targetTokenContainer,
      TokenType tokenType,
      TokenConsumeInSkillType tokenConsumeInSkillType
    )
    {
      // The combined instance count of both containers is used as both the attempt limit and the
      // consume cap.
      var maxConsumeAmount =
        performerTokenContainer.GetNumberOfInstances() + targetTokenContainer.GetNumberOfInstances();

      return AttemptConsumeTokens(
        performerTokenContainer,
        targetTokenContainer,
        tokenType,
        tokenConsumeInSkillType,
        maxConsumeAmount,
        maxConsumeAmount
      );
    }

    /// <summary>
    /// The caller sets the cap; the attempt limit defaults to the combined instance count.
    /// </summary>
    public static TokenConsumeInSkillResult AttemptConsumeTokens(
      TokenContainer performerTokenContainer,
      TokenContainer targetTokenContainer,
      TokenType tokenType,
      TokenConsumeInSkillType tokenConsumeInSkillType,
      int maxConsumeAmount
    ) =>
      AttemptConsumeTokens(
        performerTokenContainer,
        targetTokenContainer,
        tokenType,
        tokenConsumeInSkillType,
        performerTokenContainer.GetNumberOfInstances() + targetTokenContainer.GetNumberOfInstances(),
        maxConsumeAmount
      );

    public static TokenConsumeInSkillResult AttemptConsumeTokens(
      TokenContainer performerTokenContainer,
      TokenContainer targetTokenContainer,
      TokenType tokenType,
      TokenConsumeInSkillType tokenConsumeInSkillType,
      int maxConsumeAttemptAmount,
      int maxConsumeAmount
    )
    {
      // Counts matching tokens on both sides, giving each container the same flag pair it later
      // gets in its consume call, and clamps the total to the given cap with MathUtils.Min.
      int GetNumberOfTokensToConsume(int maxAmountOfTokensToConsume)
      {
        var totalNumberOfTokens = 0;
        totalNumberOfTokens += targetTokenContainer.GetNumberOfTokensOfType(tokenType, false, true);
        totalNumberOfTokens += performerTokenContainer.GetNumberOfTokensOfType(tokenType, true, false);

        return MathUtils.Min(totalNumberOfTokens, maxAmountOfTokensToConsume);
      }

      var performerNumberOfTokensConsumed = 0;
      var targetNumberOfTokensConsumed = 0;
      var positiveTokenConsumedResults = new List<TokenConsumedResult>();

      var numberOfTokensToConsume = GetNumberOfTokensToConsume(maxConsumeAmount);

      var numberOfTokensConsumed = 0;
      // Any other mode, or a zero count, skips the block and returns zero chance and zero counts.
      var isConsumeTypeSupported =
        tokenConsumeInSkillType == TokenConsumeInSkillType.TARGET_THEN_PERFORMER ||
        tokenConsumeInSkillType == TokenConsumeInSkillType.BOTH_ALWAYS;
      if (numberOfTokensToConsume > 0 && isConsumeTypeSupported)
      {
        // Called again before each container call. Under TARGET_THEN_PERFORMER it returns what is
        // left, so the performer gets only the target's remainder: with 3 to consume and 2 taken
        // from the target, the performer call gets 1. BOTH_ALWAYS hands each call the full cap.
        // The guard above keeps the default arm from being reached.
        int GetMaxConsumeAmount()
        {
          return tokenConsumeInSkillType switch
          {
            TokenConsumeInSkillType.TARGET_THEN_PERFORMER => numberOfTokensToConsume - numberOfTokensConsumed,
            TokenConsumeInSkillType.BOTH_ALWAYS => maxConsumeAmount,
            _ => 0
          };
        }

        var targetConsumedTokenResults = targetTokenContainer.AttemptConsumeTokens(
          tokenType,
          maxConsumeAttemptAmount,
          GetMaxConsumeAmount(),
          false,
          true,
          null,
          null
        );

        // This must run before the performer call so that GetMaxConsumeAmount counts the target's
        // share as already used.
        numberOfTokensConsumed += targetConsumedTokenResults.Count;

        var performerConsumedTokenResults = performerTokenContainer.AttemptConsumeTokens(
          tokenType,
          maxConsumeAttemptAmount,
          GetMaxConsumeAmount(),
          true,
          false,
          null,
          null
        );

        numberOfTokensConsumed += performerConsumedTokenResults.Count;

        performerNumberOfTokensConsumed += performerConsumedTokenResults.Count;
        targetNumberOfTokensConsumed += targetConsumedTokenResults.Count;

        positiveTokenConsumedResults.AddRange(targetConsumedTokenResults);
        positiveTokenConsumedResults.AddRange(performerConsumedTokenResults);
      }

      // With nothing consumed, the delta stays 0.
      var positiveChanceDelta = 0f;
      foreach (var positiveTokenConsumedResult in positiveTokenConsumedResults)
        positiveChanceDelta += positiveTokenConsumedResult.m_Chance;

      return new TokenConsumeInSkillResult(
        positiveChanceDelta,
        performerNumberOfTokensConsumed,
        targetNumberOfTokensConsumed
      );
    }
  }
}
