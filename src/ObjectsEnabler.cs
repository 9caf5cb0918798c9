/*
 * Applies rule-based visibility: OnActivate hides every object in allTheObjects, then enables each
 * set's objectsToEnable when all of its non-null visibleTriggers are active in the hierarchy and
 * none of its non-null invisibleTriggers are. Hiding comes first, so a trigger that is also in
 * allTheObjects reads as inactive. Objects enabled by an earlier set can count as triggers for
 * later sets.
 */
using UnityEngine;

public class ObjectsEnabler : MonoBehaviour
{
    public EnablerSet[] elements;
    public GameObject[] allTheObjects;

    [System.Serializable]
    public class EnablerSet
    {
        public GameObject[] visibleTriggers;
        public GameObject[] invisibleTriggers;

        public GameObject[] objectsToEnable;
    }
    
    public void OnActivate()
    {
        HideAllTheObjects();
        
        ShowChosen();
    }
    private void HideAllTheObjects()
    {
        for (int i = 0; i < allTheObjects.Length; i++)
        {
            if (allTheObjects[i] != null)
            {
                UIUtils.SetActive(allTheObjects[i], false);
            }
        }
    }

    private void ShowChosen()
    {
        for (int i = 0; i < elements.Length; i++)
        {
            EnablerSet set = elements[i];

            if (set == null)
            {
                continue;
            }

            // An empty or all-null trigger list never blocks a set; for example, visible {A} and
            // invisible {B} show only when A is active and B is not.
            bool needToShow = true;
            
            for (int j = 0; j < set.visibleTriggers.Length; j++)
            {
                if (set.visibleTriggers[j] != null)
                {
                    if (!set.visibleTriggers[j].activeInHierarchy)
                    {
                        needToShow = false;
                        break;
                    }
                }
            }

            if (needToShow)
            {
                for (int j = 0; j < set.invisibleTriggers.Length; j++)
                {
                    if (set.invisibleTriggers[j] != null)
                    {
                        if (set.invisibleTriggers[j].activeInHierarchy)
                        {
                            needToShow = false;
                            break;
                        }
                    }
                }
            }

            if (needToShow)
            {
                for (int j = 0; j < set.objectsToEnable.Length; j++)
                {
                    UIUtils.SetActive(set.objectsToEnable[j], true);
                }
            }
        }
    }
}
