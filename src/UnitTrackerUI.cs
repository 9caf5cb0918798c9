/*
 * Shows an edge-of-screen marker pointing toward the current unit while that unit is outside the
 * main camera's view. Each Update projects the unit's screen position onto the screen border,
 * computes the angle from the screen centre, and moves that point into UI camera space. It then
 * keeps the sprite inside the UI root's area and rotates directionRoot to face the unit.
 * OnGoToUnit centres the camera on the unit and suppresses the marker until the camera stops
 * moving. Awake disables the component if no UI camera or UIRoot is found.
 */
using UnityEngine;

public class UnitTrackerUI : MonoBehaviour
{
    public UISprite image;

    public GameObject directionRoot;

    private Camera _uiCamera;

    private UIRoot _uiRoot;

    /// <summary>
    /// Set by OnGoToUnit; while the camera is still moving, Update returns early, leaving the
    /// marker hidden.
    /// </summary>
    private bool _waitCameraMove;

    void Awake()
    {
        UICamera uiCamera = (UICamera)FindObjectOfType(typeof(UICamera));
        _uiRoot = (UIRoot)FindObjectOfType(typeof(UIRoot));
        if (uiCamera != null && _uiRoot != null)
        {
            _uiCamera = uiCamera.gameObject.GetComponent<Camera>();
        }
        else
        {
            enabled = false;
        }

        SetVisible(false);
    }

    void Update()
    {
        CameraMovement cameraMovement = GameLogic.Instance().GetCameraMovement();
        if (_waitCameraMove && cameraMovement != null && cameraMovement.IsMove())
        {
            // Wait camera move end after GoTo
            return;
        }

        _waitCameraMove = false;

        Unit currUnit = GameLogic.Instance().GetCurrentUnit();
        // A missing or dead current unit hides the marker.
        if (currUnit == null || currUnit.IsDead())
        {
            SetVisible(false);
            return;
        }

        if (Camera.main == null)
        {
            return;
        }

        // Get the object W2S coordinates.
        Vector3 pos = currUnit.GetTransform().position;
        Vector3 viewPortPos = Camera.main.WorldToViewportPoint(pos);
        // A viewport position inside 0..1 on both axes means the unit is already on screen, so no
        // marker is needed.
        if (viewPortPos.x >= 0 && viewPortPos.x <= 1 && viewPortPos.y >= 0 && viewPortPos.y <= 1)
        {
            // Unit in main camera view
            SetVisible(false);
            return;
        }

        // Negative depth means the unit is behind the camera; x and y are negated before the edge
        // projection.
        if (viewPortPos.z < 0)
        {
            viewPortPos.x *= -1;
            viewPortPos.y *= -1;
        }

        float x = viewPortPos.x*Camera.main.pixelWidth;
        float y = viewPortPos.y*Camera.main.pixelHeight;

        // Project unit to 2d screen edge
        Vector2 projectedNode = ProjectToEdge(x, y);

        float angle = CalculateAngle(
            Camera.main.pixelWidth * 0.5f,
            Camera.main.pixelHeight * 0.5f,
            projectedNode.x,
            projectedNode.y);

        // Converts the edge point back to viewport space and clamps it to 0..1, so the UI position
        // stays inside the UI camera's view.
        viewPortPos = Camera.main.ScreenToViewportPoint(projectedNode);
        viewPortPos.x = Mathf.Clamp01(viewPortPos.x);
        viewPortPos.y = Mathf.Clamp01(viewPortPos.y);
        Vector3 uiTargetPosition = _uiCamera.ViewportToWorldPoint(viewPortPos);

        if (image != null)
        {
            transform.position = uiTargetPosition;

            Vector3 localPos = transform.localPosition;
            localPos.x = Mathf.RoundToInt(localPos.x);
            localPos.y = Mathf.RoundToInt(localPos.y);
            localPos.z = 0;

            Rect uiCameraRect = _uiCamera.pixelRect;
            float rectWidth = uiCameraRect.width;
            float rectHeight = uiCameraRect.height;

            float adjustment = _uiRoot.pixelSizeAdjustment;
            // When the UI root applies pixel-size adjustment, the camera's pixel rect is rescaled
            // to the root's virtual height. For example, with a 2160-pixel-high rect and
            // activeHeight 1080, the scale is 0.5, so a width of 3840 becomes 1920. The halved
            // extents are then 960 by 540 around the centre.
            if (adjustment != 1.0f && rectHeight > 1.0f)
            {
                float scale = _uiRoot.activeHeight/rectHeight;
                rectWidth *= scale;
                rectHeight *= scale;
            }

            rectWidth *= 0.5f;
            rectHeight *= 0.5f;

            // Constrain to borders
            if (localPos.x - image.width < -rectWidth)
            {
                localPos.x = -rectWidth + image.width;
            }

            if (localPos.x + image.width > rectWidth)
            {
                localPos.x = rectWidth - image.width;
            }

            if (localPos.y - image.height < -rectHeight)
            {
                localPos.y = -rectHeight + image.height;
            }

            if (localPos.y + image.height > rectHeight)
            {
                localPos.y = rectHeight - image.height;
            }

            localPos.x = Mathf.RoundToInt(localPos.x);
            localPos.y = Mathf.RoundToInt(localPos.y);
            transform.localPosition = localPos;

            if (directionRoot != null)
            {
                Quaternion finalAngle = Quaternion.Euler(new Vector3(0, 0, angle));
                directionRoot.transform.rotation = finalAngle;
            }

            // The marker is only shown when an image is assigned.
            SetVisible(true);
        }
    }

    /// <summary>
    /// Scales the vector from the screen centre out to the point where it meets the border. k is
    /// the slope of the screen diagonal, and a steeper vector hits the top or bottom edge, a
    /// shallower one the left or right. b is an inset from the edge, here 0.
    /// </summary>
    private Vector2 ProjectToEdge(float x2, float y2)
    {
        Camera screenCamera = Camera.main;
        float cameraWidth = screenCamera.pixelWidth;
        float cameraHeight = screenCamera.pixelHeight;

        float hw = cameraWidth*0.5f;
        float hh = cameraHeight*0.5f;

        float k = cameraHeight/cameraWidth;
        float b = 0;

        float x1 = x2 - screenCamera.pixelWidth*0.5f;
        float y1 = y2 - screenCamera.pixelHeight*0.5f;

        float t1 = y1/x1;

        Vector2 projectionPoint = new Vector2(0, 0);

        float delta = 0;

        // Y
        if (t1 > k || t1 < -k)
        {
            delta = (hh - b)/y1;
            if (y1 < 0)
            {
                projectionPoint.y = b;
                delta *= -1;
            }
            else
            {
                projectionPoint.y = screenCamera.pixelHeight - b;
            }

            projectionPoint.x = hw + x1*delta;
        }
        else // X
        {
            delta = (hw - b)/x1;
            if (x1 < 0)
            {
                projectionPoint.x = b;
                delta *= -1;
            }
            else
            {
                projectionPoint.x = screenCamera.pixelWidth - b;
            }

            projectionPoint.y = hh + y1*delta;
        }

        return projectionPoint;
    }

    /// <summary>
    /// Atan covers only -90..90 degrees, so 180 is added when the target lies left of centre.
    /// Straight left gives 180, and down-left at 45 degrees gives 225.
    /// </summary>
    private float CalculateAngle(float x1, float y1, float x2, float y2)
    {
        float tangens = Mathf.Atan((y2 - y1)/(x2 - x1));
        float degrees = tangens*180/Mathf.PI;

        if (x2 - x1 < 0)
        {
            degrees += 180;
        }

        return degrees;
    }

    private void OnGoToUnit()
    {
        Unit currUnit = GameLogic.Instance().GetCurrentUnit();
        GameLogic.Instance().CenterCameraOnObject(currUnit.gameObject, false, true, true, false);

        // Hides the marker immediately, and the flag keeps it hidden until the camera move
        // reported by CameraMovement.IsMove finishes.
        SetVisible(false);

        _waitCameraMove = true;
    }

    /// <summary>
    /// Only the sprite and arrow objects are toggled, not this object, so Update keeps running and
    /// can show the marker again.
    /// </summary>
    private void SetVisible(bool visible)
    {
        if (image != null)
        {
            image.gameObject.SetActive(visible);
        }

        if (directionRoot != null)
        {
            directionRoot.SetActive(visible);
        }
    }
}
