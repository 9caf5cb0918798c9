/*
 * Optionally loads an extra scene additively and then calls back. With no scene name configured
 * the callback runs at once; otherwise Update polls the async operation each frame and invokes the
 * stored callback once. Update also calls ServerRequest.LocalUpdate every frame.
 */
using System;
using UnityEngine;

public class GroundLoader : MonoBehaviour
{
    private AsyncOperation _sceneLoadingOperation;
    private Action _onSceneLoadedCallback;
	
	[SerializeField]
	private string groundScene = string.Empty;

    public void LoadGround(System.Action callback)
    {   
		if(groundScene.Length > 0)
		{
			_sceneLoadingOperation = ApplicationWrapper.LoadLevelAdditiveAsync(groundScene);
			_onSceneLoadedCallback = callback;
		}
		else if (callback != null)
		{
			callback();
		}
	}

    private void Update()
    {		
        ServerRequest.LocalUpdate();

        if (_sceneLoadingOperation != null && _sceneLoadingOperation.isDone)
        {
            _sceneLoadingOperation = null;

            if (_onSceneLoadedCallback != null)
            {
                _onSceneLoadedCallback();    
            }
        }
    }
}
