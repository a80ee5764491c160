/*
 * Shows one level's name and score on a UI button and, when clicked, asks MultiplayerHandler to
 * play the level whose id is held in levelId.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    public Text Text;
    public Text ScoreText;
    public int levelId;

    // Use this for initialization
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => LevelButtonPressed());
    }

    public void SetText(string text, string score)
    {
        Text.text = text;

        ScoreText.text = "Score: " + score;
    }

    public void LevelButtonPressed()
    {
        MultiplayerHandler.Instance.PlayLevel(levelId);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
