/*
 * Holds a quest step made of a list of conditions and a list of effects tied to a level. It is
 * built either from a name and id or read from a binary stream whose layout depends on a version
 * number, and Save writes the full newest layout back. OnGameEvent passes each game event to every
 * condition; once all report complete, the effects are applied to the level and the level's quest
 * event manager is notified. Infinite events then reset their conditions so they can complete
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.QuestEvents
{
	public class QuestEvent
	{
		public string name;
		public bool isShowAsObjective;
		public int challengeId;
		public bool isInfinite;
		public bool isReusable;
		private int _id;
		private string _textId = String.Empty;
		
		private List<QuestCondition> _conditions;
		private List<QuestEffect> _effects;
		
		private readonly LevelData _level;
		
		private bool _isComplete;
		private bool _isActive;
		private int _activationTurn = 1;
		
		/// <summary>
		/// Setting true with a level present stamps the current turn and calls OnActivate on every
		/// condition; setting false only clears the flag, and with a null level nothing else runs.
		/// </summary>
		public bool isActive
		{
			get
			{ 
				return _isActive;
			}
			set
			{
				_isActive = value;
				
				if ( _isActive && _level != null )
				{
					_activationTurn = _level.currentTurn;
					
					foreach ( QuestCondition condition in _conditions )
					{
						condition.OnActivate();
					}
				}
			}
		}
		
		public QuestEvent( string name, int id, LevelData level )
		{
			this.name = name;
			_id = id;
			_conditions = new List<QuestCondition>();
			_effects = new List<QuestEffect>();
			_level = level;
			// Goes through the property, so the lists must already exist because the setter walks
			// _conditions.
			isActive = true;
		}
		
		/// <summary>
		/// Reads in the same order Save writes, skipping fields newer than the given version so
		/// they keep their defaults; for example version 5 drops one byte and reads neither
		/// isShowAsObjective nor isInfinite.
		/// </summary>
		public QuestEvent( BinaryReader input, int version, LevelData level )
		{
			_conditions = new List<QuestCondition>();
			_effects = new List<QuestEffect>();
			_level = level;
			if ( version == 5 )
				input.ReadByte();
			if ( version > 5 )
			{
				isShowAsObjective = input.ReadBoolean();
				challengeId = input.ReadInt32();
			}
			name = input.ReadString();
			_id = input.ReadInt32();
			if ( version > 1 )
			{
				// The condition list is still empty here, so the setter records the turn but
				// OnActivate reaches no condition.
				isActive = input.ReadBoolean();
			}
			if ( version > 7 )
				isInfinite = input.ReadBoolean();
			
			int count = input.ReadInt32();
			for ( int i = 0; i < count; i++ )
			{
				QuestCondition condition = new QuestCondition( input, version );
				AddCondition( condition );
			}
			
			count = input.ReadInt32();
			for ( int i = 0; i < count; i++ )
			{
				QuestEffect effect = new QuestEffect( input, version );
				AddEffect( effect );
			}
			
			if ( version > 3 )
				_textId = input.ReadString();
			if (version > 11)
				_isComplete = input.ReadBoolean();
			if(version > 12)
			{
				_activationTurn = input.ReadInt32();
				// A stored 0 becomes 1, the same as the field's default.
				if(_activationTurn == 0)
					_activationTurn = 1;
			}
			if(version > 15)
				isReusable = input.ReadBoolean();
		}
		
		/// <summary>
		/// Writes every field unconditionally, matching the layout read for versions above 15.
		/// </summary>
		public void Save( BinaryWriter output )
		{
			output.Write( isShowAsObjective );
			output.Write( challengeId );
			output.Write( name );
			output.Write( _id );
			output.Write( isActive );
			output.Write( isInfinite );
			output.Write( _conditions.Count );
			foreach ( QuestCondition condition in _conditions )
			{
				condition.Save( output );
			}
			output.Write( _effects.Count );
			foreach ( QuestEffect effect in _effects )
			{
				effect.Save( output );
			}
			
			output.Write( _textId );
			output.Write( _isComplete );
			output.Write( _activationTurn );
			output.Write( isReusable );
		}
		
		/// <summary>
		/// Null is ignored; SetOwner links the condition back to this event.
		/// </summary>
		public void AddCondition( QuestCondition condition )
		{
			if ( condition == null )
			{
				return;
			}
			
			_conditions.Add( condition );
			condition.SetOwner( this );
		}
		
		/// <summary>
		/// RemoveAt throws ArgumentOutOfRangeException for an index outside the list.
		/// </summary>
		public void RemoveCondition( int index )
		{
			_conditions.RemoveAt( index );
		}
		
		public void AddEffect( QuestEffect effect )
		{
			if ( effect == null )
			{
				return;
			}
			
			_effects.Add( effect );
			effect.SetOwner( this );
		}
		
		public void RemoveEffect( int index )
		{
			_effects.RemoveAt( index );
		}
		
		public int GetId()
		{
			return _id;
		}
		
		public int GetActivationTurn()
		{
			return _activationTurn;
		}
		
		public LevelData GetLevel()
		{
			return _level;
		}
		
		public bool IsChallenge()
		{
			return challengeId > 0;
		}
		
		public bool IsReusable()
		{
			return isReusable;
		}
		
		public void SetTextId( string textId )
		{
			_textId = textId;
		}
		
		public string GetTextId()
		{
			return _textId;
		}
		
		/// <summary>
		/// Returns the live list; items added through it skip AddCondition, so their owner is not
		/// set.
		/// </summary>
		public List<QuestCondition> GetConditions()
		{
			return _conditions;
		}
		
		public List<QuestEffect> GetEffects()
		{
			return _effects;
		}
		
		/// <summary>
		/// Returns true if any condition handled the event or the event just completed. With no
		/// conditions, isAllComplete stays true, so the first event completes it.
		/// </summary>
		public bool OnGameEvent( GameEvent e )
		{
			if ( _isComplete || !isActive )
			{
				return false;
			}
			
			bool hasBeenProcessed = false;
			bool isAllComplete = true;
			foreach ( QuestCondition condition in _conditions )
			{
				// Compound assignment evaluates both sides, so every condition sees the event even
				// after one has handled it.
				hasBeenProcessed |= condition.OnGameEvent( e );
				isAllComplete &= condition.IsComplete();
			}
			
			_isComplete = isAllComplete;
			hasBeenProcessed |= _isComplete;
			if ( _isComplete )
			{
				foreach ( QuestEffect effect in _effects )
				{
					effect.Apply( _level );
				}
				
				// Needs _level to be set; clones from TemplateClone have none.
				_level.questEventManager.OnEventComplete( this );
			}
			
			if ( _isComplete && isInfinite )
			{
				foreach( QuestCondition condition in _conditions )
				{
					condition.Reset();
				}
				// Re-assigning true re-runs the setter, moving the activation turn to the current
				// turn and calling OnActivate on each reset condition.
				if ( isActive )
				{
					isActive = true;
				}
				_isComplete = false;
			}
			
			// Uses isAllComplete because _isComplete may have just been cleared for an infinite
			// event, so each completion of an infinite challenge sends its reward event.
			if ( isAllComplete && IsChallenge() )
			{
				_level.SendGameEvent( new GameRewardEvent( GameEventType.ChallengeComplete, -1, challengeId ) );
			}
			
			return hasBeenProcessed;
		}
		
		public bool IsComplete()
		{
			return _isComplete;
		}
		
		public bool IsVictoryQuest()
		{
			return _effects.Find( (QuestEffect obj) => { return obj.type == QuestEffect.Type.WinMission; } ) != null;
		}
		
		public bool HasRewardCards()
		{
			bool hasRewardCards = false;
			foreach ( QuestEffect effect in _effects )
			{
				if ( !effect.IsReward() )
				{
					continue;
				}
				
				RewardItemData[] rewards = effect.GetRewards();
				foreach ( RewardItemData rewardData in rewards )
				{
					if ( rewardData.type == RewardType.SpecificCard ||
						rewardData.type == RewardType.RandomCard )
					{
						hasRewardCards = true;
						break;
					}
				}
				
				if ( hasRewardCards )
				{
					break;
				}
			}
			
			return hasRewardCards;
		}
		
		/// <summary>
		/// Counts matching reward entries, not their amounts; one reward effect holding a
		/// SpecificCard and a RandomCard entry gives 2.
		/// </summary>
		public int GetRewardCardsNum()
		{
			int rewardCardsNum = 0;
			foreach ( QuestEffect effect in _effects )
			{
				if ( !effect.IsReward() )
				{
					continue;
				}
				
				RewardItemData[] rewards = effect.GetRewards();
				foreach ( RewardItemData rewardData in rewards )
				{
					if ( rewardData.type == RewardType.SpecificCard ||
						rewardData.type == RewardType.RandomCard )
					{
						++rewardCardsNum;
					}
				}
			}
			
			return rewardCardsNum;
		}
		
		public RewardItemData[] GetRewards()
		{
			List<RewardItemData> rewards = new List<RewardItemData>();
			
			_effects.ForEach( ( QuestEffect effect ) => {
				
				if ( effect.IsReward() )
				{
					rewards.AddRange(effect.GetRewards());
				}
				
			} );
			
			// Returns null rather than an empty array when no effect gives rewards.
			return rewards.Count > 0 ? rewards.ToArray() : null;
		}
		
		/// <summary>
		/// The copy gets id 1, no level and no challengeId, so it is never a challenge; completion
		/// and activation turn start from defaults, and each condition and effect is copied through
		/// its own TemplateClone and owned by the clone.
		/// </summary>
		public QuestEvent TemplateClone()
		{
			QuestEvent clone = new QuestEvent( name, 1 /*id*/, null );
			clone.isActive = isActive;
			clone.isShowAsObjective = isShowAsObjective;
			clone.isInfinite = isInfinite;
			clone.SetTextId( _textId );
			clone.isReusable = isReusable;
			
			foreach( QuestCondition condition in _conditions )
			{
				clone.AddCondition( condition.TemplateClone() );
			}
			
			foreach( QuestEffect effect in _effects )
			{
				clone.AddEffect( effect.TemplateClone() );
			}
			
			return clone;
		}
	} // ~ QuestEvent
} // ~ QuestEvents
