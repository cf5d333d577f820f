/*
 * Holds one path entry filled from CSV text and ties it to other library data during
 * initialization. Each of four linked data sets is looked up by an explicit id, or by the path's
 * own id when none is given, and attached as a child when found. Validation then reports explicit
 * ids that found nothing. The unlock members let the unlock library attach a definition and let
 * callers ask whether the current profile has unlocked it. Two methods check whether a class id,
 * or a class's tags, is allowed for this path.
 */
using System.Collections.Generic;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
  public class ActorDataPath : DataContainer, IUnlockable
  {
    public readonly IReadOnlyList<string> m_Tags;
    public readonly string m_UnlockId;
    private UnlockDefinition m_UnlockDefinition;

    public readonly int m_OrderPriority;
    
    private List<string> m_ActorClassIds;
    private List<string> m_ActorClassTags;
    
    private readonly string m_ExternalBuffsId;
    private DataExternalBuffs m_DataExternalBuffs;

    private readonly string m_ActorDataEffectsId;
    private ActorDataEffects m_ActorDataEffects;

    private readonly string m_ActorDataRunGoalsId;
    private ActorDataRunGoals m_ActorDataRunGoals;

    private readonly string m_ActorDataSkillReplacementId;
    private ActorDataSkillReplacement m_ActorDataSkillReplacement;
    
    public readonly bool m_ViewedByDefault;

    /// <summary>
    /// The lists start empty rather than null, so the Count checks in the validity methods below
    /// are safe even if nothing fills them.
    /// </summary>
    public ActorDataPath() : base(SourceType.PATH)
    {
      m_Tags = new List<string>();
      m_ActorClassIds = new List<string>();
      m_ActorClassTags = new List<string>();
    }

    /// <summary>
    /// Chains to this() first, so the lists exist before ParseText receives this object to
    /// populate.
    /// </summary>
    public ActorDataPath(
      string parseId,
      string csvText) : this()
    {
      CsvUtils.ParseText(
        csvText,
        parseId,
        this,
        true );
    }

    /// <summary>
    /// Each lookup falls back to m_Id. For example, a path with id "x" and no m_ActorDataEffectsId
    /// looks up "x" in the effects library. A missing result is skipped rather than treated as an
    /// error here.
    /// </summary>
    protected override void InitInternal()
    {
      LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);

      m_DataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(
        m_ExternalBuffsId != null ? m_ExternalBuffsId : m_Id);
      if (m_DataExternalBuffs != null)
      {
        AddChild(m_DataExternalBuffs);
      }
      
      m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(
        m_ActorDataEffectsId != null ? m_ActorDataEffectsId : m_Id);
      if (m_ActorDataEffects != null)
      {
        AddChild(m_ActorDataEffects);
      }

      m_ActorDataRunGoals = SingletonMonoBehaviour<Library<string, ActorDataRunGoals>>.Instance.GetLibraryElement(
        m_ActorDataRunGoalsId != null ? m_ActorDataRunGoalsId : m_Id);
      if (m_ActorDataRunGoals != null)
      {
        AddChild(m_ActorDataRunGoals);
      }

      m_ActorDataSkillReplacement = SingletonMonoBehaviour<Library<string, ActorDataSkillReplacement>>.Instance.GetLibraryElement(
        m_ActorDataSkillReplacementId != null ? m_ActorDataSkillReplacementId : m_Id);
      if (m_ActorDataSkillReplacement != null)
      {
        AddChild(m_ActorDataSkillReplacement);
      }

      // Runs last, after every child found above has been attached.
      SetSourceOfChildren(SourceType.PATH, m_Id);
    }

    /// <summary>
    /// Only fails when an id was given explicitly but its lookup returned null. A failed fallback
    /// lookup by m_Id passes silently.
    /// </summary>
    protected override bool ValidateInternal()
    {
      bool hasValidated = true;
      
      if (m_ExternalBuffsId != null && 
          m_DataExternalBuffs == null )
      {
        ValidationCheckUtils.LogValidationFail(
          $"ActorDataPath:{m_Id} has invalid m_ExternalBuffsId {m_ExternalBuffsId}" );
        hasValidated = false;
      }

      if (m_ActorDataEffectsId != null &&
          m_ActorDataEffects == null )
      {
        ValidationCheckUtils.LogValidationFail(
          $"ActorDataPath:{m_Id} has invalid m_ActorDataEffectId {m_ActorDataEffectsId}" );
        hasValidated = false;
      }

      if (m_ActorDataRunGoalsId != null &&
          m_ActorDataRunGoals == null )
      {
        ValidationCheckUtils.LogValidationFail(
          $"ActorDataPath:{m_Id} has invalid m_ActorDataRunGoalsId {m_ActorDataRunGoalsId}" );
        hasValidated = false;
      }
      
      return hasValidated;
    }

    #region Unlock

    /// <summary>
    /// Falls back to m_Id when no separate unlock id was set.
    /// </summary>
    public string GetUnlockId()
    {
      if ( m_UnlockId == null )
      {
        return m_Id;
      }
      
      return m_UnlockId;
    }

    public bool GetHasUnlock()
    {
      return m_UnlockDefinition != null;
    }

    /// <summary>
    /// A path with no attached unlock definition counts as unlocked. Otherwise the current profile
    /// decides by the definition's id.
    /// </summary>
    public bool GetIsUnlocked()
    {
      bool isUnlocked = true;

      if ( m_UnlockDefinition != null )
      {
        isUnlocked = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsUnlocked(m_UnlockDefinition.m_Id);
      }
      
      return isUnlocked;
    }

    public void SetUnlock(UnlockDefinition unlockDefinition)
    {
      m_UnlockDefinition = unlockDefinition;
    }

    public string GetContentDescription()
    {
      return string.Format(
        Singleton<Localization>.Instance.GetString("unlock_actor_path_description"),
        ActorPathDescription.GetNameString(
          this,
          null,
          true ) );
    }

    /// <summary>
    /// Fails only when an unlock id was set but no definition was attached.
    /// </summary>
    public bool ValidateUnlock()
    {
      bool hasValidated = true;

      if (m_UnlockId != null && m_UnlockDefinition == null)
      {
        ValidationCheckUtils.LogValidationFail(
          $"Class: [{m_Id}] has invalid m_UnlockId [{m_UnlockId}]");
        hasValidated = false;
      }

      return hasValidated;
    }

    #endregion

    /// <summary>
    /// The tag check runs second and overwrites the id result when tags exist. With ids containing
    /// the class but no tag match, the result is false. With both lists empty, it is also false.
    /// </summary>
    public bool GetIsValidForActorDataClass( ActorDataClass actorDataClass )
    {
      bool isValid = false;
      
      if ( m_ActorClassIds.Count > 0 )
      {
        isValid = m_ActorClassIds.Contains( actorDataClass.Id );
      }

      if ( m_ActorClassTags.Count > 0 )
      {
        isValid = ListUtils.ContainsAny( 
          m_ActorClassTags, 
          actorDataClass.GetPotentialTags() );
      }
      
      return isValid;
    }

    /// <summary>
    /// Looks only at class ids, so a path restricted purely by tags returns false here.
    /// </summary>
    public bool GetIsValidForActorClassId( string actorClassId )
    {
      bool isValid = false;
      
      if ( m_ActorClassIds.Count > 0 )
      {
        isValid = m_ActorClassIds.Contains( actorClassId );
      }
      
      return isValid;
    }

    #region External Buffs

    public DataExternalBuffs DataExternalBuffs
    {
      get { return m_DataExternalBuffs; }
    }

    public ActorDataEffects ActorDataEffects
    {
      get { return m_ActorDataEffects; }
    }

    public ActorDataRunGoals ActorDataRunGoals
    {
      get { return m_ActorDataRunGoals; }
    }

    #endregion
  }
}
