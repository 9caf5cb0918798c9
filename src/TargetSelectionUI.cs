/*
 * Shows a marker over a target unit, using the ally or enemy images according to Unit.IsEnemy and
 * the normal or selected image according to SetSelected. SetTarget clears all four images and
 * shows the normal one, and a null target hides the whole marker.
 */
using UnityEngine;

public class TargetSelectionUI : MonoBehaviour
{
    public GameObject imageEnemyNormal;
    public GameObject imageEnemySelected;
    public GameObject imageAllyNormal;
    public GameObject imageAllySelected;

    private Unit _target;

    public void SetTarget(Unit unit)
    {
        _target = unit;

        UIUtils.SetActive(imageAllyNormal, false);
        UIUtils.SetActive(imageAllySelected, false);
        UIUtils.SetActive(imageEnemyNormal, false);
        UIUtils.SetActive(imageEnemySelected, false);

        SetSelected(false);
        UIUtils.SetActive(gameObject, _target != null);
    }

    public void SetSelected(bool selected)
    {
        // With no target nothing changes, so all four images stay off.
        if (_target == null)
        {
            return;    
        }
        GameObject inactive = imageAllyNormal;
        GameObject active = imageAllySelected;
        if (IsEnemy())
        {
            inactive = imageEnemyNormal;
            active = imageEnemySelected;
        }
        UIUtils.SetActive(inactive, !selected);
        UIUtils.SetActive(active, selected);
    }

    private bool IsEnemy()
    {
        return _target != null && _target.IsEnemy();
    }
}
