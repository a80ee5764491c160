/*
 * Relays lever changes to doors. Door objects are added to a list, and LeverActivated or
 * LeverDeactivated calls Activate or Deactivate on each door whose name has the same second
 * underscore-separated part as the lever's name. When sendData is set, it then has
 * MultiplayerHandler.Instance send a lever message with 1 or 0.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Keeps the level's doors and opens the ones that share a lever's id (Pushover_1 opens Door_1).
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance;

        private List<GameObject> doors = new List<GameObject>();

        void Awake()
        {
            Instance = this;
        }

        public void RegisterDoorInstance(GameObject door)
        {
            doors.Add(door);
        }

        public void LeverActivated(string leverName, bool sendData)
        {
            foreach (TriggerableBlockController door in DoorsOf(leverName))
            {
                door.Activate();
            }

            if (sendData)
            {
                MultiplayerHandler.Instance.SendLeverMessage(leverName, 1);
            }
        }

        public void LeverDeactivated(string leverName, bool sendData)
        {
            foreach (TriggerableBlockController door in DoorsOf(leverName))
            {
                door.Deactivate();
            }

            if (sendData)
            {
                MultiplayerHandler.Instance.SendLeverMessage(leverName, 0);
            }
        }

        private IEnumerable<TriggerableBlockController> DoorsOf(string leverName)
        {
            // For "Pushover_1" the id is "1", which matches "Door_1". A name without an underscore
            // throws IndexOutOfRangeException, both here and for any registered door.
            string id = leverName.Split('_')[1];

            return doors.Where(a => a.name.Split('_')[1] == id)
                        .Select(a => a.GetComponent<TriggerableBlockController>());
        }
    }
}
