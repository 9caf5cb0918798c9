/*
 * Always raised as PlayActionEffectOnUnit, pairing a unit with an Action. With no System import,
 * Action here resolves to SelroVan.Actions.Action.
 */
using SelroVan.Actions;

namespace SelroVan.GameEvents {
    public class PlayActionEffectOnUnitEvent : GameEvent {
        public readonly ServerUnit unit;
        public readonly Action action;

        public PlayActionEffectOnUnitEvent(ServerUnit unit, Action action) : base(GameEventType.PlayActionEffectOnUnit) {
            this.unit = unit;
            this.action = action;
        }
    }
}
