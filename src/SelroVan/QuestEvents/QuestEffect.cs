/*
 * Holds one quest effect: a type plus a keyed parameter table, and applies it to a level when its
 * owning quest event completes. Setting `type` reseeds the table with that type's default keys.
 * `Apply` either mutates level data directly or wraps the parameters in a game event, attaching
 * the stored delay only for types that support one. The binary constructor and `Save` share one
 * layout, and `ChechForPossibleErrors` checks the referenced ids against the owner's level, so
 * `SetOwner` must be called before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using QuestObjects;

using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.QuestEvents
{
	public class QuestEffect
	{
		/// <summary>
		/// The numeric values are persisted: `Save` writes the type as a single byte and the reader
		/// casts it back, so changing a value changes what existing data loads as.
		/// </summary>
		public enum Type
		{
			None 								= 0,
			WinMission 							= 1, // Win current mission
			LoseMission 							= 2, // Lose current mission
			ActivateQuestEvent 						= 3, // Param - QuestEventId
			DeactivateQuestEvent 					= 4, // Param - QuestEventId
			GameMessage 							= 5, // Param - Localization String
			ActivateQuestObject 					= 6, // Param - QuestObjectId
			Reward 								= 7, // Param - RewardId
			SpawnUnits 							= 8, // Param - questObjectId
			AggressiveBehavior 						= 9, // Param - QuestObjectId
			AddToGlobalParameter				= 10, // Param - changing parameter value
			DeactivateQuestObject 			= 11, // Param - QuestObjectId
			KillUnitsInTriggerZone 			= 12, // Param - QuestObjectId, 
			KillUnitsWithQuestObjectId 		= 13, // Param - QuestObjectId,
			MakeTriggerZoneImpassable 		= 14, // Param - QuestObjectId, 
			KillUnitsInTriggerZoneNoRevive 	= 15, // Param - QuestObjectId, 
			MakeTriggerZonePassable 			= 16, // Param - QuestObjectId, 
			KillUnitsInTriggerZoneInstantly	= 17, // Param - QuestObjectId, 
			KillUnitsWithQuestObjectIdNoRevive = 18,// Param - QuestObjectId, 
			DamageUnitsWithQuestObjectId 		= 19, // Param - QuestObjectId, 
			SetUnitStatsWithQuestObjectId 		= 20,
			DamageUnitsInTriggerZone			= 21,	// Param - QuestObjectId, 
			PopupMessage							= 22,
			PopupWaveCounter						= 23,
			InsertCardInDeckInTriggerZone		= 24, // Param - QuestObjectId, 
			KillUnitsWithQuestObjectIdInstantly	= 25, // Param - QuestObjectId,
			InsertCardInDeckWithObjectId		= 26,
			ChangeRatingById					= 27,
			AddToGlobalParameterByMod			= 28,
		}
		
		public enum GlobalParameterOperationId
		{
			Add = 0,
			AddByMod = 1,
		}
		
		/// <summary>
		/// Keys into `parameters`, also written to the stream as Int32. Keys 4 and 5 hold strings
		/// and every other key holds an int. There is no constant for 3.
		/// </summary>
		public const int KEY_EVENT_ID 			= 0;
		public const int KEY_CHARACTER_ID 		= 1;
		public const int KEY_QUEST_OBJECT_ID 	= 2;
		public const int KEY_STR_TEXT 			= 4;
		public const int KEY_STR_REWARD_ID 		= 5;
		public const int KEY_CREEP_GROUP 		= 6;
		public const int KEY_GLOBAL_PARAMETER_INDEX	= 7;
		public const int KEY_VALUE			 	= 8;
		public const int KEY_HP				 	= 9;
		public const int KEY_EFFORT				= 10;
		public const int KEY_DEFENCE			 	= 11;
		public const int KEY_RAGE					= 12;
		public const int KEY_VISIBILITY_RANGE		= 13;
		
		private Type _type;
		
		/// <summary>
		/// Which keys are present depends on the type; `InitParameters` seeds them. Reads in
		/// `Apply` use the indexer, so a key the type never seeded throws KeyNotFoundException.
		/// </summary>
		public readonly Dictionary<int, object> parameters;
		
		public float delay
		{
			get; private set;
		}
		
		public Type type
		{
			get
			{ return _type;
			}
			// `InitParameters` runs before `_type` changes so it can compare against the old type;
			// assigning the current type again keeps the existing values.
			set
			{ 
				InitParameters( value );
				_type = value;
			}
		}
		
		/// <summary>
		/// Set through `SetOwner` when `QuestEvent.AddEffect` adds this effect;
		/// `ChechForPossibleErrors` reads the level and name from it.
		/// </summary>
		QuestEvent _owner = null;
		
		public QuestEffect()
		{
			parameters = new Dictionary<int, object>();
		}
		
		public QuestEffect( BinaryReader input, int version )
		{
			parameters = new Dictionary<int, object>();
			// Assigning through the property seeds the type's default keys first, so any default
			// key absent from the stream keeps its default value.
			type = (Type) input.ReadByte();
			int count = input.ReadInt32();
			for ( int i = 0; i < count; i++ )
			{
				int key = input.ReadInt32();
				// The key alone decides whether a string or an Int32 follows, mirroring `Save`.
				if ( IsStringKey( key ) )
				{
					parameters[key] = input.ReadString();
				} else
				{
					parameters[key] = input.ReadInt32();
				}
				
				// An unknown key, such as 3, is still read so the stream stays aligned, and is
				// then dropped from the table.
				if ( !IsValidKey( key ) )
				{
					parameters.Remove( key );
				}
			}
			// Delay is only present from version 11 on. `Save` always writes it last, so the
			// reader and writer agree only for versions above 10.
			if ( version > 10 )
				delay = input.ReadSingle();
		}
		
		public void SetOwner( QuestEvent e )
		{
			_owner = e;
		}
		
		public void Save( BinaryWriter output )
		{
			output.Write( (byte) type );
			output.Write( parameters.Count );
			foreach ( KeyValuePair<int, object> keyValuePair in parameters )
			{
				output.Write( keyValuePair.Key );
				if ( IsStringKey( keyValuePair.Key ) )
				{
					output.Write( (string)keyValuePair.Value );
				} else
				{
					output.Write( (int) keyValuePair.Value );
				}
			}
			output.Write( delay );
		}
		
		/// <summary>
		/// Requests for types outside `IsSupportDelay` are ignored, leaving delay at its current
		/// value.
		/// </summary>
		public void SetDelay( float delay )
		{
			if ( IsSupportDelay() )
			{
				this.delay = delay;
			}
		}
		
		/// <summary>
		/// These are the types whose game events get `delay` attached in `SendGameEvent`. All of
		/// them except `SpawnUnits`, `ActivateQuestObject` and `DeactivateQuestObject` send a quest
		/// object id with a value.
		/// </summary>
		public bool IsSupportDelay()
		{
			return _type == Type.ActivateQuestObject ||
				_type == Type.DeactivateQuestObject ||
				_type == Type.KillUnitsInTriggerZone ||
				_type == Type.KillUnitsWithQuestObjectId ||
				_type == Type.KillUnitsWithQuestObjectIdNoRevive ||
				_type == Type.KillUnitsInTriggerZoneNoRevive ||
				_type == Type.SpawnUnits ||
				_type == Type.KillUnitsInTriggerZoneInstantly ||
				_type == Type.DamageUnitsInTriggerZone ||
				_type == Type.DamageUnitsWithQuestObjectId ||
				_type == Type.KillUnitsWithQuestObjectIdInstantly;
		}
		
		/// <summary>
		/// Only the two passability types are replayed after loading; `Apply` handles them by
		/// setting flags on the trigger zone's cells directly rather than sending an event.
		/// </summary>
		public void ApplyAfterLoading( LevelData level )
		{
			if ( _type == Type.MakeTriggerZoneImpassable || _type == Type.MakeTriggerZonePassable )
				Apply( level );
			return;
		}
		
		public void Apply( LevelData level )
		{
			// A null level is logged and the effect is skipped without throwing.
			if ( level == null )
			{
				Log.Error( "QuestEffect: Level not provided" );
				return;
			}
			
			switch ( type )
			{
				case Type.WinMission:
				{
					level.questEventManager.WonMission((int)parameters[KEY_VALUE]);
				}
				break;
				
				case Type.LoseMission:
				{
					level.questEventManager.LostMission();
				}
				break;
				
				case Type.ActivateQuestEvent:
				{
					level.questEventManager.SetEventActive( (int) parameters[KEY_EVENT_ID], true );
				}
				break;
				
				case Type.DeactivateQuestEvent:
				{
					level.questEventManager.SetEventActive( (int) parameters[KEY_EVENT_ID], false );
				}
				break;
				
				case Type.GameMessage:
				{
					SendGameEvent(level, new GameMessageEvent( (int) parameters[KEY_CHARACTER_ID], (string) parameters[KEY_STR_TEXT] ) );
				}
				break;
				
				case Type.PopupMessage:
				{
					SendGameEvent(level, new GamePopupMessageEvent( (string) parameters[KEY_STR_TEXT] ) );
				}
				break;
				
				case Type.PopupWaveCounter:
				{
					// A stored 0 sends false and any other value sends true, so 0 gives false and
					// 5 gives true.
					SendGameEvent( level, new GameCurrentWaveMessageEvent( ((int) parameters[KEY_VALUE] == 0) ? false : true ) );
				}
				break;
				
				case Type.ActivateQuestObject:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.ActivateQuestObject, (int) parameters[KEY_QUEST_OBJECT_ID], -1 ) );
				}
				break;
				
				case Type.SpawnUnits:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.SpawnUnits, (int) parameters[KEY_QUEST_OBJECT_ID], -1 ) );
				}
				break;
				
				case Type.AggressiveBehavior:
				{
					int questObjectId = (int)parameters[KEY_QUEST_OBJECT_ID];
					// `GetCreepGroup` receives the spawner's position in `level.spawners`, not its
					// quest object id. If no spawner matches, the index is -1 and nothing happens.
					int spawnerId = level.spawners.FindIndex((SpawnerData spawner) =>{ return spawner.questObjectId == questObjectId; });
					if(spawnerId != -1)
					level.AddAggredGroup(GameUtils.GetCreepGroup(spawnerId));
				}
				break;
				
				case Type.AddToGlobalParameter:
				{
					SendGameEvent(level, new GameQuestGlobalParameterEvent( GameEventType.ChangeQuestGlobalParam, (int)parameters[KEY_GLOBAL_PARAMETER_INDEX],(int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.DeactivateQuestObject:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.DeactivateQuestObject, (int) parameters[KEY_QUEST_OBJECT_ID], -1 ) );
				}
				break;
				
				case Type.KillUnitsInTriggerZone:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.KillUnitsInTriggerZone, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.KillUnitsWithQuestObjectId:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.KillUnitsWithQuestObjectId, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.KillUnitsWithQuestObjectIdInstantly:
				{
					SendGameEvent(level, new GameQuestObjectEvent(GameEventType.KillUnitsWithQuestObjectIdInstantly, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.MakeTriggerZoneImpassable:
				case Type.MakeTriggerZonePassable:
				{
					int  triggerZoneId = (int)parameters[KEY_QUEST_OBJECT_ID];
					TriggerZoneData triggerZone = level.triggerZones.Find( ( TriggerZoneData zone ) => { return zone.questObjectId == triggerZoneId; } );
					
					// A missing zone is skipped silently here; `ChechForPossibleErrors` is where
					// it is reported.
					if(triggerZone == null) return;
					
					foreach(CellData cell in triggerZone.cells)
					{
						if(type == Type.MakeTriggerZoneImpassable)
						{
							// Both busy flags are set so the cells stay blocked whatever occupies
							// them. `KEY_VALUE` and `KEY_HP` act as flags, where non-zero allows
							// shooting or jumping; both default to 1 in `InitParameters`.
							cell.alwaysBusy = true;
							cell.isBusy		= true;
							cell.isShootable = ( (int)parameters[KEY_VALUE] == 0 ) ? false : true;
							cell.canJumpOver =  ( (int)parameters[KEY_HP] == 0 ) ? false : true;
						}
						else
						{
							cell.alwaysBusy = false;
							// Busy is rebuilt from the current occupant. Shooting and jumping are
							// reopened whatever the impassable step set.
							cell.isBusy		= (cell.occupant != null );
							cell.isShootable = cell.canJumpOver = true;
						}
					}
				}
				break;
				
				case Type.KillUnitsInTriggerZoneNoRevive:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.KillUnitsInTriggerZoneNoRevive, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.KillUnitsInTriggerZoneInstantly:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.KillUnitsInTriggerZoneInstantly, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.KillUnitsWithQuestObjectIdNoRevive:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.KillUnitsWithQuestObjectIdNoRevive, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.DamageUnitsWithQuestObjectId:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.DamageUnitsWithQuestObjectId, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ));
				}
				break;
				
				case Type.SetUnitStatsWithQuestObjectId:
				{
					ProcessSetUnitStats(level);
				}
				break;
				
				case Type.DamageUnitsInTriggerZone:
				{
					SendGameEvent(level, new GameQuestObjectEvent( GameEventType.DamageUnitsInTriggerZone, (int) parameters[KEY_QUEST_OBJECT_ID], (int)parameters[KEY_VALUE] ) );
				}
				break;
				
				case Type.InsertCardInDeckInTriggerZone:
				{
					SendGameEvent( level, new GameQuestObjectEvent( GameEventType.InsertCardInDeckInTriggerZone, (int) parameters[KEY_QUEST_OBJECT_ID], (int) parameters[KEY_VALUE] ) );
				}
				break;
				case Type.InsertCardInDeckWithObjectId:
				{
					SendGameEvent( level, new GameQuestObjectEvent( GameEventType.InsertCardInDeckWithObjectId, (int) parameters[KEY_QUEST_OBJECT_ID], (int) parameters[KEY_VALUE]  ) );
				}
				break;
				case Type.ChangeRatingById:
				{
					// `KEY_EVENT_ID` is sent as the rating id here.
					SendGameEvent( level, new GameChangeRatingEvent( GameEventType.ChangeAccountRating, (int)parameters[KEY_EVENT_ID] , (int)parameters[KEY_VALUE] ) );
				}
				break;
				case Type.AddToGlobalParameterByMod:
				{
					SendGameEvent(level, new GameQuestGlobalParameterEvent( GameEventType.ChangeQuestGlobalParam, (int)parameters[KEY_GLOBAL_PARAMETER_INDEX],(int)parameters[KEY_VALUE] ) );
				}
				break;
				
			}
		}
		
		/// <summary>
		/// Throws an Exception naming the owning event and effect type for the first bad reference
		/// found; types not listed here pass unchecked. `_owner` must be set first.
		/// </summary>
		public void ChechForPossibleErrors()
		{
			LevelData level = _owner.GetLevel();
			if (level == null)
			{
				throw new Exception("Level data is null");
			}
			string fullErrorString = "QuestEvent name: " + _owner.name + " effect: " + _type + " ";
			switch (_type)
			{
				case Type.ActivateQuestEvent:
				case Type.DeactivateQuestEvent:
				{
					int eventId = (int)parameters[KEY_EVENT_ID];
					// Event ids are treated as indexes into the manager's event list, so valid ids
					// run from 0 to Count-1. The default of -1 fails this check.
					if (eventId < 0 || eventId >= level.questEventManager.GetEvents().Count)
					{
						throw new Exception(fullErrorString + ": missing quest event with id: " + eventId);
					}
				}
				break;
					
				case Type.ActivateQuestObject:
				case Type.DeactivateQuestObject:
				{
					int questObjectId = (int)parameters[KEY_QUEST_OBJECT_ID];
					// 0 is the seeded default and is rejected before the lookup.
					if (questObjectId == 0)
					{
						throw new Exception(fullErrorString + ": missing questObjectId: " + questObjectId);
					}
					// Quest objects are looked up through the scene's `GameLogic` singleton, not
					// through the level.
					GameEventsHandler questObjectsManager = SingletonOneScene<GameLogic>.Instance().GetLogicProcessor().GetGameEventsHandler();
					List<QuestObject> questObjects = questObjectsManager.GetQuestObjects();
					QuestObject questObject = questObjects.Find((QuestObject obj) => {return obj.questObjectId == questObjectId; } );
					if (questObject == null)
					{
						throw new Exception(fullErrorString + ": missing questObject with id: " + questObjectId);
					}
				}
				break;
					
				case Type.Reward:
				{
					if (String.IsNullOrEmpty((string)parameters[KEY_STR_REWARD_ID]))
					{
						throw new Exception(fullErrorString + ": rewardId is null or empty");
					}
					// Any exception from the reward lookup is rethrown with the reward id and the
					// original message.
					try
					{
						RewardItemData[] reward = RewardsDB.GetRewards(GetRewardId());
					}
					
					catch (Exception e)
					{
						throw new Exception(fullErrorString + ": can't find reward with id: " + (string)parameters[KEY_STR_REWARD_ID] + " exception: " + e.Message);
					}
				}
				break;
					
				case Type.SpawnUnits:
				{
					int spawnerQuestId = (int)parameters[KEY_QUEST_OBJECT_ID];
					SpawnerData spawner = level.spawners.Find(( SpawnerData obj ) => { return obj.questObjectId == spawnerQuestId; } );
					if (spawner == null || spawnerQuestId == 0)
					{
						throw new Exception(fullErrorString + ": missing spawner with id: " + spawnerQuestId);
					}
				}
				break;
					
				case Type.AddToGlobalParameter:
				case Type.AddToGlobalParameterByMod:
				{
					int globalParameterId = (int)parameters[KEY_GLOBAL_PARAMETER_INDEX];
					List<int> globalParameters = level.questEventManager.GetGlobalParameters();
					// The index must fall inside the manager's global parameter list, from 0 to
					// Count-1.
					if (globalParameterId < 0 || globalParameterId >= globalParameters.Count)
					{
						throw new Exception(fullErrorString + ": missing global parameter id: " + globalParameterId);
					}
				}
				break;
					
				case Type.KillUnitsInTriggerZone:
				case Type.MakeTriggerZoneImpassable:
				case Type.KillUnitsInTriggerZoneNoRevive:
				case Type.MakeTriggerZonePassable:
				case Type.KillUnitsInTriggerZoneInstantly:
				case Type.DamageUnitsInTriggerZone:
				{
					int triggerZoneId = (int)parameters[KEY_QUEST_OBJECT_ID];
					TriggerZoneData trigger = level.triggerZones.Find( ( TriggerZoneData obj ) => { return obj.questObjectId == triggerZoneId; } );
					// An id of 0 is rejected even if a zone with that id exists.
					if (trigger == null || triggerZoneId == 0)
					{
						throw new Exception(fullErrorString + ": missing triggerZone with id: " + triggerZoneId);
					}
				}
				break;
			}
		}
		/// <summary>
		/// Every non-null unit in the level whose quest object id matches gets all seven values
		/// from the table. Each value defaults to -1 in `InitParameters`, and no unit is changed
		/// when none match.
		/// </summary>
		private void ProcessSetUnitStats(LevelData level)
		{
			if(level == null)
				return;
			
			int questObjectId = (int)parameters[KEY_QUEST_OBJECT_ID];
			foreach(ServerUnit u in level.units)
			{
				if(u == null || u.questObjectId != questObjectId)
				continue;
				
					u.SetStats((int)parameters[KEY_HP],(int)parameters[KEY_EFFORT],(int)parameters[KEY_DEFENCE],(int)parameters[KEY_RAGE],(int)parameters[KEY_VALUE],(int)parameters[KEY_CREEP_GROUP],(int)parameters[KEY_VISIBILITY_RANGE]);
			}
		}
	    
		/// <summary>
		/// Every event `Apply` sends goes through here, so a delay reaches only events of
		/// delay-supporting types, even though the binary constructor can load a delay for any
		/// type.
		/// </summary>
		private void SendGameEvent( LevelData levelData, GameEvent e )
		{
			if ( IsSupportDelay() )
			{
				e.SetDelay( delay );
			}
			
			levelData.SendGameEvent( e );
		}
		
		private bool IsStringKey( int key )
		{
			return key == KEY_STR_TEXT ||
				key == KEY_STR_REWARD_ID;
		}
		
		/// <summary>
		/// Lists every KEY_ constant; keys outside this list are discarded by the binary
		/// constructor.
		/// </summary>
		private bool IsValidKey( int key )
		{
			return key == KEY_CHARACTER_ID ||
				key == KEY_EVENT_ID || 
				key == KEY_QUEST_OBJECT_ID || 
				key == KEY_STR_REWARD_ID ||
				key == KEY_STR_TEXT ||
				key == KEY_CREEP_GROUP ||
				key == KEY_GLOBAL_PARAMETER_INDEX ||
				key == KEY_VALUE || 
				key == KEY_HP || 
				key == KEY_EFFORT || 
				key == KEY_DEFENCE || 
				key == KEY_RAGE ||
				key == KEY_VISIBILITY_RANGE;
		}
		
		/// <summary>
		/// Clears the table and seeds only the keys the new type uses. Types with no case here,
		/// such as `LoseMission` or `None`, end with an empty table.
		/// </summary>
		private void InitParameters(Type newType)
		{
			if ( parameters == null || _type == newType )
			{
				return;
			}
			
			parameters.Clear();
			
			switch ( newType )
			{
				case Type.ActivateQuestEvent:
				case Type.DeactivateQuestEvent:
				{
					parameters[KEY_EVENT_ID] = -1;
				}
				break;
				
				case Type.GameMessage:
				{
					parameters[KEY_CHARACTER_ID] = 0;
					parameters[KEY_STR_TEXT] = String.Empty;
				}
				break;

				case Type.PopupMessage:
				{
					parameters[KEY_STR_TEXT] = String.Empty;
				}
				break;
				
				case Type.PopupWaveCounter:
				{
					parameters[KEY_VALUE] = 0;
				}
				break;
				
				case Type.ActivateQuestObject:
				case Type.DeactivateQuestObject:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0;
				}
				break;
				
				case Type.Reward:
				{
					parameters[KEY_STR_REWARD_ID] = String.Empty;
				}
				break;
				
				case Type.SpawnUnits:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0;
				}
				break;
				
				case Type.AggressiveBehavior:
				{
					// Assign creep group
					parameters[KEY_QUEST_OBJECT_ID] = 0;
				}
				break;
				
				case Type.AddToGlobalParameter:
				{
					parameters[KEY_GLOBAL_PARAMETER_INDEX] = 0;
					parameters[KEY_VALUE] = 0;
				}
				break;
				
				case Type.KillUnitsInTriggerZone:
				case Type.KillUnitsWithQuestObjectId:
				case Type.KillUnitsInTriggerZoneNoRevive:
				case Type.KillUnitsInTriggerZoneInstantly:
				case Type.KillUnitsWithQuestObjectIdNoRevive:
				case Type.DamageUnitsWithQuestObjectId:
				case Type.DamageUnitsInTriggerZone:
				case Type.KillUnitsWithQuestObjectIdInstantly:
				{
					// The kill, damage and insert-card types read `KEY_VALUE` in `Apply`, so it
					// must be present for them.
					parameters[KEY_QUEST_OBJECT_ID] = 0; // quest object ID for trigger zone
					parameters[KEY_VALUE] = -1;
				}
				break;
				
				case Type.MakeTriggerZoneImpassable:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0; // quest object ID for trigger zone
					parameters[KEY_VALUE] = 1;
					parameters[KEY_HP] = 1;
				}
				break;
				
				case Type.MakeTriggerZonePassable:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0; // quest object ID for trigger zone
				}
				break;
				
				case Type.WinMission:
				{
					parameters[KEY_VALUE] = 0;
				}
				break;
				case Type.SetUnitStatsWithQuestObjectId:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0;
					parameters[KEY_HP] = -1;
					parameters[KEY_EFFORT] = -1;
					parameters[KEY_DEFENCE] = -1;
					parameters[KEY_RAGE] = -1;
					parameters[KEY_VALUE] = -1;
					parameters[KEY_CREEP_GROUP] = -1;
					parameters[KEY_VISIBILITY_RANGE] = -1;
				}
				break;
				
				case Type.InsertCardInDeckInTriggerZone:
				case Type.InsertCardInDeckWithObjectId:
				{
					parameters[KEY_QUEST_OBJECT_ID] = 0; // quest object ID for trigger zone
					parameters[KEY_VALUE] = 0;
				}break;
				
				case Type.ChangeRatingById:
				{
					parameters[KEY_EVENT_ID] = 0;
					parameters[KEY_VALUE] = 0;
				}break;
				
				case Type.AddToGlobalParameterByMod:
				{
					parameters[KEY_GLOBAL_PARAMETER_INDEX] = 0;
					parameters[KEY_VALUE] = 0;
					// `KEY_EVENT_ID` is seeded here as well, and the table carries it along with
					// the other keys.
					parameters[KEY_EVENT_ID] = 1;
				}break;
				
			}
		}
		
		public bool IsReward()
		{
			return type == Type.Reward;
		}
		
		public string GetRewardId()
		{
			// The cast throws if the table lacks the reward key, which only a `Reward` type seeds.
			return (string) parameters[KEY_STR_REWARD_ID];
		}
		
		public RewardItemData[] GetRewards()
		{
			return RewardsDB.GetRewards( GetRewardId() );
		}
		

		/// <summary>
		/// Setting the type seeds defaults, and the copy loop then overwrites them, so the clone
		/// ends with the same keys. Values are ints or strings, and the owner is not copied.
		/// </summary>
		public QuestEffect TemplateClone()
		{
			QuestEffect clone = new QuestEffect();
			
			clone.type = type;
			clone.delay = delay;
			
			foreach (var item in parameters)
			{
				clone.parameters[item.Key] = item.Value;
			}
			
			// Event references are reset to -1 in the clone, so a cloned activate or deactivate
			// effect fails `ChechForPossibleErrors` until an event is chosen.
			if (clone.parameters.ContainsKey( KEY_EVENT_ID ) && (type == Type.ActivateQuestEvent || type == Type.DeactivateQuestEvent))
			{
				clone.parameters[KEY_EVENT_ID] = -1;
			}
			
			return clone;
		}
	} // ~ QuestEffect
} // ~ QuestEvents
