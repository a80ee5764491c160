/*
 * Drives a pressure plate that switches on while something touches its collider and off once
 * contact has been gone for several frames. Each change plays the matching clip and is reported to
 * GameManager. A peer can also switch it by calling Activated or Deactivated with
 * comingFromTrigger false. While the peer holds the plate, local contact is ignored.
 */
using UnityEngine;

public class PushoverController : MonoBehaviour
{
    private Animation basicAnimation;
    private BoxCollider2D collider2D;
    private bool colliding;
    private bool activated;
    private bool activatedByPeer; // activated from peer
    private int deactivateCounter;

    // Use this for initialization
    void Start()
    {
        basicAnimation = gameObject.GetComponent<Animation>();
        collider2D = gameObject.GetComponent<BoxCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (collider2D.IsTouchingLayers())
        {
            colliding = true;
            deactivateCounter = 0;
        }
        else
        {
            deactivateCounter++;

            // Release needs six frames in a row without contact; any touch resets the count, so
            // brief gaps do not toggle the plate.
            if (deactivateCounter == 6)
            {
                colliding = false;
                deactivateCounter = 0;
            }
        }

        if (!activated && colliding && !activatedByPeer)
        {
            Activated(SendData: true);
        }

        if (activated && !colliding && !activatedByPeer)
        {
            Deactivated(SendData: true);
        }
    }

    /// <summary>
    /// A repeat call while already active skips the notice and animation but can still set the peer
    /// flag; SendData is passed on to GameManager.
    /// </summary>
    public void Activated(bool SendData, bool comingFromTrigger = true)
    {
        if (!activated)
        {
            MoreMountains.CorgiEngine.GameManager.Instance.LeverActivated(gameObject.name, SendData);

            basicAnimation.clip = basicAnimation.GetClip("Pushed");
            basicAnimation.Play(PlayMode.StopAll);

            activated = true;
        }

        if (comingFromTrigger == false)
        {
            activatedByPeer = true;
        }
    }

    public void Deactivated(bool SendData, bool comingFromTrigger = true)
    {
        if (activated)
        {
            MoreMountains.CorgiEngine.GameManager.Instance.LeverDeactivated(gameObject.name, SendData);

            basicAnimation.clip = basicAnimation.GetClip("UnPushed");
            basicAnimation.Play(PlayMode.StopAll);

            activated = false;
        }

        if (comingFromTrigger == false)
        {
            activatedByPeer = false;
        }
    }
}
