using UnityEngine;

public class Billboard : MonoBehaviour
{
    Camera mainCam;

    void Start()
    {
        mainCam = Camera.main; // Get the main camera
    }

    void Update()
    {
        if (mainCam == null)
        {
            // Camera.main is looked up again each frame until a camera tagged MainCamera exists.
            mainCam = Camera.main; // Retry getting the main camera if it was null
        }
        if (mainCam != null)
        {
            transform.LookAt(mainCam.transform);
            // This overwrites the LookAt above, so the object's forward points toward the camera.
            transform.rotation = Quaternion.LookRotation(mainCam.transform.position - transform.position);
        }      
    }
}
