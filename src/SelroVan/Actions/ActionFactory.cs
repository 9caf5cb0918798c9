/*
 * Turns a card action type into a new Action subclass instance and writes that type into its
 * actionType field. Several types share one class and differ only by constructor arguments or by
 * the stored type. The result comes back without any user, card or target set.
 */
namespace SelroVan.Actions
{
    public class ActionFactory
    {
        public ActionFactory() { }

        /// <summary>
        /// Each call builds a fresh instance; Jump yields null, and a type without a case throws.
        /// </summary>
        public static Action Create(GameData.CardData.ActionType type, GameData.LevelData level)
        {
            Action act = null;

            switch (type)
            {
                case GameData.CardData.ActionType.None:
                    act = new NoneAction();
                    break;
                    
                case GameData.CardData.ActionType.Damage:
                    act = new DamageAction();
                    break;
                    
                case GameData.CardData.ActionType.Effort:
                    act = new EffortAction();
                    break;
                    
                // No object is made for Jump, so act stays null, actionType is never set and the
                // caller receives null.
                case GameData.CardData.ActionType.Jump:
                    break;
                    
                case GameData.CardData.ActionType.Heal:
                    act = new HealAction();
                    break;
                    
                case GameData.CardData.ActionType.ModifyParam:
                    act = new ModifyParamAction();
                    break;
                    
                case GameData.CardData.ActionType.DropCardsFromHand:
                    act = new DropCardsFromHand();
                    break;
                    
                case GameData.CardData.ActionType.DrawCards:
                    act = new DrawCardsAction();
                    break;
                    
                case GameData.CardData.ActionType.DestroyEquipment:
                    act = new DestroyEquipmentAction();
                    break;
                    
                // Both status types build a StatusAction; only the stored actionType tells them
                // apart.
                case GameData.CardData.ActionType.StatusUnitStartTurn:
                case GameData.CardData.ActionType.StatusUnitUseCard:
                    act = new StatusAction();
                    break;
                    
                case GameData.CardData.ActionType.SpawnUnit:
                    act = new SpawnUnitAction();
                    break;
                    
                case GameData.CardData.ActionType.ChanceDamage:
                    act = new ChanceDamageAction();
                    break;
                    
                case GameData.CardData.ActionType.ChangeRage:
                    act = new ChangeRageAction();
                    break;
                    
                case GameData.CardData.ActionType.AddActionPoints:
                    act = new AddActionPointsAction();
                    break;
                    
                case GameData.CardData.ActionType.Defence:
                    act = new DefenceAction();
                    break;
                    
                case GameData.CardData.ActionType.AddHealthForEffort:
                    act = new AddHealthForEffortAction();
                    break;
                    
                case GameData.CardData.ActionType.EffortForDefence:
                    act = new EffortForDefenceAction();
                    break;
                    
                case GameData.CardData.ActionType.DecreaseDefenceReceiveHealth:
                    act = new DecreaseDefenceReceiveHealthAction();
                    break;
                    
                // The four AddDefence types share one class. UnitParam picks CardsNum or
                // HealthPercent and Operation picks Less or More; AddDefenceIfMoreCards, for
                // example, passes CardsNum with More.
                case GameData.CardData.ActionType.AddDefenceIfLessCards:
                    act = new AddDefenceIfMoreLessParamAction(
                                    AddDefenceIfMoreLessParamAction.UnitParam.CardsNum,
                                    AddDefenceIfMoreLessParamAction.Operation.Less);
                    break;
                    
                case GameData.CardData.ActionType.AddDefenceIfMoreCards:
                    act = new AddDefenceIfMoreLessParamAction(
                                    AddDefenceIfMoreLessParamAction.UnitParam.CardsNum,
                                    AddDefenceIfMoreLessParamAction.Operation.More);
                    break;
                    
                case GameData.CardData.ActionType.AddDefenceIfLessHealthPercent:
                    act = new AddDefenceIfMoreLessParamAction(
                                    AddDefenceIfMoreLessParamAction.UnitParam.HealthPercent,
                                    AddDefenceIfMoreLessParamAction.Operation.Less);
                    break;
                    
                case GameData.CardData.ActionType.AddDefenceIfMoreHealthPercent:
                    act = new AddDefenceIfMoreLessParamAction(
                                    AddDefenceIfMoreLessParamAction.UnitParam.HealthPercent,
                                    AddDefenceIfMoreLessParamAction.Operation.More);
                    break;
                    
                // Conditional draw types reuse DrawCardsAction with a UnitParam and Operation
                // pair, while plain DrawCards above uses the parameterless constructor.
                case GameData.CardData.ActionType.DrawCardsIfLessHealthPercent:
                    act = new DrawCardsAction(DrawCardsAction.UnitParam.HealthPercent, 
                                            DrawCardsAction.Operation.Less);
                    break;
                    
                case GameData.CardData.ActionType.DrawCardsIfMoreHealthPercent:
                    act = new DrawCardsAction(DrawCardsAction.UnitParam.HealthPercent, 
                                            DrawCardsAction.Operation.More);
                    break;
                    
                case GameData.CardData.ActionType.DrawCardsIfLessEffort:
                    act = new DrawCardsAction(DrawCardsAction.UnitParam.Effort, 
                                            DrawCardsAction.Operation.Less);
                    break;
                    
                case GameData.CardData.ActionType.DrawCardsIfMoreEffort:
                    act = new DrawCardsAction(DrawCardsAction.UnitParam.Effort, 
                                            DrawCardsAction.Operation.More);
                    break;
                    
                case GameData.CardData.ActionType.Reward:
                    act = new RewardAction();
                    break;
                    
                case GameData.CardData.ActionType.KillUnitsOfType:
                    act = new KillUnitsOfTypeAction();
                    break;

                // Any enum value with no case ends here and throws with the type in the message.
                default:
                    throw new System.Exception("Unhandled action type: " + type);
            }

            if (act != null)
            {
                // Set after construction so every returned action reports its type. Action's
                // IsChangeMutableData and NeedSend depend on whether it is ModifyParam.
                act.actionType = type;
            }
            
            return act;
        }
    }
}
