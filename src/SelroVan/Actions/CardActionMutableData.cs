/*
 * Holds a per-use copy of a card's accuracy and parameter values that modifiers can read and
 * change without touching the source array.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class CardActionMutableData
    {
        public readonly CardData card;
        public readonly CardData.ActionType actionType;

        public int accuracy;
        public int[] parameters;

        public CardActionMutableData(CardData card, CardData.ActionType actionType, int[] parameters)
        {
            this.card = card;
            this.actionType = actionType;

            // With no card the accuracy starts at 0.
            accuracy = card != null ? card.accuracy : 0;

            // every parameter a modifier can name exists; those the card does not list are 0
            int length = ModifyParamAction.ParamName.ActionParameter7 - ModifyParamAction.ParamName.ActionParameter0 + 1;

            if (parameters != null && parameters.Length > length)
            {
                length = parameters.Length;
            }

            // The array is at least as long as the span from ActionParameter0 to ActionParameter7,
            // and longer when the card supplies more values; the extra slots are 0.
            this.parameters = new int[length];

            if (parameters != null)
            {
                System.Array.Copy(parameters, this.parameters, parameters.Length);
            }
        }

        public int GetParameter(int index)
        {
            // Reading outside the array returns 0 instead of throwing.
            if (index < 0 || index >= parameters.Length)
            {
                return 0;
            }

            return parameters[index];
        }

        public void SetParameter(int index, int value)
        {
            // Negative indexes are ignored, and an index past the end grows the array to index +
            // 1, filling the new slots with 0.
            if (index < 0)
            {
                return;
            }

            if (index >= parameters.Length)
            {
                System.Array.Resize(ref parameters, index + 1);
            }

            parameters[index] = value;
        }

        public override string ToString()
        {
            return "(accuracy: " + accuracy + "; params: " + ArrayUtils.ToString(parameters) + ")";
        }
    }
}
