/*
 * Holds one quest condition: a Type, an int parameter map keyed by the KEY_ constants, a progress
 * counter and a completion flag. Game events go to OnGameEvent, which, depending on the type, sets
 * the flag directly, counts matching events up to KEY_VALUE, or re-evaluates a level state on
 * every event. Level data is reached through the QuestEvent given to SetOwner, so turn,
 * global-parameter, spawn, health and alive-unit checks do nothing until an owner is set. Setting
 * type fills default parameters. Save and the stream constructor persist both setup and progress,
 * and ChechForPossibleErrors checks the parameters against the level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.QuestEvents
{
	public class QuestCondition
	{
		/// <summary>
		/// Save writes the value as one byte, so the numbers must stay below 256 and keep their
		/// meaning for saved data to read back the same.
		/// </summary>
		public enum Type
		{
			None 						= 0, // Always complete
			UnitsDied 					= 1, // Params - QuestObjectId (0 - any), Team (-1 - any), Value - count
			TeamUnitsDead 				= 2, // Params - Team, QuestObjectId (0 - any); checked when a unit dies
			MainHeroDied 				= 3, // Param - Team (-1 - any)
			EnterTriggerZone 			= 4, // Params - QuestObjectId of the zone, Team (-1 - any), Value - count
			TurnsPassed 				= 5, // Param - Value: turns since the quest event was activated
			TurnReached 				= 6, // Param - Value: level turn
			GlobalParameter 			= 7, // Params - GlobalParameterIndex, Operation, Value
			MissionWon 					= 8, // Param - Team of the winner (-1 - any)
			MissionLost 				= 9,
			UnitUseCard 				= 10, // Params - QuestObjectId (0 - any), Team (-1 - any), CardId (0 - any), Value - count
			UnitTakeDamage 				= 11, // Params - QuestObjectId (0 - any), Team (-1 - any), Value - count
			UnitSpawned 				= 12, // Params - QuestObjectId (0 - any), Team (-1 - any), Value - count
			QuestObjectActivated 		= 13, // Param - QuestObjectId
			QuestObjectDeactivated 		= 14, // Param - QuestObjectId
			RewardCollected 			= 15, // Param - Value: reward id (0 - any)
			UnitTurnStarted 			= 16, // Params - QuestObjectId (0 - any), Team (-1 - any), Value - count
			UnitHealthPercent 			= 17, // Params - QuestObjectId, Operation, Value
			ChallengeComplete 			= 18, // Param - Value: challenge id (0 - any)
		}
		
		/// <summary>
		/// Stored as an int under KEY_OPERATION; any number outside these makes Compare return
		/// false.
		/// </summary>
		public enum Operation
		{
			Equal 			= 0,
			NotEqual 		= 1,
			Less 			= 2,
			LessEqual 		= 3,
			Greater 		= 4,
			GreaterEqual 	= 5,
		}
		
		/// <summary>
		/// Only these keys survive loading, because IsValidKey drops any other key read from a
		/// stream.
		/// </summary>
		public const int KEY_QUEST_OBJECT_ID 			= 2;
		public const int KEY_TEAM 						= 3;
		public const int KEY_CARD_ID 					= 5;
		public const int KEY_OPERATION 					= 6;
		public const int KEY_GLOBAL_PARAMETER_INDEX 	= 7;
		public const int KEY_VALUE 						= 8;
		
		private Type _type;
		
		public readonly Dictionary<int, int> parameters;
		
		private string _textId = String.Empty;
		private int _counter;
		private bool _isComplete;
		
		QuestEvent _owner = null;
		
		public Type type
		{
			get
			{
				return _type;
			}
			set
			{
				// InitParameters runs before _type changes, so it can tell whether the type is
				// really new.
				InitParameters( value );
				_type = value;
			}
		}
		
		public QuestCondition()
		{
			parameters = new Dictionary<int, int>();
		}
		
		public QuestCondition( BinaryReader input, int version )
		{
			parameters = new Dictionary<int, int>();
			// The type is set before the pairs are read, so its defaults come first and the stored
			// pairs overwrite them. A default key that is absent from the stream keeps its
			// default.
			type = (Type) input.ReadByte();
			int count = input.ReadInt32();
			for ( int i = 0; i < count; i++ )
			{
				int key = input.ReadInt32();
				int value = input.ReadInt32();
				
				if ( IsValidKey( key ) )
				{
					parameters[key] = value;
				}
			}
			// The text id exists from version 4 and progress from version 12, so older data loads
			// with an empty text id and no progress. Save always writes every field.
			if ( version > 3 )
				_textId = input.ReadString();
			if ( version > 11 )
			{
				_counter = input.ReadInt32();
				_isComplete = input.ReadBoolean();
			}
		}
		
		public void SetOwner( QuestEvent e )
		{
			_owner = e;
		}
		
		public void Save( BinaryWriter output )
		{
			output.Write( (byte) type );
			output.Write( parameters.Count );
			foreach ( KeyValuePair<int, int> keyValuePair in parameters )
			{
				output.Write( keyValuePair.Key );
				output.Write( keyValuePair.Value );
			}
			// BinaryWriter throws on a null string, so a null text id is written as empty.
			output.Write( _textId ?? String.Empty );
			output.Write( _counter );
			output.Write( _isComplete );
		}
		
		public string GetTextId()
		{
			return _textId;
		}
		
		public void Reset()
		{
			_counter = 0;
			_isComplete = false;
		}
		
		public void OnActivate()
		{
			// progress is counted from the moment the quest event becomes active
			Reset();
		}
		
		public bool IsComplete()
		{
			return _isComplete;
		}
		
		// Returns true when the event changed the condition's state.
		public bool OnGameEvent( GameEvent e )
		{
			if ( e == null )
			{
				return false;
			}
			
			// Types that check e.id only ever set the flag to true. TurnsPassed, TurnReached,
			// GlobalParameter and UnitHealthPercent ignore e.id, re-evaluate on any event, and can
			// go back to incomplete.
			switch ( _type )
			{
				case Type.None:
					// Completes on the first event of any kind, and reports a change only that
					// once.
					return SetState( true );
					
				case Type.UnitsDied:
					if ( e.id == GameEventType.UnitDied && IsMatchingUnit( ((GameUnitEvent) e).unit ) )
					{
						return Count();
					}
					break;
					
				case Type.TeamUnitsDead:
					if ( e.id == GameEventType.UnitDied )
					{
						ServerUnit unit = ((GameUnitEvent) e).unit;
						// Unlike IsMatchingTeam, there is no -1 wildcard here: the dying unit's
						// team must equal KEY_TEAM exactly. The condition completes once no
						// fighting unit of that team and quest object is left alive.
						if ( unit != null && unit.team == GetParam( KEY_TEAM ) && IsMatchingQuestObject( unit ) && !HasAliveUnits() )
						{
							return SetState( true );
						}
					}
					break;
					
				case Type.MainHeroDied:
					if ( e.id == GameEventType.UnitDied )
					{
						ServerUnit unit = ((GameUnitEvent) e).unit;
						if ( unit != null && unit.IsMainHero() && IsMatchingTeam( unit.team ) )
						{
							return SetState( true );
						}
					}
					break;
					
				case Type.EnterTriggerZone:
					if ( e.id == GameEventType.EnterTriggerZone )
					{
						GameEnterTriggerZoneEvent zoneEvent = (GameEnterTriggerZoneEvent) e;
						int zoneId = GetParam( KEY_QUEST_OBJECT_ID );
						if ( (zoneId == 0 || zoneEvent.questObjectId == zoneId) &&
							zoneEvent.unit != null && IsMatchingTeam( zoneEvent.unit.team ) )
						{
							return Count();
						}
					}
					break;
					
				case Type.TurnsPassed:
				{
					LevelData level = GetLevel();
					if ( level != null && _owner != null )
					{
						// Example: activated on turn 4 with value 3, turn 6 gives 2 and stays
						// incomplete, while turn 7 gives 3 and completes.
						return SetState( GetCurrentTurn( e, level ) - _owner.GetActivationTurn() >= GetParam( KEY_VALUE ) );
					}
				}
				break;
					
				case Type.TurnReached:
				{
					LevelData level = GetLevel();
					if ( level != null )
					{
						return SetState( GetCurrentTurn( e, level ) >= GetParam( KEY_VALUE ) );
					}
				}
				break;
					
				case Type.GlobalParameter:
				{
					LevelData level = GetLevel();
					if ( level != null && level.questEventManager != null )
					{
						int value = level.questEventManager.GetGlobalParameterValueByIndex( GetParam( KEY_GLOBAL_PARAMETER_INDEX ) );
						return SetState( Compare( value ) );
					}
				}
				break;
					
				case Type.MissionWon:
					if ( e.id == GameEventType.MissionWon )
					{
						// A won event without a value matches any team; otherwise its value is
						// compared as the winning team.
						GameEventWithValue wonEvent = e as GameEventWithValue;
						if ( wonEvent == null || IsMatchingTeam( wonEvent.value ) )
						{
							return SetState( true );
						}
					}
					break;
					
				case Type.MissionLost:
					if ( e.id == GameEventType.MissionLose )
					{
						return SetState( true );
					}
					break;
					
				case Type.UnitUseCard:
					if ( e.id == GameEventType.UnitUseCard )
					{
						GameUnitUseCardEvent useCardEvent = (GameUnitUseCardEvent) e;
						int cardId = GetParam( KEY_CARD_ID );
						if ( IsMatchingUnit( useCardEvent.unit ) && (cardId == 0 || useCardEvent.cardId == cardId) )
						{
							return Count();
						}
					}
					break;
					
				case Type.UnitTakeDamage:
					if ( e.id == GameEventType.UnitTakeDamage && IsMatchingUnit( ((GameUnitEvent) e).unit ) )
					{
						return Count();
					}
					break;
					
				case Type.UnitSpawned:
					if ( e.id == GameEventType.SpawnedUnit )
					{
						LevelData level = GetLevel();
						// The spawn event carries only a unit id, so the unit is looked up. With
						// no level or no such unit, nothing is counted.
						ServerUnit unit = level != null ? level.FindUnit( ((GameUnitSpawnEvent) e).unitId ) : null;
						if ( IsMatchingUnit( unit ) )
						{
							return Count();
						}
					}
					break;
					
				case Type.QuestObjectActivated:
				case Type.QuestObjectDeactivated:
				{
					GameEventType eventType = _type == Type.QuestObjectActivated
						? GameEventType.ActivateQuestObject
						: GameEventType.DeactivateQuestObject;
					// The quest object id must match exactly; for these two types, 0 is not a
					// wildcard.
					if ( e.id == eventType && ((GameQuestObjectEvent) e).questObjectId == GetParam( KEY_QUEST_OBJECT_ID ) )
					{
						return SetState( true );
					}
				}
				break;
					
				case Type.RewardCollected:
					if ( e.id == GameEventType.RewardCollected )
					{
						int rewardId = GetParam( KEY_VALUE );
						if ( rewardId == 0 || ((GameRewardEvent) e).rewardId == rewardId )
						{
							return SetState( true );
						}
					}
					break;
					
				case Type.UnitTurnStarted:
					if ( e.id == GameEventType.UnitPreparedForTurn && IsMatchingUnit( ((GameUnitEvent) e).unit ) )
					{
						return Count();
					}
					break;
					
				case Type.UnitHealthPercent:
				{
					ServerUnit unit = FindAliveUnit( GetParam( KEY_QUEST_OBJECT_ID ) );
					// With the defaults LessEqual and 50, a unit at 40 percent completes it and
					// healing to 60 makes it incomplete again. A dead or missing unit also makes
					// it incomplete.
					return SetState( unit != null && Compare( unit.healthPercent ) );
				}
					
				case Type.ChallengeComplete:
					if ( e.id == GameEventType.ChallengeComplete )
					{
						int challengeId = GetParam( KEY_VALUE );
						if ( challengeId == 0 || ((GameRewardEvent) e).challengeId == challengeId )
						{
							return SetState( true );
						}
					}
					break;
			}
			
			return false;
		}
		
		/// <summary>
		/// Needs an owner, which is dereferenced directly. Throws on the first problem found, with
		/// the quest event name and type in the message. The first switch checks counts for the
		/// countable types, and the second checks that referenced ids exist.
		/// </summary>
		public void ChechForPossibleErrors()
		{
			LevelData level = _owner.GetLevel();
			if ( level == null )
			{
				throw new Exception( "Level data is null" );
			}
			string fullErrorString = "QuestEvent name: " + _owner.name + " condition: " + _type + " ";
			switch ( _type )
			{
				case Type.UnitsDied:
				case Type.UnitUseCard:
				case Type.UnitTakeDamage:
				case Type.UnitSpawned:
				case Type.UnitTurnStarted:
				case Type.EnterTriggerZone:
				{
					if ( GetParam( KEY_VALUE ) < 1 )
					{
						throw new Exception( fullErrorString + ": count should be >= 1: " + GetParam( KEY_VALUE ) );
					}
				}
				break;
			}
			
			switch ( _type )
			{
				case Type.EnterTriggerZone:
				{
					int triggerZoneId = GetParam( KEY_QUEST_OBJECT_ID );
					if ( triggerZoneId != 0 )
					{
						TriggerZoneData trigger = level.triggerZones.Find( ( TriggerZoneData obj ) => { return obj.questObjectId == triggerZoneId; } );
						if ( trigger == null )
						{
							throw new Exception( fullErrorString + ": missing triggerZone with id: " + triggerZoneId );
						}
					}
				}
				break;
					
				case Type.UnitsDied:
				case Type.TeamUnitsDead:
				case Type.UnitUseCard:
				case Type.UnitTakeDamage:
				case Type.UnitSpawned:
				case Type.UnitTurnStarted:
				case Type.UnitHealthPercent:
				{
					int questObjectId = GetParam( KEY_QUEST_OBJECT_ID );
					if ( _type == Type.UnitHealthPercent && questObjectId == 0 )
					{
						throw new Exception( fullErrorString + ": missing questObjectId: " + questObjectId );
					}
					// An id counts as present if a placed unit already has it or a spawner gives
					// it to its units.
					if ( questObjectId != 0 && !HasQuestObjectUnits( level, questObjectId ) )
					{
						throw new Exception( fullErrorString + ": missing units with questObjectId: " + questObjectId );
					}
					if ( _type == Type.UnitUseCard && GetParam( KEY_CARD_ID ) != 0 )
					{
						try
						{
							// Any exception from CardsDB.Get is rethrown with this condition's
							// description and the original message.
							CardsDB.Get( GetParam( KEY_CARD_ID ) );
						}
						catch ( Exception e )
						{
							throw new Exception( fullErrorString + ": can't find card with id: " + GetParam( KEY_CARD_ID ) + " exception: " + e.Message );
						}
					}
				}
				break;
					
				case Type.GlobalParameter:
				{
					int globalParameterId = GetParam( KEY_GLOBAL_PARAMETER_INDEX );
					List<int> globalParameters = level.questEventManager.GetGlobalParameters();
					// This is the same index OnGameEvent passes to GetGlobalParameterValueByIndex,
					// so it must lie within the list.
					if ( globalParameterId < 0 || globalParameterId >= globalParameters.Count )
					{
						throw new Exception( fullErrorString + ": missing global parameter id: " + globalParameterId );
					}
				}
				break;
					
				case Type.QuestObjectActivated:
				case Type.QuestObjectDeactivated:
				{
					if ( GetParam( KEY_QUEST_OBJECT_ID ) == 0 )
					{
						throw new Exception( fullErrorString + ": missing questObjectId: 0" );
					}
				}
				break;
					
				case Type.RewardCollected:
				{
					int rewardId = GetParam( KEY_VALUE );
					if ( rewardId != 0 && !RewardsDB.IsRewardExists( rewardId ) )
					{
						throw new Exception( fullErrorString + ": can't find reward with id: " + rewardId );
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Copies setup only: progress and owner are not copied, so the clone needs SetOwner.
		/// Setting type first lays down defaults, which the copied parameters then overwrite.
		/// </summary>
		public QuestCondition TemplateClone()
		{
			QuestCondition clone = new QuestCondition();
			
			clone.type = type;
			clone._textId = _textId;
			
			foreach ( var item in parameters )
			{
				clone.parameters[item.Key] = item.Value;
			}
			
			return clone;
		}
		
		/// <summary>
		/// Gives text such as "UnitsDied(questObjectId: 0, team: -1, value: 3) 1/3", with counter
		/// and target added only for countable types.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( _type );
			sb.Append( "(" );
			bool first = true;
			foreach ( KeyValuePair<int, int> keyValuePair in parameters )
			{
				if ( !first )
				{
					sb.Append( ", " );
				}
				sb.Append( GetKeyName( keyValuePair.Key ) ).Append( ": " ).Append( keyValuePair.Value );
				first = false;
			}
			sb.Append( ")" );
			if ( IsCountable() )
			{
				sb.Append( " " ).Append( _counter ).Append( "/" ).Append( GetParam( KEY_VALUE ) );
			}
			return sb.ToString();
		}
		
		private LevelData GetLevel()
		{
			return _owner != null ? _owner.GetLevel() : null;
		}
		
		/// <summary>
		/// A missing key reads as 0. That means any for quest object, card, reward and challenge
		/// ids, but for team it is a real team, not the -1 wildcard.
		/// </summary>
		private int GetParam( int key )
		{
			int value;
			return parameters.TryGetValue( key, out value ) ? value : 0;
		}
		
		private bool SetState( bool complete )
		{
			// Reports only a flip, so setting an already complete condition to complete again
			// returns false.
			bool changed = _isComplete != complete;
			_isComplete = complete;
			return changed;
		}
		
		/// <summary>
		/// Returns true on every increment, not only on completion. Example with value 3: the first
		/// two matches return true with counter 1 and 2, the third completes, and a fourth returns
		/// false with the counter left at 3.
		/// </summary>
		private bool Count()
		{
			if ( _isComplete )
			{
				return false;
			}
			
			_counter++;
			if ( _counter >= GetParam( KEY_VALUE ) )
			{
				_isComplete = true;
			}
			return true;
		}
		
		/// <summary>
		/// These are the types that use Count, and ToString shows progress only for them.
		/// </summary>
		private bool IsCountable()
		{
			return _type == Type.UnitsDied ||
				_type == Type.EnterTriggerZone ||
				_type == Type.UnitUseCard ||
				_type == Type.UnitTakeDamage ||
				_type == Type.UnitSpawned ||
				_type == Type.UnitTurnStarted;
		}
		
		private static int GetCurrentTurn( GameEvent e, LevelData level )
		{
			GameTurnEvent turnEvent = e as GameTurnEvent;
			// A turn event carries its own turn number, which is used ahead of the level's current
			// turn.
			return turnEvent != null ? turnEvent.currentTurn : level.currentTurn;
		}
		
		private bool Compare( int value )
		{
			int expected = GetParam( KEY_VALUE );
			// Example: GreaterEqual with value 5 is true for any compared value of 5 or more.
			switch ( (Operation) GetParam( KEY_OPERATION ) )
			{
				case Operation.Equal:
					return value == expected;
				case Operation.NotEqual:
					return value != expected;
				case Operation.Less:
					return value < expected;
				case Operation.LessEqual:
					return value <= expected;
				case Operation.Greater:
					return value > expected;
				case Operation.GreaterEqual:
					return value >= expected;
			}
			return false;
		}
		
		private bool IsMatchingTeam( int team )
		{
			int expected = GetParam( KEY_TEAM );
			return expected == -1 || team == expected;
		}
		
		private bool IsMatchingQuestObject( ServerUnit unit )
		{
			int questObjectId = GetParam( KEY_QUEST_OBJECT_ID );
			return questObjectId == 0 || unit.questObjectId == questObjectId;
		}
		
		private bool IsMatchingUnit( ServerUnit unit )
		{
			return unit != null && IsMatchingQuestObject( unit ) && IsMatchingTeam( unit.team );
		}
		
		private static bool IsFightingUnit( ServerUnit unit )
		{
			return unit != null && unit.CanInteractWithAI();
		}
		
		/// <summary>
		/// Without a level, units are taken as still alive, so TeamUnitsDead cannot complete. Only
		/// units passing CanInteractWithAI count.
		/// </summary>
		private bool HasAliveUnits()
		{
			LevelData level = GetLevel();
			if ( level == null )
			{
				return true;
			}
			
			int team = GetParam( KEY_TEAM );
			foreach ( ServerUnit unit in level.units )
			{
				if ( IsFightingUnit( unit ) && !unit.IsDead() && unit.team == team && IsMatchingQuestObject( unit ) )
				{
					return true;
				}
			}
			return false;
		}
		
		private ServerUnit FindAliveUnit( int questObjectId )
		{
			LevelData level = GetLevel();
			if ( level == null || questObjectId == 0 )
			{
				return null;
			}
			
			// Returns the first living unit with the id; 0 or a missing level gives null.
			return level.units.Find( ( ServerUnit unit ) => { return unit != null && !unit.IsDead() && unit.questObjectId == questObjectId; } );
		}
		
		private static bool HasQuestObjectUnits( LevelData level, int questObjectId )
		{
			// Looks at both placed units and spawners, so an id given only to units spawned later
			// still passes.
			return level.units.Exists( ( ServerUnit unit ) => { return unit != null && unit.questObjectId == questObjectId; } ) ||
				level.spawners.Exists( ( SpawnerData spawner ) => { return spawner.unitsQuestObjectId == questObjectId; } );
		}
		
		private static string GetKeyName( int key )
		{
			switch ( key )
			{
				case KEY_QUEST_OBJECT_ID:
					return "questObjectId";
				case KEY_TEAM:
					return "team";
				case KEY_CARD_ID:
					return "cardId";
				case KEY_OPERATION:
					return "operation";
				case KEY_GLOBAL_PARAMETER_INDEX:
					return "globalParameter";
				case KEY_VALUE:
					return "value";
			}
			// Keys without a name print as their number.
			return key.ToString();
		}
		
		private bool IsValidKey( int key )
		{
			return key == KEY_QUEST_OBJECT_ID ||
				key == KEY_TEAM ||
				key == KEY_CARD_ID ||
				key == KEY_OPERATION ||
				key == KEY_GLOBAL_PARAMETER_INDEX ||
				key == KEY_VALUE;
		}
		
		private void InitParameters( Type newType )
		{
			// An unchanged type with filled parameters keeps them, so edited or loaded values
			// survive a repeated assignment. Otherwise the parameters are cleared and refilled
			// with defaults; None and MissionLost get none.
			if ( parameters == null || _type == newType && parameters.Count > 0 )
			{
				return;
			}
			
			parameters.Clear();
			
			switch ( newType )
			{
				case Type.UnitsDied:
				case Type.UnitUseCard:
				case Type.UnitTakeDamage:
				case Type.UnitSpawned:
				case Type.UnitTurnStarted:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0;
					parameters[KEY_TEAM] = -1;
					parameters[KEY_VALUE] = 1;
					if ( newType == Type.UnitUseCard )
					{
						parameters[KEY_CARD_ID] = 0;
					}
				}
				break;
				
				case Type.TeamUnitsDead:
				{
					// Team defaults to 1 here, because TeamUnitsDead has no -1 wildcard.
					parameters[KEY_TEAM] = 1;
					parameters[KEY_QUEST_OBJECT_ID] = 0;
				}
				break;
				
				case Type.MainHeroDied:
				case Type.MissionWon:
				{
					parameters[KEY_TEAM] = -1;
				}
				break;
				
				case Type.EnterTriggerZone:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0; // quest object ID for trigger zone
					parameters[KEY_TEAM] = -1;
					parameters[KEY_VALUE] = 1;
				}
				break;
				
				case Type.TurnsPassed:
				case Type.TurnReached:
				case Type.RewardCollected:
				case Type.ChallengeComplete:
				{
					parameters[KEY_VALUE] = 0;
				}
				break;
				
				case Type.GlobalParameter:
				{
					parameters[KEY_GLOBAL_PARAMETER_INDEX] = 0;
					parameters[KEY_OPERATION] = (int) Operation.GreaterEqual;
					parameters[KEY_VALUE] = 0;
				}
				break;
				
				case Type.QuestObjectActivated:
				case Type.QuestObjectDeactivated:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0;
				}
				break;
				
				case Type.UnitHealthPercent:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0;
					parameters[KEY_OPERATION] = (int) Operation.LessEqual;
					parameters[KEY_VALUE] = 50;
				}
				break;
			}
		}
	} // ~ QuestCondition
} // ~ QuestEvents
