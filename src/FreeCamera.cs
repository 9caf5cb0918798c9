/*
 * Camera controller that runs each LateUpdate while active. Joystick axes move it along its own
 * axes or level with the ground, the right stick rotates it, mouse drag pans over the ground and
 * the wheel moves it along its view. Keypad keys raise or lower it, aim it at a picked object or
 * shake it. Rotation builds up in rotationX and rotationY on top of the rotation captured in
 * Start, and positionHitObject rewrites both so later stick input continues from the new aim.
 */
using UnityEngine;
public class FreeCamera : MonoBehaviour
{
    [Tooltip("Камера")]
    public Camera flyCamera;
    [HideInInspector]
    public bool active = false;
    [Tooltip("Скорость зума")]
    public float zoomSpeed = 90;
    [Tooltip("Корректировка прицеливания камеры")]
    public float targetCorrect = 2;

    /// <summary>
    /// Yaw may reach a full turn either way; pitch is held within 60 degrees up or down.
    /// </summary>
    float minimumRotX = -360;
    float maximumRotX =  360;
    float minimumRotY = -60;
    float maximumRotY = 60;
    /// <summary>
    /// Dead zone: stick input below 0.01 on both axes is ignored.
    /// </summary>
    float ignoreSansetivity = 0.01f;

    Vector3 transfer = Vector3.zero;
    float rotationX;
    float rotationY;
    /// <summary>
    /// Base that the accumulated angles are applied to in RotationCam.
    /// </summary>
    Quaternion originalRotation;
    public Transform myTarget = null;

    /// <summary>
    /// Freezing rigidbody rotation stops physics from turning the camera against the angles set
    /// here.
    /// </summary>
    void Start()
    {
        useGUILayout = false;
        originalRotation = transform.rotation;
        
        // Make the rigid body not change rotation
        if (rigidbody)
            rigidbody.freezeRotation = true;
    }

    void LateUpdate()
    {
        if (!active)
            return;

        // Speed is (trigger + 0.1) * 20: 2 with the trigger at 0 and 22 at 1.
        MoveCam(Input.GetAxis("J_leftStikY"), Input.GetAxis("J_leftStikX"), (Input.GetAxis("J_leftAksel") + 0.1f) * 20);//вперёд во всех направлениях

        MoveCamParalel(Input.GetAxis("J_krestX"), Input.GetAxis("J_krestY"), (Input.GetAxis("J_leftAksel") + 0.1f) * 20);//параллельное смещение

        // F or the middle button picks what is under the mouse; a miss clears the target.
        if (Input.GetKeyDown(KeyCode.F) || Input.GetMouseButtonDown(2))
            myTarget = GetHitObject();

        RotationCam(Input.GetAxis("J_rightStikY"), Input.GetAxis("J_rightStikX"), (Input.GetAxis("J_rightAksel") + 0.1f) * 5);//поворот
        if (Input.GetMouseButton(0))
            MoveScene(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        ZoomCam(Input.GetAxis("Mouse ScrollWheel"));

        // Keypad9 wins when both keys are held.
        if (Input.GetKey(KeyCode.Keypad9))
            UpDownCam(true, (Input.GetAxis("J_leftAksel") + 0.1f) * 10);
        else
            if (Input.GetKey(KeyCode.Keypad8))
                UpDownCam(false, (Input.GetAxis("J_leftAksel") + 0.1f) * 10);


        // While held, re-aims at the target every frame.
        if (Input.GetKey(KeyCode.Keypad3))
            positionHitObject();

        if (Input.GetKey(KeyCode.Keypad2))
            shake();
    }


    void ZoomCam(float x)
    {
        if (x == 0)
            return;
        transfer = transform.forward;
        transform.position = transform.position + transfer * x * zoomSpeed * Time.deltaTime;
    }

    /// <summary>
    /// Perlin noise sampled at different offsets gives smooth, separate values around -0.5..0.5,
    /// scaled by 1/5 for movement and 1/15 for rotation. The rotation adds to the stored angles, so
    /// it can drift rather than return.
    /// </summary>
    void shake()
    {
        float rotationX = Mathf.PerlinNoise(Time.time, 0) - 0.5f;
        float rotationY = Mathf.PerlinNoise(Time.time, 0.5f) - 0.5f;

        MoveCam(rotationX / 5.0f, rotationY / 5.0f, 1);
        rotationX = Mathf.PerlinNoise(Time.time, 0.3f) - 0.5f;
        rotationY = Mathf.PerlinNoise(Time.time, 0.8f) - 0.5f;

        RotationCam(rotationX / 15.0f, rotationY / 15.0f, 1);
    }
    /// <summary>
    /// Adds the scaled input to the angles and clamps them, then applies yaw about world up and
    /// pitch about left on top of originalRotation.
    /// </summary>
    void RotationCam(float x, float y, float sensitivity = 1)
    {
        if (Mathf.Abs(x) < ignoreSansetivity && Mathf.Abs(y) < ignoreSansetivity)
            return;

        rotationX += x * sensitivity;
        rotationY += y * sensitivity;
        rotationX = ClampAngle(rotationX, minimumRotX, maximumRotX);
        rotationY = ClampAngle(rotationY, minimumRotY, maximumRotY);

        Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
        Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
        transform.rotation = originalRotation * xQuaternion * yQuaternion;
    }

    void UpDownCam(bool isUp, float speed = 1)
    {
        transform.position = transform.position +
                    new Vector3(0.0f, 1.0f, 0.0f) * (isUp ? 1 : -1) * speed * Time.deltaTime;
    }

    /// <summary>
    /// Forward is flattened to x and z without normalising, so a steeply tilted camera moves
    /// forward more slowly than sideways.
    /// </summary>
    void MoveCamParalel(float vert, float hor, float speed = 1)
    {
        if (Mathf.Abs(vert) < ignoreSansetivity && Mathf.Abs(hor) < ignoreSansetivity)
            return;
        transfer = transform.right * hor;
        transfer += new Vector3(transform.forward.x, 0, transform.forward.z) * vert;
        transform.position = transform.position + transfer * speed * Time.deltaTime;
    }
    void MoveCam(float vert, float hor, float speed = 1)
    {
        if (Mathf.Abs(vert) < ignoreSansetivity && Mathf.Abs(hor) < ignoreSansetivity)
            return;
        transfer = transform.forward * vert;
        transfer += transform.right * hor;
        transform.position = transform.position + transfer * speed * Time.deltaTime;
    }

    /// <summary>
    /// The axis values only gate the call; the pan uses InputManager's delta. The current and
    /// shifted screen points are projected to the world, and the camera moves by the negated x/z
    /// difference so the ground under the cursor follows the drag. Rotate converts that move for
    /// Translate, which works in local space.
    /// </summary>
    void MoveScene(float x, float y)
    {
        if (x == 0 && y == 0)
            return;
        var delta = SingletonOneScene<InputManager>.Instance().GetDelta();
        var position = SingletonOneScene<InputManager>.Instance().GetPosition();
        var newPosition = position + delta;
        var before = Utils.ScreenPointToWorld(newPosition, flyCamera);
        var after = Utils.ScreenPointToWorld(position, flyCamera);
        var dif = before - after;
        var val = new Vector3(-dif.x, 0, -dif.z);
        val = Rotate(val);
        transform.Translate(val);
    }

    /// <summary>
    /// Converts a world x/z move into local axes for the nearest quarter turn of yaw; yaw from 315
    /// through 45, or exactly on a boundary, leaves it unchanged. Example at yaw 90: (1,0,2) has z
    /// negated to (1,0,-2), then x and z swap to (-2,0,1).
    /// </summary>
    Vector3 Rotate(Vector3 val)
    {
        Vector3 newVal = val;
        float angle = transform.rotation.eulerAngles.y;
        bool swapXY = false;

        if (angle > 135 && angle < 225)
        {
            newVal *= -1;
        }
        else if (angle > 45 && angle < 135)
        {
            newVal.z *= -1;
            swapXY = true;
        }
        else if (angle > 225 && angle < 315)
        {
            newVal.x *= -1;
            swapXY = true;
        }
        if (swapXY)
        {
            float tmpX = newVal.x;
            newVal.x = newVal.z;
            newVal.z = tmpX;
        }
        return newVal;
    }

    /// <summary>
    /// Casts through the Camera on this object, not flyCamera.
    /// </summary>
    Transform GetHitObject()
    {
        Ray mRay = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(mRay, out hit))
            return hit.transform;
        return null;
    }

    /// <summary>
    /// Aims at the target raised by targetCorrect. The look rotation relative to originalRotation
    /// is turned into signed angles in -180..180 so RotationCam continues from this aim. Pitch is
    /// negated because RotationCam pitches about Vector3.left.
    /// </summary>
    void positionHitObject()
    {
        if (myTarget != null)
        {
            Vector3 directionToGo = myTarget.position + new Vector3(0, targetCorrect, 0) -
                                    transform.position;
            Quaternion lookRot = Quaternion.LookRotation(directionToGo);
            Quaternion relRot = Quaternion.Inverse(originalRotation) * lookRot;
            rotationX = Mathf.DeltaAngle(0, relRot.eulerAngles.y);
            rotationY = -Mathf.DeltaAngle(0, relRot.eulerAngles.x);
            transform.rotation = lookRot;
        }
    }

    /// <summary>
    /// Wraps only once before clamping: 370 becomes 10, and a pitch of 70 then clamps to 60.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }
}
