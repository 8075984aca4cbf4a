/*
 * Shows one heart per remaining health point, using the first five children that Awake caches.
 * Player calls Refresh every frame.
 */
using UnityEngine;

public class LivesBar : MonoBehaviour
{
    private Transform[] _hearts = new Transform[5];
    private Player _player;

    /// <summary>
    /// Gets the singleton instance of the LivesBar.
    /// </summary>
    public static LivesBar SingletonInstance { get; private set; }

    private void Awake()
    {
        // Reads Player.SingletonInstance in Awake, so Player's Awake must run first.
        _player = Player.SingletonInstance.GetComponent<Player>();
        SingletonInstance = this;
        for (int i = 0; i < _hearts.Length; i++)
        {
            _hearts[i] = transform.GetChild(i);
        }
    }

    public void Refresh()
    {
        for (int i = 0; i < _hearts.Length; i++)
        {
            // Example: HP 3 shows hearts 0 to 2 and hides 3 and 4; HP 0 or below hides them all.
            if (i < _player.HP)
            {
                _hearts[i].gameObject.SetActive(true);
            }
            else
            {
                _hearts[i].gameObject.SetActive(false);
            }
        }
    }
}
