/*
 * Relays each SpawnBullet call to the scene's GameLogic instance as a HitSpawnBullet event with a
 * null argument.
 */
using UnityEngine;

public class PlayerEventsHandler : MonoBehaviour
{
    void Awake()
    {
        this.enabled = false;
    }
    public void SpawnBullet()
    {
        SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.HitSpawnBullet,null);
    }
}
