/*
 * Restarts two scene objects on click by deactivating and then reactivating both, so their
 * OnEnable logic runs again.
 */
using UnityEngine;
public class FXActivatorFX : MonoBehaviour
{
    [SerializeField]
    private GameObject FxobObject;
    [SerializeField]
    private GameObject TemplateObjct;
    void Start()
    {
    }
    public void onClick()
    {
        FxobObject.SetActive(false);
        TemplateObjct.SetActive(false);
        FxobObject.SetActive(true);
        TemplateObjct.SetActive(true);
    }
    void Update()
    {
    }
}
