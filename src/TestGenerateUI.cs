/*
 * Debug panel that mirrors GameRuntime's touch, move, carry and undo state into UI Text each
 * frame, and sends slider values to GameRuntime.SetDifficulty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestGenerateUI : MonoBehaviour
{
    public Text
        MapXText,
        MapYText,
        TouchNum,
        TouchDir,
        MoveCount,
        CarryCount,
        D_v_t,
        Min_v_t,
        Max_v_t;

    public Slider DefaultValue, MinValue, MaxValue;
    public Button RevokeB;
    public Text IsGameOver;

    public GameRuntime GameRuntime;
    public NumberItem NumberItem;
    public int MapX = 5, MapY = 5;

    public void ChangeNumberItemNum(int n)
    {
        NumberItem.Num = n;
    }

    public void GenerateMapButton()
    {
        // int.Parse throws a FormatException on text that is not a whole number. If only the
        // second parse fails, MapX is already updated and MapY is not.
        MapX = int.Parse(MapXText.text);
        MapY = int.Parse(MapYText.text);
    }

    public void Refresh()
    {
        GameRuntime.Refresh();
    }

    public void SetDifficulty(int d, int min, int max)
    {
        GameRuntime.SetDifficulty(d, min, max);
    }

    public void Revoke()
    {
        GameRuntime.Revoke();
    }

    public void Quit()
    {
        Application.Quit();
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        TouchNum.text = GameRuntime.TestName;
        TouchDir.text = GameRuntime.TestSwipeDirection.ToString();
        MoveCount.text = GameRuntime.MoveCount.ToString();
        CarryCount.text = GameRuntime.CarryCount.ToString();
        D_v_t.text = DefaultValue.value.ToString();
        Min_v_t.text = MinValue.value.ToString();
        Max_v_t.text = MaxValue.value.ToString();
        // Difficulty is sent again every frame; the float slider values are truncated by the cast,
        // so 3.7 becomes 3.
        SetDifficulty((int) DefaultValue.value, (int) MinValue.value, (int) MaxValue.value);


        if (GameRuntime.CanRevoke())
        {
            RevokeB.interactable = true;
        }
        else
        {
            RevokeB.interactable = false;
        }
    }
}
