using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// To be attached to the Card prefab. Layers should be set as specified.
/// </summary>
public class CardParallax : MonoBehaviour
{

    public RectTransform backLayer;
    public RectTransform frontLayer;

    [Range(-1, 1)]
    public float pressHorizontal;

    [Range(-1, 1)]
    public float pressVertical;

    public bool autoDemo = false;
    public float offsetRotateXFactor = .1f; //shift on x axis
    public float offsetRotateYFactor = .1f; //shift on y axis


    /// <summary>
    /// Inputs are clamped to -1..1. With a factor of 0.1, a full press tilts the back layer by 18
    /// degrees and the front layer by 9.
    /// </summary>
    public void SetOffsets(float hor, float ver)
    {
        pressHorizontal = Mathf.Clamp(hor, -1f, 1f);
        pressVertical = Mathf.Clamp(ver, -1f, 1f);
        DoTheDo();
    }

    public void Reset()
    {

        pressHorizontal = pressVertical = 0f;
        DoTheDo();
    }


    private void DoTheDo()
    {
        //apply the desired offset for each plane.
        Quaternion rotation = backLayer.localRotation;
        Vector3 euler = rotation.eulerAngles;
        euler.x = pressVertical * offsetRotateXFactor * 180;
        euler.y = pressHorizontal * offsetRotateYFactor * 180;
        rotation.eulerAngles = euler;
        backLayer.localRotation = rotation;

        // The front layer starts from the back layer's rotation, so it takes its z angle from the
        // back layer. Its x and y are then set to half the back layer's tilt.
        rotation = backLayer.localRotation;
        euler = rotation.eulerAngles;
        euler.x = pressVertical * offsetRotateXFactor * 0.5f * 180;
        euler.y = pressHorizontal * offsetRotateYFactor * 0.5f * 180;
        rotation.eulerAngles = euler;
        frontLayer.localRotation = rotation;

    }

}
