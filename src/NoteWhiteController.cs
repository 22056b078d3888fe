using UnityEngine;

/// <summary>
/// Start and Update are empty, so this component adds no behavior.
/// </summary>
public class NoteWhiteController : MonoBehaviour
{
    void Start ()
    {
	}
	
	// Hace las veces del Update: se ejecuta en cada fotograma
    void Update ()
    {
	}
}
