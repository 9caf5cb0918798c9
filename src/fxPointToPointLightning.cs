using System;
using UnityEngine;

public class fxPointToPointLightning : MonoBehaviour
{
    [SerializeField]
    GameObject StartPointObject;
    [SerializeField]
    GameObject EndPointObject;

    /// <summary> Size max point to draw line </summary>
    [SerializeField]
    int PointToLineMax = 4;
    /// <summary> Size Min point to generate lighning </summary>
    [SerializeField]
    int PointToLineMin = 4;

    LineRenderer linerenderer;
    /// <summary> Random poin witch </summary>
    [SerializeField]
    float WidthLighning=1;
    /// <summary> Random poin witch </summary>
    float localLigningWidth;

    [SerializeField]
    float DelayCounter;

    /// <summary> Random poin generate x min value </summary>
    [SerializeField]
    float EndPoinMoveX;
    /// <summary> Random poin generate x mor value </summary>
    [SerializeField]
    float EndPoinMoveZ;

    Vector3 EndPointMotionTarget;
    /// <summary> use or not randop or </summary>
    [SerializeField]
    bool UseRandomPoint;
    /// <summary> Size Min point to generate lighning </summary>
    int PointToLine;
    /// <summary> Random poin witch </summary>
    [SerializeField]
    float PointMove;
    float DelayFor;
    /// <summary> use for show lighning, if lighning no randon he use 2 point </summary>
    int tPointToLine;
    [SerializeField]
    GameObject Tmp;
    /// <summary> target lookATcammera</summary>
    [SerializeField]
    Camera CameraToLock;

    void Start()
    {
        EndPointMotionTarget = EndPointObject.transform.position;
        linerenderer = gameObject.GetComponent<LineRenderer>();
        // With both defaults at 4 this always yields 4.
        PointToLine = UnityEngine.Random.Range(PointToLineMax, PointToLineMin);
    }

    void OnEnable()
    {
        // The stored target is refreshed on each activation, since the end object may have moved
        // since the last one.
        EndPointMotionTarget = EndPointObject.transform.position;
        DelayFor = DelayCounter;
        PointToLine = UnityEngine.Random.Range(PointToLineMax, PointToLineMin);
    }

	// Update is called once per frame
	void LateUpdate () 
	{
        // Redraws only every DelayCounter seconds; between redraws the previous line stays, which
        // sets the flicker rate.
        DelayFor -= Time.deltaTime;
        if (DelayFor > 0) return;
        DelayFor = DelayCounter;

        if (!UseRandomPoint)
            tPointToLine = 2;
        else
            tPointToLine = PointToLine;
        // Without random points only the two end vertices are drawn.
        linerenderer.SetVertexCount(tPointToLine);

	    if (StartPointObject)
            linerenderer.SetPosition(0, StartPointObject.transform.position);

        if (UseRandomPoint)
        {
            // Jitter is applied around the stored target, not the last jittered position, so the
            // end point never drifts.
            Vector3 tv = EndPointMotionTarget;
            tv.x += UnityEngine.Random.Range(-EndPoinMoveX, EndPoinMoveX);
            tv.z += UnityEngine.Random.Range(-EndPoinMoveZ, EndPoinMoveZ);
            EndPointObject.transform.position = tv;

            Vector3 dir = EndPointObject.transform.position - StartPointObject.transform.position;
            float totalDistment = dir.magnitude;
            dir.Normalize();
            // Segment length; e.g. a 10 unit span with 5 points gives steps of 2, so interior
            // points sit at 2, 4 and 6 before the end at 10.
            float cousantPoint = totalDistment/tPointToLine;

            // Width is rerolled on every redraw, between 0 and WidthLighning.
            localLigningWidth =UnityEngine.Random.Range(0, WidthLighning);
            linerenderer.SetWidth(localLigningWidth, localLigningWidth);

            //create basis for random point line
            Tmp.transform.position = StartPointObject.transform.position;
            // The up hint reduces to the camera position; offsets along Tmp.right then stay
            // perpendicular to the line.
            Tmp.transform.LookAt(dir + StartPointObject.transform.position, (CameraToLock.transform.position - Tmp.transform.position + Tmp.transform.position));
            for (int i = 1; i < tPointToLine-1; i++)
            {
                Vector3 pos = dir*cousantPoint*i + StartPointObject.transform.position;
                Vector3 rand = Tmp.transform.right*UnityEngine.Random.Range(-PointMove, PointMove);
                pos += rand;
                linerenderer.SetPosition(i, pos);
            }

        }

        if(EndPointObject)
            linerenderer.SetPosition(tPointToLine-1, EndPointObject.transform.position);

        
    }
}
