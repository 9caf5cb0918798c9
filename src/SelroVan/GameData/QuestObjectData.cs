
/*
 * Base for quest objects, fixing the quest object id at construction.
 */
namespace SelroVan.GameData {
    public abstract class QuestObjectData {
        public readonly int questObjectId;

        protected QuestObjectData(int questObjectId) {
            this.questObjectId = questObjectId;
        }
    }
}
