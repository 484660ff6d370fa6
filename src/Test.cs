using UnityEngine;
using NavMeshPlus.Components;


/// <summary>
/// Rebuilds the nav mesh on every frame while G is held.
/// </summary>
public class Test : MonoBehaviour
{
    public NavMeshSurface surface;
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.G))
        {
            surface.BuildNavMesh();
        }
    }
}
