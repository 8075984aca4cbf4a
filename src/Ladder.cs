/*
 * Marks one trigger piece of a ladder and reports the player's entry and exit to Player. A
 * complete piece allows climbing and records this ladder so LadderFixation can snap to its x.
 * Bottom and top pieces set the flags that Climb uses to stop downward and upward movement.
 */
using UnityEngine;

/// <summary>
/// Represents a ladder that the player can climb.
/// </summary>
public class Ladder : MonoBehaviour
{
    [SerializeField] private LadderPart _part;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent(out Player player))
        {
            switch (_part)
            {
                case LadderPart.complete:
                    player.CanClimb = true;
                    player.Ladder = this;
                    break;

                case LadderPart.bottom:
                    player.BottomLadder = true;
                    break;

                case LadderPart.top:
                    player.TopLadder = true;
                    break;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.TryGetComponent(out Player player))
        {
            switch (_part)
            {
                // Leaving clears CanClimb but keeps player.Ladder pointing here; only CanClimb
                // decides whether that reference is used.
                case LadderPart.complete:
                    player.CanClimb = false;
                    break;

                case LadderPart.bottom:
                    player.BottomLadder = false;
                    break;

                case LadderPart.top:
                    player.TopLadder = false;
                    break;
            }
        }
    }

    private enum LadderPart
    {
        complete,
        bottom,
        top
    }

}
