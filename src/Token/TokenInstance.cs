using Assets.Code.Source;
using Assets.Code.Token.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Buff;
using Assets.Code.Data;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Token
{
	/// <summary>
	/// Token held on an actor. Adds a hidden flag and a consume state that decides when the
	/// container may delete it.
	/// </summary>
	public class TokenInstance : ActorContainerInstance<TokenDefinition>, IJsonSerializable
	{
		bool m_IsHidden = false;

		[DontSerializeToJson]
		TokenConsumeType m_ConsumeType = TokenConsumeType.COUNT; // the actor delete condition

		/// <summary>
		/// When the show-hidden-tokens editor pref is on, the hidden flag is never set, so every
		/// token is visible.
		/// </summary>
		public TokenInstance(TokenDefinition tokenDefinition, ActorInstance actorInstance, bool isHidden, SourceType sourceType, string sourceId, uint sourceActorGuid) : 
			base(tokenDefinition, actorInstance, sourceType, sourceId, sourceActorGuid)
		{
			// show all hidden tokens if dev option is enabled.
			if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_SHOW_HIDDEN_TOKENS))
			{
				m_IsHidden = isHidden || tokenDefinition.IsHidden;
			}
			
			PostCreate();
		}

		public TokenInstance() {}

		/// <summary>
		/// The base check runs first. Without a base reason, a token consumed INSTANT is removed;
		/// any other consume state (COUNT, not consumed) keeps it.
		/// </summary>
		public override bool GetShouldRemove(ActorInstance actorInstance)
		{
			bool shouldRemove = false;
			
			if (!shouldRemove)
			{
				shouldRemove = base.GetShouldRemove(actorInstance);
			}

			if (!shouldRemove && m_ConsumeType == TokenConsumeType.INSTANT)
			{
				shouldRemove = true;
			}
			
			return shouldRemove;
		}
		
		// Support for system specific events where tokens are removed without count
		public void ForceShouldRemove( TokenConsumeType consumeType )
		{
			m_ConsumeType = consumeType;
		}

		public bool GetIsRemoveDelayed()
		{
			return m_ConsumeType == TokenConsumeType.DELAYED; 
		}

		/// <summary>
		/// True for DELAYED and UNTRACKED only. COUNT and PREVIOUS_RESULT do not count as attempted
		/// here.
		/// </summary>
		public bool GetIsConsumeAttempted()
		{
			return m_ConsumeType == TokenConsumeType.DELAYED || m_ConsumeType == TokenConsumeType.UNTRACKED;
		}

		public void SetAsPreviousResult()
		{
			m_ConsumeType = TokenConsumeType.PREVIOUS_RESULT;
		}

		public void ResetConsume()
		{
			m_ConsumeType = TokenConsumeType.COUNT;
		}

		/// <summary>
		/// Applies the definition's effects and raises the consumed event before the new state is
		/// stored, so listeners still see the earlier state on this instance.
		/// </summary>
		public void Consume(TokenConsumeType consumeType, uint actorGuid, TokenContainer tokenContainer, BuffContainer buffContainer, DataContainer actorData)
		{
			TokenApply.Apply(tokenContainer, buffContainer, actorData, Definition);
			EventTokenConsumed.Trigger(consumeType, actorGuid, Definition.m_Id);

			m_ConsumeType = consumeType;
		}

		public bool GetIsPreviousConsumed()
		{
			return m_ConsumeType == TokenConsumeType.PREVIOUS_RESULT;
		}

		/// <summary>
		/// INSTANT and DELAYED always count as consumed. UNTRACKED counts only when the caller passes
		/// true, and COUNT (not consumed) and PREVIOUS_RESULT never do.
		/// </summary>
		public bool GetIsCurrentConsumed( bool isUntracked )
		{
			bool isConsumed = false;
			switch ( m_ConsumeType )
			{
				case TokenConsumeType.INSTANT:
				case TokenConsumeType.DELAYED:
					isConsumed = true;
					break;
				case TokenConsumeType.UNTRACKED:
					isConsumed = isUntracked;
					break;
			}
			return isConsumed;
		}

		public bool GetIsUntracked()
		{
			return m_ConsumeType == TokenConsumeType.UNTRACKED;
		}

		/// <summary>
		/// The consume state is marked not to be serialized, so a loaded token starts back at
		/// COUNT.
		/// </summary>
		public override JToken ToJson()
		{
			return JsonSerializationUtils.PerFieldToJson(this);
		}

		public static TokenInstance FromJson(JToken data)
		{
			return JsonSerializationUtils.PerFieldFromJson<TokenInstance>(data);
		}
		
		public override bool IsHidden { get { return m_IsHidden; } }
		
	}
}
