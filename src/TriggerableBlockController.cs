/*
 * Moves a door between its placed pose and the pose of a matching marker object whenever its
 * activation state changes. Start reads the marker, hides it and registers the door with
 * GameManager. Activate and Deactivate set the flags that Update compares to start opening or
 * closing. Update then eases the door toward the target each frame through DoorActive or
 * DoorPassive, recording the end pose in isLastPositionActivated.
 */
using UnityEngine;

public class TriggerableBlockController : MonoBehaviour
{
    private Vector3 ActivePosition;

    private Vector3 PassivePosition;

    /// <summary>
    /// Seconds per unit of distance; Start multiplies it by the distance to the marker.
    /// </summary>
    private float moveTime = 0.2f;

    private float currMoveTime;

    public bool mustAnimate;

    public Sprite activeSprite;

    public Sprite passiveSprite;

    public bool shallOpen;

    private Quaternion ActiveRotation;

    private Quaternion PassiveRotation;

    public bool isLastPositionActivated;

    public bool isDoor = true;

    public bool isActivated;

    // Use this for initialization
    void Start()
    {
        if (isDoor)
        {
            // The id is the text after the first underscore, so the name needs one or this throws.
            // Example: "Door_3" looks for "Door_3_Active".
            string id = name.Split('_')[1];

            GameObject goActive = GameObject.Find("Door_" + id + "_Active");

            ActivePosition = goActive.transform.position;
            ActiveRotation = goActive.transform.rotation;

            goActive.SetActive(false);

            float dist = Vector3.Distance(transform.position, ActivePosition);
            // Example: a marker 5 units away gives 0.2 × 5 = 1 second of travel.
            moveTime *= dist;

            PassivePosition = gameObject.transform.position;
            PassiveRotation = gameObject.transform.rotation;

            MoreMountains.CorgiEngine.GameManager.Instance.RegisterDoorInstance(gameObject);     
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Starts opening when the door is active but last recorded as closed; the guard keeps an
        // opening already under way from restarting its timer.
        if (isDoor && !isLastPositionActivated && isActivated && !(mustAnimate && shallOpen))
        {
            mustAnimate = true;
            shallOpen = true;
            gameObject.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite = activeSprite;
            currMoveTime = 0;
        }

        if (isDoor && isLastPositionActivated && !isActivated && !(mustAnimate && !shallOpen))
        {
            mustAnimate = true;
            shallOpen = false;
            gameObject.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite = passiveSprite;
            currMoveTime = 0;
        }

        if (mustAnimate)
        {
            // Each step lerps from the current pose, not the start, so the door covers a growing
            // share of what remains. The step that takes currMoveTime to moveTime or beyond gives
            // t of at least 1, which Lerp clamps to the exact target. The next frame then ends the
            // animation.
            if (currMoveTime < moveTime)
            {
                currMoveTime += Time.deltaTime;

                mustAnimate = true;
                if (shallOpen)
                {
                    DoorActive();
                }
                else
                {
                    DoorPassive();
                }
            }
            else
            {
                currMoveTime = moveTime;

                mustAnimate = false;
                if (shallOpen)
                {
                    isLastPositionActivated = true;
                }

                else
                {
                    isLastPositionActivated = false;
                }
            }
        }
    }

    public void DoorActive()
    {
        gameObject.transform.position = Vector3.Lerp(gameObject.transform.position,
                                                    ActivePosition, currMoveTime / moveTime);
        gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation,
                                                       ActiveRotation, currMoveTime / moveTime);
    }

    public void DoorPassive()
    {
        gameObject.transform.position = Vector3.Lerp(gameObject.transform.position,
                                                    PassivePosition, currMoveTime / moveTime);
        gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation,
                                                       PassiveRotation, currMoveTime / moveTime);
    }

    /// <summary>
    /// Clearing isLastPositionActivated forces Update to play the opening even if the door already
    /// stands open; Deactivate does the opposite.
    /// </summary>
    public void Activate()
    {
        isActivated = true;
        isLastPositionActivated = false;
    }

    public void Deactivate()
    {
        isActivated = false;
        isLastPositionActivated = true;
    }
}
