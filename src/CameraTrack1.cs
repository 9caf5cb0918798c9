/// <summary>
/// Issues four SetCamera calls, boxes 0 and 1 on the unit and then on the target, each with 1.0.
/// </summary>
public class CameraTrack1 : CameraTrack
{

    public override void PlayLogic()
    {
        SetCamera(CameraBoxes.BOX_0, Units.UNIT, 1.0f);
        SetCamera(CameraBoxes.BOX_1, Units.UNIT, 1.0f);
        SetCamera(CameraBoxes.BOX_0, Units.TARGET, 1.0f);
        SetCamera(CameraBoxes.BOX_1, Units.TARGET, 1.0f);
    }
}
