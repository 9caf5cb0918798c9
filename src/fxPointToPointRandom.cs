/*
 * Draws a jagged line from StartPointObject to an end point chosen once per enable. OnEnable
 * offsets the end horizontally on X and Z and lowers it by the height of the parent Unit, or of
 * the start object when there is no parent Unit. LateUpdate rebuilds the line every frame and
 * jitters the inner points when UseRandomPoint is set.
 */
using System;
using UnityEngine;

public class fxPointToPointRandom : MonoBehaviour {

    [SerializeField]
    GameObject StartPointObject;
    LineRenderer linerenderer;
    /// <summary> use or not randop or </summary>
    [SerializeField]
    bool UseRandomPoint = true;
    /// <summary> Size Min point to generate lighning </summary>
    [SerializeField]
    int PointToLine = 4;
    /// <summary> Random poin witch </summary>
    [SerializeField]
    float PointMove = 0.5f;
    /// <summary> use for show lighning, if lighning no randon he use 2 point </summary>
    int tPointToLine;

    Vector3 EndPointObject = Vector3.one;
    Vector3[] points = new Vector3[2];

    void OnEnable()
    {
        linerenderer = gameObject.GetComponent<LineRenderer>();

 

        if (StartPointObject)
        {
            //ugly, less rof time but work!
            float rand1 = UnityEngine.Random.Range(-5f,-1f);
            float rand2 = UnityEngine.Random.Range(1f, 5f);

            // A coin flip picks the sign, so each horizontal offset lies between 1 and 5 units in
            // either direction and never strictly between -1 and 1.
            float randV = UnityEngine.Random.Range(0f, 1f)>0.5f ? rand1 : rand2;
           

            float rand3 = UnityEngine.Random.Range(-5f, -1f);
            float rand4 = UnityEngine.Random.Range(1f, 5f);

            float randH = UnityEngine.Random.Range(0f, 1f) > 0.5f ? rand3 : rand4;

            Unit un = gameObject.GetComponentInParent<Unit>();
            // A start at Y 3 on a Unit at Y 2 gives an end at Y 1; without a Unit the end lands at
            // Y 0.
            float tlocalOffset = un ?  un.gameObject.transform.position.y : StartPointObject.transform.position.y;
            EndPointObject = StartPointObject.transform.position + new Vector3(randV,-tlocalOffset, randH);
        }

    }

	// Update is called once per frame
	void LateUpdate () 
	{
        if (!UseRandomPoint)
            tPointToLine = 2;
        else
            tPointToLine = PointToLine;
        linerenderer.SetVertexCount(tPointToLine);
        
	    if (StartPointObject)
            linerenderer.SetPosition(0, StartPointObject.transform.position);

        if (UseRandomPoint)
        {
            Vector3 dir = EndPointObject - StartPointObject.transform.position;
            float totalDistment = dir.magnitude;
            dir.Normalize();
            // Spacing is the distance divided by the vertex count, so 10 units with 4 vertices
            // places the inner points at 2.5 and 5, before the end at 10.
            float cousantPoint = totalDistment/tPointToLine;
            
            for (int i = 1; i < tPointToLine-1; i++)
            {
                Vector3 pos = dir*cousantPoint*i + StartPointObject.transform.position;
                // Each inner point is moved by up to PointMove on every axis, drawn fresh each
                // frame.
                pos.x += UnityEngine.Random.Range(-PointMove,PointMove);
                pos.y += UnityEngine.Random.Range(-PointMove, PointMove);
                pos.z += UnityEngine.Random.Range(-PointMove, PointMove);
                linerenderer.SetPosition(i, pos);
            }
        }

        linerenderer.SetPosition(tPointToLine-1, EndPointObject);

     
    }
}
