/*
 * Moves this layer by a fraction of the main camera's movement since the last frame. Example: with
 * strength 0.1, a 2 unit camera move shifts the layer 0.2.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
    [SerializeField, Range(0, 1)] private float _parallaxStrenght = 0.1f;

    private Transform _followingTarget;
    private Vector3 _targetPreviousPosition;

    private void Start()
    {
        _followingTarget = Camera.main.transform;
        _targetPreviousPosition = _followingTarget.position;
    }

    private void LateUpdate()
    {
        Vector3 movement = _followingTarget.position - _targetPreviousPosition;
        // Vertical movement is dropped, so the parallax is horizontal only.
        movement.y = 0;
        _targetPreviousPosition = _followingTarget.position;

        transform.position += movement * _parallaxStrenght;
    }
}
