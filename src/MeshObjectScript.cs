/*
 * Shows or hides the object by toggling every Renderer on it and its children together.
 */
using UnityEngine;

public class MeshObjectScript : MonoBehaviour {

    public MeshObjectScript()
    {
    }
	
    public void SetVisible(bool visible)
    {
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = visible;
        }
    }
}
