/*
 * Animates a texture-atlas flipbook on this object's renderer by changing one texture property's
 * offset and scale. The atlas has uvAnimationTileX columns and uvAnimationTileY rows, read left to
 * right from the top row down. A tile change is due once FrameTime, the reciprocal of
 * framePerSecond, has built up. The next tile is either the following index, wrapping at the tile
 * count, or a random one. OnEnable clears StopAnimation and the index so a non-looping run can
 * play again.
 */
using UnityEngine;

public class fxAtlasAnimationControl : MonoBehaviour
{

    Renderer r;
    [SerializeField]
    int FrameMove;
    [SerializeField]
    int uvAnimationTileX = 8;
    [SerializeField]
    int uvAnimationTileY = 8;

    [SerializeField]
    bool LoopAnimation = true;
    [SerializeField]
    bool useRandomFrame;

    int index = 0;

    bool StopAnimation;

    [SerializeField]
    string NameMat = "_MainTex";

    [SerializeField]
    float framePerSecond = 30;
    float LocalTime = 0;
    float FrameTime;

    void OnEnable()
    {
        StopAnimation = false;
        index = 0;
    }

    void SetTextureParam()
    {
        Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        int indexIndexX = index % uvAnimationTileX;
        int indexIndexY = index / uvAnimationTileX;
        // With the default 8x8 grid, index 10 is column 2, row 1, giving tile size 0.125 and
        // offset (0.25, 1 - 0.125 - 0.125 = 0.75), because V counts up from the bottom.
        Vector2 offset = new Vector2(indexIndexX * size.x, 1.0f - size.y - indexIndexY * size.y);

        r.material.SetTextureOffset(NameMat, offset);
        r.material.SetTextureScale(NameMat, size);
    }

    void Start()
    {
        r = GetComponent<Renderer>();
        if (useRandomFrame)
        {
            index = Random.Range(0, uvAnimationTileX * uvAnimationTileY);
        }
        else
        {
            index = 0;
        }
        // At 30 frames per second this is about 0.033 s per tile.
        FrameTime = 1.0f / framePerSecond;
        SetTextureParam();
    }

    void Update()
    {
        if (StopAnimation)
            return;

        LocalTime += Time.deltaTime;

        if (LocalTime < FrameTime)
            return;

        // Leftover time beyond FrameTime is discarded, so slow frames never skip tiles; they only
        // slow the playback.
        LocalTime = 0.0f;

        if (!useRandomFrame)
        {
            index++;
            index = index % (uvAnimationTileX * uvAnimationTileY);
        }
        else
        {
            index = Random.Range(0, uvAnimationTileX * uvAnimationTileY);
        }
        SetTextureParam();

        // The last tile is index tiles-1, 63 for 8x8; when looping is off, stopping here leaves
        // that tile displayed.
        if (index == uvAnimationTileX * uvAnimationTileY - 1 && !LoopAnimation)
        {
            StopAnimation = true;
            return;
        }
    }
}
