/*
 * Runs a digit-grid puzzle: a swipe sends a cell's number toward a neighbor, where it slides over
 * empty cells, stops before a number it cannot merge with, or merges once the sum reaches 10,
 * leaving the sum minus 10 and carrying 1 into the nearest number in each direction, which can
 * cascade. Update reads the first touch through operation, which runs either the instant or the
 * animated merge and carry pair by game mode. Each move spawns a random number, counts, rebuilds
 * the side bars and takes a one-step undo snapshot. A full board with no adjacent pair above 9
 * sets isGameOver.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Needs a Maps component on the same object, which Awake reads.
/// </summary>
public class GameRuntime : MonoBehaviour
{
    #region 成员变量
    /// <summary>
    /// Direction chosen for the current touch; Fixed means no swipe yet, and a move is only
    /// attempted once this is something else.
    /// </summary>
    private SwipeDirection swipeDir = SwipeDirection.Fixed;
    /// <summary>
    /// Cell under the finger when the touch began, or null when it started off any cell; the swipe
    /// always acts on this cell, not on where the finger ends.
    /// </summary>
    private NumberItem touchNum;
    private Vector2 touchPos, touchPosLate;
    private float touchPosSpeed;
    /// <summary>
    /// Screen position where the touch began; the swipe distance is measured from here, not from
    /// the previous frame.
    /// </summary>
    private Vector2 touchPosBegan;
    private float touchPosDis;
    private Vector2 touchDeltaPos;
    /// <summary>
    /// Gates all input and the game-over scan in Update; the animated paths clear it while tweens
    /// run and set it again when they finish.
    /// </summary>
    public bool CanOperation = false;
    /// <summary>
    /// Lets operation run the same swipe logic with either the instant or the animated merge; the
    /// carry handler is passed along so every step of a cascade uses the same mode.
    /// </summary>
    private delegate void addition_handler(NumberItem num, SwipeDirection dir, carry_sub_handler carry_sub);
    private delegate void carry_sub_handler(NumberItem num, int value, carry_sub_handler carry_sub);
    private delegate void checkAndReplaceNumMaterial_handler();
    public int NumCount = 25;
    public Transform NumberItemParent;//num父级
    /// <summary>
    /// Cells of the active map, in the order GetComponentsInChildren returns them; the undo lists
    /// index cells by this same order.
    /// </summary>
    private NumberItem[] numItems;
    public Groups Groups;
    /// <summary>
    /// Reused buffer of empty cells, cleared and refilled on each spawn.
    /// </summary>
    private List<NumberItem> zeroNums = new List<NumberItem>();
    public NumberItem TestTouchNum;
    public string TestName;
    public SwipeDirection TestSwipeDirection;
    public bool isGameOver;
    /// <summary>
    /// checkIsGameOverProcessEnd lets the game-over scan run once per settled board: the scan
    /// clears it and a finished move sets it again. isCalculated limits each touch to one move
    /// until the finger lifts or the touch is cancelled.
    /// </summary>
    private bool checkIsGameOverProcessEnd = true, isCalculated;
    private int defaultValue = 5, minValue = 3, maxValue = 5;
    /// <summary>
    /// The three values a spawned cell can get, picked with equal chance; SetRandomNum overwrites
    /// them in place, so the list must keep exactly three entries.
    /// </summary>
    private List<int>random_num = new List<int>();//其它两个随机数
   
    /// <summary>
    /// Board snapshots for one-step undo: currentNums is the board after the last move,
    /// previousNums the board before it.
    /// </summary>
    private List<int> currentNums = new List<int>();
    private List<int> previousNums = new List<int>();
    private Maps maps;
    /// <summary>
    /// Index passed to Maps in OnEnable; set it with SetMapsIndex before this component is enabled
    /// for it to take effect.
    /// </summary>
    private int map_index = 1;
    private GameObject currentMap;

    /// <summary>
    /// Moves made since the last Refresh; undo restores it to its value before the last move.
    /// </summary>
    public int MoveCount
    {
        get;
        private set;
    }

    /// <summary>
    /// Number of carry steps, one per cell that receives a carry, including every step of a
    /// cascade.
    /// </summary>
    public int CarryCount
    {
        get;
        private set;
    }
    #endregion

    #region 设置相关
    private Material[] map_mats;
    private Material move_4, move_3, move_2, move_1, move_0;
    GameMode game_mode;
    private GameObject number_effects_obj;
    private NumberItemEffects number_effects;
    /// <summary>
    /// Shared object whose scale is tweened during animated undo while changed cells are flagged
    /// with IsConstraintScale.
    /// </summary>
    private GameObject scale_anim_constraint;
    #endregion

    #region Unity 方法
    /// <summary>
    /// Loads the materials and the move effect from AssetsInitializer and creates one effect
    /// instance that is reused for every animated move; the default spawn values are 2, 3 and 7.
    /// </summary>
    private void Awake()
    {
        random_num.Add(2);
        random_num.Add(3);
        random_num.Add(7);
        maps = GetComponent<Maps>();
        move_4 = AssetsInitializer.Move_4;
        move_3 = AssetsInitializer.Move_3;
        move_2 = AssetsInitializer.Move_2;
        move_1 = AssetsInitializer.Move_1;
        move_0 = AssetsInitializer.Move_0;
        map_mats = AssetsInitializer.AllGameRuntimeMat;
        scale_anim_constraint = GameObject.Find("ScaleAnimConstraint");
        number_effects_obj = AssetsInitializer.NumberEffects;
        GameObject number_effect = Instantiate(number_effects_obj);
        number_effects = number_effect.GetComponent<NumberItemEffects>();
        number_effects.Initialization();
    }

    /// <summary>
    /// Fades the map materials in, shows the chosen map, collects its cells and starts a fresh
    /// board; map_index and the game mode must be set before enabling, since this and Refresh read
    /// both.
    /// </summary>
    private void OnEnable()
    {
        foreach (Material item in map_mats)
        {
            item.DOFade(1, 0.5f);
        }
        currentMap = maps.GetMap(map_index);
        currentMap.SetActive(true);
        NumberItemParent = maps.GetMapNums(map_index);
        numItems = NumberItemParent.GetComponentsInChildren<NumberItem>();
        CanOperation = true;
        Refresh();
    }

    /// <summary>
    /// Fades the materials out and hides the map only when a 0.2 s tween on this object's x
    /// completes, so the map stays visible during the fade.
    /// </summary>
    private void OnDisable()
    {
        foreach (Material item in map_mats)
        {
            item.DOFade(0, 0.2f);
        }
        transform.DOMoveX(0, 0.2f).OnComplete(()=> {
            currentMap.SetActive(false);
        });
    }

    // Update is called once per frame
    void Update()
    {
        // Fast runs the instant merge and Normal the animated one; the game-over scan only runs
        // when no cell is empty and a finished move has re-armed it since the last scan.
        if (CanOperation)
        {
            if(game_mode == GameMode.Fast)
                operation(addition, carrySub);
            if (game_mode == GameMode.Normal)
                operation(addition_effects, carrySub_effects);
            if (isFullNumsNotZero() && checkIsGameOverProcessEnd)
                isGameOver = checkIsGameOver();
        }
    }

    private void LateUpdate()
    {
        // Keeps the latest moved-touch position after operation has read this frame's position.
        if (Input.touchCount > 0)
        {
            if(Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                touchPosLate = Input.GetTouch(0).position;
            }
        }
    }
    #endregion

    #region 计算相关
    /// <summary>
    /// Reads only the first touch each frame. Began picks the cell, Moved sets the direction once
    /// the finger is at least 120 pixels from where it started, and the action fires on the first
    /// frame both are known.
    /// </summary>
    private void operation(addition_handler addition, carry_sub_handler carry_sub)
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                touchPosBegan = Input.GetTouch(0).position;
                Vector2 pos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                // Layer mask 64 limits the hit test; the touched cell is the NumberItem on the hit
                // object, and a miss leaves touchNum null so the swipe does nothing.
                if (Physics2D.Raycast(pos, pos, 1000f, 64))
                {
                    TestName = Physics2D.Raycast(pos, pos, 1000f, 64).transform.GetComponent<NumberItem>().Num.ToString();
                    touchNum = Physics2D.Raycast(pos, pos, 1000f, 64).transform.GetComponent<NumberItem>();
                }
                else
                {
                    TestName = "empty";
                    touchNum = null;
                }
            }
        }
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                touchPos = Input.GetTouch(0).position;
                // Direction comes from this frame's movement, normalised, not from the total path,
                // so a swipe that curves is classified by its last step.
                touchDeltaPos = Input.GetTouch(0).deltaPosition.normalized;
                touchPosSpeed = Mathf.Abs(touchPosLate.magnitude - touchPos.magnitude);
                touchPosDis = (touchPos - touchPosBegan).magnitude;

                // Horizontal wins only when the unit vector's y lies strictly between -0.5 and
                // 0.5, within 30 degrees of the x axis; otherwise the sign of y picks Up or Down.
                // A delta of (0.8, 0.6) gives Up, (0.9, -0.44) gives Right. Under 120 pixels the
                // direction goes back to Fixed, so a short drag does nothing.
                if (touchPosDis >= 120)
                {
                    if (touchDeltaPos.x < 0)
                    {
                        if (touchDeltaPos.y > -0.5f && touchDeltaPos.y < 0.5f)
                            swipeDir = SwipeDirection.Left;
                        else if (touchDeltaPos.y >= 0.5f)
                            swipeDir = SwipeDirection.Up;
                        else if (touchDeltaPos.y <= -0.5f)
                            swipeDir = SwipeDirection.Down;
                    }
                    else if (touchDeltaPos.x > 0)
                    {
                        if (touchDeltaPos.y > -0.5f && touchDeltaPos.y < 0.5f)
                            swipeDir = SwipeDirection.Right;
                        else if (touchDeltaPos.y >= 0.5f)
                            swipeDir = SwipeDirection.Up;
                        else if (touchDeltaPos.y <= -0.5f)
                            swipeDir = SwipeDirection.Down;
                    }
                    else
                    {
                        // A purely vertical delta lands here; a zero delta leaves no direction.
                        if (touchDeltaPos.y == 0)
                            swipeDir = SwipeDirection.Fixed;
                        else if (touchDeltaPos.y > 0)
                            swipeDir = SwipeDirection.Up;
                        else if (touchDeltaPos.y < 0)
                            swipeDir = SwipeDirection.Down;
                    }
                }
                else
                    swipeDir = SwipeDirection.Fixed;
            }
        }

        if (Input.touchCount > 0)
        {
            // A cancelled touch drops the cell and direction and re-arms isCalculated for the next
            // touch.
            if (Input.GetTouch(0).phase == TouchPhase.Canceled)
            {
                touchNum = null;
                swipeDir = SwipeDirection.Fixed;
                isCalculated = false;
            }
        }

        TestSwipeDirection = swipeDir;

        // isCalculated is set before the call, so even a swipe that changes nothing, such as two
        // numbers summing under 10, uses up this touch.
        if (touchNum != null && swipeDir != SwipeDirection.Fixed && !isCalculated)
        {
            isCalculated = true;

            // Each case passes the touched cell's neighbor on the swipe side; a cell on the edge
            // has a null neighbor there and addition ignores it.
            switch (swipeDir)
            {
                case SwipeDirection.Up:
                    addition(touchNum.UpNum, SwipeDirection.Up, carry_sub);
                    break;
                case SwipeDirection.Down:
                    addition(touchNum.DownNum, SwipeDirection.Down,carry_sub);
                    break;
                case SwipeDirection.Left:
                    addition(touchNum.LeftNum, SwipeDirection.Left, carry_sub);
                    break;
                case SwipeDirection.Right:
                    addition(touchNum.RightNum, SwipeDirection.Right, carry_sub);
                    break;
            }

        }
        // Ended alone does not reset; the reset happens on the first frame with no touch at all.
        if (Input.touchCount == 0)
        {
            touchNum = null;
            swipeDir = SwipeDirection.Fixed;
            isCalculated = false;
        }
    }

    /// <summary>
    /// Instant merge. Nothing happens if there is no neighbor, the touched cell is empty, or the
    /// neighbor holds a number and the sum is under 10; every other path changes the board and ends
    /// in moveSuccess.
    /// </summary>
    private void addition(NumberItem neighbor,SwipeDirection dir,carry_sub_handler carry_sub)
    {
        //重复的尾部代码提出来做方法  
        void moveSuccess()
        {
            // Spawn comes first so the bars, the snapshot and the next game-over scan all see the
            // new number.
            randomGenerationNumitem();
            addMoveCount();
            checkAndReplaceNumMaterial();
            // Snapshot is taken after the spawn, so undo goes back to the board before the swipe.
            replaceRevokeContent();
            checkIsGameOverProcessEnd = true;
        }

        if (neighbor == null)
            return;
        if (touchNum.Num == 0)//0为空 无法操作 
            return;
        if (neighbor.Num != 0)//如果邻居不是空，直接计算
        {
            // Example: 6 swiped onto 7 gives 13, so the touched cell empties, the neighbor becomes
            // 3, and 1 is carried from it.
            int add = touchNum.Num + neighbor.Num;
            if (add < 10)//一般情况的下两个数相加不足10，没有进位可以直接返回
                return;
            else if (add > 9)
            {
                // Move and carry counts are saved before any change so undo can restore them, once
                // the swipe is known to make a move.
                replaceRevokeScoreContent();
                touchNum.Num = 0;
                neighbor.Num = add - 10;
                carry(neighbor, carry_sub);
                moveSuccess();
                return;
            }
        }

        if (neighbor.Num == 0)//如果邻居是空，向着滑动的方向寻找一直知道找到一个有值的数,改值与Num相加，如果不足会，直接移动到此临值得后面一个，如果超过10，此值减10，赋予找到的那个值
        {
            replaceRevokeScoreContent();
            // Walks through the empty cells in the swipe direction and returns the first non-empty
            // one, or the last empty cell when the edge is reached first.
            NumberItem notZero = findCanMove(neighbor, dir);
            // An empty result means the walk hit the edge, so the number slides all the way there.
            if (notZero.Num == 0)
            {
                notZero.Num = touchNum.Num;
                touchNum.Num = 0;
                moveSuccess();
                return;
            }
            int add = touchNum.Num + notZero.Num;
            if (add < 10)
            {
                // The cell just before the blocking number, on the side facing the touched cell;
                // it is empty because the walk passed through it. Example: 4 swiped right over two
                // empties onto 3 sums to 7, so the 4 stops in the second empty cell.
                notZero.GetNeighborByDir(ExpandMethod.Inverse(dir)).Num = touchNum.Num;
                touchNum.Num = 0;
                moveSuccess();
            }

            else if (add > 9)
            {
                // Example: 8 slides onto a 5 two cells away; 13 leaves 3 there and carries from
                // it, and the touched cell empties.
                touchNum.Num = 0;
                notZero.Num = add - 10;
                carry(notZero, carry_sub);
                moveSuccess();
            }
        }

    }
 

    /// <summary>
    /// Animated counterpart of addition with the same rules. The touched cell is emptied at once
    /// and its value kept in a local, input is disabled, and the effect object carries the digit
    /// across; the board write, carry and moveNext run only in the animation's completion callback.
    /// </summary>
    private void addition_effects(NumberItem neighbor, SwipeDirection dir,carry_sub_handler carry_sub)
    {
        // Spawn tween first, then counting, bars and snapshot once it completes; the bar rebuild
        // is what sets CanOperation back to true after its own 0.4 s tween.
        void moveNext()
        {
            randomGenerationNumitem_Effects(() => {
                addMoveCount();
                checkAndReplaceNumMaterial_Effects();
                replaceRevokeContent();
            });
        }
        if (neighbor == null)
            return;
        if (touchNum.Num == 0)//0为空 无法操作 
            return;
        if (neighbor.Num != 0)//如果邻居不是空，直接计算
        {
            int add = touchNum.Num + neighbor.Num;
            if (add < 10)//一般情况的下两个数相加不足10，没有进位可以直接返回
                return;
            else if (add > 9)
            {
                // Counts are saved before the animation so undo restores the values from before
                // this move.
                replaceRevokeScoreContent();
                CanOperation = false;
                int next_value = touchNum.Num;
                touchNum.Num = 0;
                // ShowAdd plays the merge animation from the touched cell to the neighbor; the
                // neighbor keeps its old value until the callback writes the sum minus 10.
                number_effects.ShowAdd(next_value, touchNum.GetPos(), neighbor.GetPos(), touchNum.GetMat(),
                ()=> {
                    number_effects.gameObject.SetActive(false);
                    neighbor.Num = add - 10;
                    carry(neighbor, carry_sub);
                    moveNext();
                });
            }
        }

        if (neighbor.Num == 0)//如果邻居是空，向着滑动的方向寻找一直知道找到一个有值的数,改值与Num相加，如果不足会，直接移动到此临值得后面一个，如果超过10，此值减10，赋予找到的那个值
        {
            // Every path below makes a move, so the counts are saved before the search.
            replaceRevokeScoreContent();
            NumberItem notZero = findCanMove(neighbor, dir);
            if (notZero.Num == 0)
            {
                CanOperation = false;
                int end_num = touchNum.Num;
                touchNum.Num = 0;
                number_effects.Show(end_num, touchNum.GetPos(), notZero.GetPos(), touchNum.GetMat(),
                () => {
                    number_effects.gameObject.SetActive(false);
                    notZero.Num = end_num;
                    moveNext();
                });//播放移动动画
                return;
            }
            int add = touchNum.Num + notZero.Num;
            if (add < 10)
            {
                //Move
                CanOperation = false;
                // The landing cell is looked up before the animation, and the callback writes to
                // that same cell.
                NumberItem canMoved = notZero.GetNeighborByDir(ExpandMethod.Inverse(dir));
                int end_num = touchNum.Num;
                touchNum.Num = 0;
                number_effects.Show(end_num, touchNum.GetPos(), canMoved.GetPos(), touchNum.GetMat(),
                () => {
                    number_effects.gameObject.SetActive(false);
                    canMoved.Num = end_num;
                    moveNext();
                });

            } 
            else if (add > 9)
            {
                CanOperation = false;
                int next_value = touchNum.Num;
                touchNum.Num = 0;
                number_effects.ShowAdd(next_value, touchNum.GetPos(), notZero.GetPos(), touchNum.GetMat(),
               () => {
                   number_effects.gameObject.SetActive(false);
                   notZero.Num = add - 10;
                   carry(notZero, carry_sub);
                   moveNext();
               });
            } 
        }

    }

    /// <summary>
    /// 替换显示障碍物动画版
    /// </summary>
    private void checkAndReplaceNumMaterial_Effects()
    {
        // Rebuilds the side bars between cells with tweens. On a numbered cell a bar is shown
        // facing the edge or a number it sums to 9 or less with, and hidden facing an empty cell
        // or a number it would merge with; a 4 beside a 5 shows it, beside a 6 hides it. On an
        // empty cell, bars facing the edge or another empty cell are hidden and bars facing a
        // number are left as they are.
        Func<int, int, bool> check = (n, neighbor) =>
        {
            return n + neighbor <= 9;
        };
        // Tweens only when the x scale is not already at the target, so unchanged bars do not
        // restart.
        Action<Transform> show_obs_anim = (o) =>
        {
            if (o.localScale.x != 1)
                o.DOScaleX(1, 0.35f).SetEase(Ease.OutBack);
        };
        Action<Transform> hide_obs_anim = (o) =>
        {
            if (o.localScale.x != 0)
                o.DOScaleX(0, 0.35f).SetEase(Ease.OutBack);
        };
        // This 0.4 s tween on this object's x is used for its completion: when it ends, input and
        // the game-over scan are enabled again, after the 0.35 s bar tweens have had time to play.
        transform.DOMoveX(0, 0.4f).OnComplete(() => {
            checkIsGameOverProcessEnd = true;
            CanOperation = true;
        });
        for (int i = 0; i < numItems.Length; i++)
        {
            if (numItems[i].Num == 0)
            {
                if (numItems[i].UpNum != null)
                {
                    if (numItems[i].UpNum.Num == 0)
                        hide_obs_anim(numItems[i].UpObsScale);
                }
                else
                    hide_obs_anim(numItems[i].UpObsScale);

                if (numItems[i].DownNum != null)
                {
                    if (numItems[i].DownNum.Num == 0)
                        hide_obs_anim(numItems[i].DownObsScale);
                }
                else
                    hide_obs_anim(numItems[i].DownObsScale);

                if (numItems[i].LeftNum != null)
                {
                    if (numItems[i].LeftNum.Num == 0)
                        hide_obs_anim(numItems[i].LeftObsScale);
                }
                else
                    hide_obs_anim(numItems[i].LeftObsScale);

                if (numItems[i].RightNum != null)
                {
                    if (numItems[i].RightNum.Num == 0)
                        hide_obs_anim(numItems[i].RightObsScale);
                }
                else
                    hide_obs_anim(numItems[i].RightObsScale);
            }
            else
            {
                if (numItems[i].UpNum != null)
                {
                    if (numItems[i].UpNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].UpNum.Num))
                            show_obs_anim(numItems[i].UpObsScale);
                        else
                            hide_obs_anim(numItems[i].UpObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].UpObsScale);
                }
                else
                    show_obs_anim(numItems[i].UpObsScale);

                if (numItems[i].DownNum != null)
                {
                    if (numItems[i].DownNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].DownNum.Num))
                            show_obs_anim(numItems[i].DownObsScale);
                        else
                            hide_obs_anim(numItems[i].DownObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].DownObsScale);
                }
                else
                    show_obs_anim(numItems[i].DownObsScale);

                if (numItems[i].LeftNum != null)
                {
                    if (numItems[i].LeftNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].LeftNum.Num))
                            show_obs_anim(numItems[i].LeftObsScale);
                        else
                            hide_obs_anim(numItems[i].LeftObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].LeftObsScale);
                }
                else
                    show_obs_anim(numItems[i].LeftObsScale);

                if (numItems[i].RightNum != null)
                {
                    if (numItems[i].RightNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].RightNum.Num))
                            show_obs_anim(numItems[i].RightObsScale);
                        else
                            hide_obs_anim(numItems[i].RightObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].RightObsScale);
                }
                else
                    show_obs_anim(numItems[i].RightObsScale);
            }
        }
    }

    /// <summary>
    /// 替换显示障碍物非动画版
    /// </summary>
    private void checkAndReplaceNumMaterial()
    {
        // Same bar rules as the animated version, applied by setting the x scale directly, with no
        // delay and without touching CanOperation or the game-over flag.
        Func<int, int, bool> check = (n, neighbor) =>
        {
            return n + neighbor <= 9;
        };
        Action<Transform> show_obs_anim = (o) =>
        {
            if (o.localScale.x != 1)
                o.localScale = new Vector3(1, o.localScale.y, o.localScale.z);
        };
        Action<Transform> hide_obs_anim = (o) =>
        {
            if (o.localScale.x != 0)
                o.localScale = new Vector3(0, o.localScale.y, o.localScale.z);
        };
        for (int i = 0; i < numItems.Length; i++)
        {
            if (numItems[i].Num == 0)
            {
                if (numItems[i].UpNum != null)
                {
                    if (numItems[i].UpNum.Num == 0)
                        hide_obs_anim(numItems[i].UpObsScale);
                }
                else
                    hide_obs_anim(numItems[i].UpObsScale);

                if (numItems[i].DownNum != null)
                {
                    if (numItems[i].DownNum.Num == 0)
                        hide_obs_anim(numItems[i].DownObsScale);
                }
                else
                    hide_obs_anim(numItems[i].DownObsScale);

                if (numItems[i].LeftNum != null)
                {
                    if (numItems[i].LeftNum.Num == 0)
                        hide_obs_anim(numItems[i].LeftObsScale);
                }
                else
                    hide_obs_anim(numItems[i].LeftObsScale);

                if (numItems[i].RightNum != null)
                {
                    if (numItems[i].RightNum.Num == 0)
                        hide_obs_anim(numItems[i].RightObsScale);
                }
                else
                    hide_obs_anim(numItems[i].RightObsScale);
            }
            else
            {
                if (numItems[i].UpNum != null)
                {
                    if (numItems[i].UpNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].UpNum.Num))
                            show_obs_anim(numItems[i].UpObsScale);
                        else
                            hide_obs_anim(numItems[i].UpObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].UpObsScale);
                }
                else
                    show_obs_anim(numItems[i].UpObsScale);

                if (numItems[i].DownNum != null)
                {
                    if (numItems[i].DownNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].DownNum.Num))
                            show_obs_anim(numItems[i].DownObsScale);
                        else
                            hide_obs_anim(numItems[i].DownObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].DownObsScale);
                }
                else
                    show_obs_anim(numItems[i].DownObsScale);

                if (numItems[i].LeftNum != null)
                {
                    if (numItems[i].LeftNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].LeftNum.Num))
                            show_obs_anim(numItems[i].LeftObsScale);
                        else
                            hide_obs_anim(numItems[i].LeftObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].LeftObsScale);
                }
                else
                    show_obs_anim(numItems[i].LeftObsScale);

                if (numItems[i].RightNum != null)
                {
                    if (numItems[i].RightNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].RightNum.Num))
                            show_obs_anim(numItems[i].RightObsScale);
                        else
                            hide_obs_anim(numItems[i].RightObsScale);
                    }
                    else
                        hide_obs_anim(numItems[i].RightObsScale);
                }
                else
                    show_obs_anim(numItems[i].RightObsScale);
            }
        }
    }

    private void checkAndReplaceNumMaterial_d()
    {
       // Picks a material per numbered cell from how many sides it can act on: a side counts when
       // the neighbor is empty or the pair sums above 9, and an edge does not count. Example: a 7
       // with 5 above (12), an empty cell below, an edge on the left and 1 on the right (8) counts
       // 2 and gets move_2. Empty cells keep their material.
       Func<int,int, bool> check = (n,neighbor) =>
        {
            return n + neighbor > 9;
        };
        for (int i = 0; i < numItems.Length; i++)
        {
            if(numItems[i].Num!=0)
            {
                int flag = 0;
                if (numItems[i].UpNum != null)
                {
                    if(numItems[i].UpNum.Num!=0)
                    {
                        if (check(numItems[i].Num,numItems[i].UpNum.Num))
                            flag++;
                    }
                    else
                        flag++;
                }
                if (numItems[i].DownNum != null)
                {
                    if (numItems[i].DownNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].DownNum.Num))
                            flag++;
                    }
                    else
                        flag++;
                }
                if (numItems[i].LeftNum != null)
                {
                    if (numItems[i].LeftNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].LeftNum.Num))
                            flag++;
                    }
                    else
                        flag++;
                }
                if (numItems[i].RightNum != null)
                {
                    if (numItems[i].RightNum.Num != 0)
                    {
                        if (check(numItems[i].Num, numItems[i].RightNum.Num))
                            flag++;
                    }
                    else
                        flag++;
                }
                numItems[i].SetMaterial(getNumMaterialByIndex(flag));
            }
        }
    }

    /// <summary>
    /// Maps the 0 to 4 side count to a material; any other value falls back to move_0.
    /// </summary>
    private Material getNumMaterialByIndex(int index)
    {
        switch (index)
        {
            case 0:
                return move_0;
            case 1:
                return move_1;
            case 2:
                return move_2;
            case 3:
                return move_3;
            case 4:
                return move_4;
            default:   
                return move_0;
        }
    }

    /// <summary>
    /// Whatever value is passed in, each carry adds 1. Each direction's recipient is the nearest
    /// non-empty cell past any empty ones, so a carry jumps gaps; an edge or an all-empty line
    /// gives no recipient.
    /// </summary>
    private void carry(NumberItem num,carry_sub_handler carrySub,int value=0)
    {
        value = 1;
        NumberItem num_up = findCanCarry(num, SwipeDirection.Up);
        NumberItem num_down = findCanCarry(num, SwipeDirection.Down);
        NumberItem num_left = findCanCarry(num, SwipeDirection.Left);
        NumberItem num_right = findCanCarry(num, SwipeDirection.Right);
        // Every recipient is found before any is changed, so a carry does not see values written
        // by its sibling carries, but one that an earlier chain has wrapped to 0 is now empty and
        // gets none. The order is up, down, left, then right.
        if (num_up != null)
            carrySub(num_up, value, carrySub);
        if (num_down != null && num_down.Num != 0)
            carrySub(num_down, value, carrySub);
        if (num_left != null && num_left.Num != 0)
            carrySub(num_left, value, carrySub);
        if (num_right != null && num_right.Num != 0)
            carrySub(num_right, value, carrySub);
    }

    /// <summary>
    /// Instant carry step: counts one carry, and a 9 that receives it becomes 0 and carries on to
    /// its own four nearest numbers. Example: a 9 above the merged cell wraps to 0 and passes 1
    /// onward, which can include the cell the carry came from when that cell is not 0.
    /// </summary>
    private void carrySub(NumberItem carryNum,int value, carry_sub_handler carry_sub)
    {
        addCarryCount();
        int add = carryNum.Num + value;
        if (add > 9)//如果进位之后大于10，赋值自己减10，然后继续判断四个方向是否有可以进位的，有的话继续赋值为1，就是在给别人回调
        {
            carryNum.Num = add - 10;
            carry(carryNum, carry_sub,value);
        }
        else
        {
            carryNum.Num = add;
        }
    }

    /// <summary>
    /// Same as carrySub, plus the map and carry effects from Groups at the receiving cell; each
    /// cascade step plays them again at its own cell.
    /// </summary>
    private void carrySub_effects(NumberItem carryNum, int value, carry_sub_handler carry_sub) {
        addCarryCount();
        Groups.TakeMapEffect(carryNum.GetPos());
        Groups.TakeCarryEffect(carryNum.GetPos());
        int add = carryNum.Num + value;
        if (add > 9)//如果进位之后大于10，赋值自己减10，然后继续判断四个方向是否有可以进位的，有的话继续赋值为1，就是在给别人回调
        {
            carryNum.Num = add - 10;
            carry(carryNum, carry_sub, value);
        }
        else
        {
            carryNum.Num = add;
        }
    }

    /// <summary>
    /// Steps over empty cells in one direction and returns the first non-empty one, or null at the
    /// edge or for Fixed.
    /// </summary>
    private NumberItem findCanCarry(NumberItem num,SwipeDirection dir)
    {
        switch (dir)
        {
            case SwipeDirection.Up:
                if (num.UpNum != null)
                {
                    if (num.UpNum.Num != 0)
                        return num.UpNum;
                    else
                        return findCanCarry(num.UpNum, SwipeDirection.Up);
                }
                break;
            case SwipeDirection.Down:
                if (num.DownNum != null)
                {
                    if (num.DownNum.Num != 0)
                        return num.DownNum;
                    else
                        return findCanCarry(num.DownNum, SwipeDirection.Down);
                }
                break;
            case SwipeDirection.Left:
                if (num.LeftNum != null)
                {
                    if (num.LeftNum.Num != 0)
                        return num.LeftNum;
                    else
                        return findCanCarry(num.LeftNum, SwipeDirection.Left);
                }
                break;
            case SwipeDirection.Right:
                if (num.RightNum != null)
                {
                    if (num.RightNum.Num != 0)
                        return num.RightNum;
                    else
                        return findCanCarry(num.RightNum, SwipeDirection.Right);                   
                }
                break;
            default:
                return null;
        }
        return null;
    }

    /// <summary>
    /// Like findCanCarry but never returns null: at the edge it returns the last cell reached,
    /// which is the start cell itself if that is already on the edge. addition only calls it with
    /// an empty start cell, so an empty result means the whole path to the edge is empty.
    /// </summary>
    private NumberItem findCanMove(NumberItem num , SwipeDirection dir)
    {
        switch (dir)
        {
            case SwipeDirection.Up:
                if(num.UpNum!=null)
                {
                    if (num.UpNum.Num != 0)
                        return num.UpNum;
                    else
                        return findCanMove(num.UpNum, SwipeDirection.Up);
                }
                else
                    return num;
            case SwipeDirection.Down:             
                if(num.DownNum!=null)
                {
                    if (num.DownNum.Num != 0)
                        return num.DownNum;
                    else
                        return findCanMove(num.DownNum, SwipeDirection.Down);
                }
                else
                    return num;
            case SwipeDirection.Left:
                if(num.LeftNum!= null)
                {
                    if (num.LeftNum.Num != 0)
                        return num.LeftNum;
                    else
                        return findCanMove(num.LeftNum, SwipeDirection.Left);
                }
                else
                    return num;
            case SwipeDirection.Right:              
                if (num.RightNum != null)
                {
                    if (num.RightNum.Num != 0)
                        return num.RightNum;
                    else
                        return findCanMove(num.RightNum, SwipeDirection.Right);
                }
                else
                    return num;
            default:
                return num;
        }
    }

    /// <summary>
    /// 随机生成一个数
    /// </summary>
    private void randomGenerationNumitem()
    {
        // Collects the empty cells and fills one at random; after a move the touched cell has been
        // emptied and carries only go to non-empty cells, so there is at least one candidate.
        zeroNums.Clear();
        for (int i = 0; i < numItems.Length; i++)
        {
            if (numItems[i].Num == 0)
                zeroNums.Add(numItems[i]);
        }
        // Random.Range with ints excludes the upper bound, so every empty cell can be picked.
        int randomNum = UnityEngine.Random.Range(0, zeroNums.Count);
        zeroNums[randomNum].Num = random_by_list();

    }

    /// <summary>
    /// Same pick as randomGenerationNumitem, but the chosen cell is shrunk to zero and scaled back
    /// to 1 over 0.35 s; the callback runs only when that finishes, so counting and snapshotting
    /// wait for it.
    /// </summary>
    private void randomGenerationNumitem_Effects(TweenCallback action) {
        zeroNums.Clear();
        for (int i = 0; i < numItems.Length; i++)
        {
            if (numItems[i].Num == 0)
                zeroNums.Add(numItems[i]);
        }
        int randomNum = UnityEngine.Random.Range(0, zeroNums.Count);
        zeroNums[randomNum].transform.localScale = Vector3.zero;
        zeroNums[randomNum].Num = random_by_list();
        zeroNums[randomNum].transform.DOScale(1,0.35f).OnComplete(()=> {
            action();
        });
    }

    private int random_by_list() {
        // Index 0 to 2, giving each of the three spawn values an equal chance.
        int index = UnityEngine.Random.Range(0, 3);
        return random_num[index];
    }
    #endregion

    #region 游戏设置相关
    /// <summary>
    /// defaultValue is the number refresh places in the starting cell.
    /// </summary>
    private void setDifficulty(int default_value,int min_value,int max_value) {
        defaultValue = default_value;
        minValue = min_value;
        maxValue = max_value;
    }

    private void setGameMode(GameMode gameMode) {
        game_mode = gameMode;
    }
    #endregion

    #region 游戏状态
    /// <summary>
    /// True only when no cell is 0; any empty cell makes it false at once.
    /// </summary>
    private bool isFullNumsNotZero()
    {
        foreach (NumberItem item in numItems)
        {
            if (item.Num == 0)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The game is over when no two adjacent cells sum to more than 9, since a full board has no
    /// empty cell to slide into. The flag is cleared first so Update does not repeat the scan every
    /// frame until a move re-arms it. Example: a 5 next to a 5 gives 10, so the game continues.
    /// </summary>
    private bool checkIsGameOver()
    {
        Func<int, int, bool> check = (n, neighbor) =>
        {
            return n + neighbor > 9;
        };
        checkIsGameOverProcessEnd = false;
        foreach (NumberItem item in numItems)
        {
            if(item.UpNum!=null)
            {
                if (check(item.Num, item.UpNum.Num))
                    return false;
            }
            if (item.DownNum != null)
            {
                if (check(item.Num, item.DownNum.Num))
                    return false;
            }
            if (item.LeftNum != null)
            {
                if (check(item.Num, item.LeftNum.Num))
                    return false;
            }
            if (item.RightNum != null)
            {
                if (check(item.Num, item.RightNum.Num))
                    return false;
            }
        }
        return true;
    }
    #endregion

    #region 计数相关
    private void addMoveCount()
    {
        MoveCount++;
    }

    private void addCarryCount()
    {
        CarryCount++;
    }
    #endregion

    #region 撤销复位
    /// <summary>
    /// Cell values in numItems order, as a new list each call so later edits to the cells do not
    /// change a stored snapshot.
    /// </summary>
    private List<int> getCurrentNums()
    {
        List<int> nums = new List<int>();
        foreach (NumberItem item in numItems)
        {
            nums.Add(item.Num);
        }
        return nums;
    }

    /// <summary>
    /// Shifts the last snapshot into previousNums and records the board now, so undo goes back
    /// exactly one move.
    /// </summary>
    private void replaceRevokeContent()
    {
        previousNums = currentNums;
        currentNums = getCurrentNums();
    }

    private int previous_move_count, previous_carry_count;
    /// <summary>
    /// Called before a move changes the board, so these hold the counts from before it.
    /// </summary>
    private void replaceRevokeScoreContent()
    {
        previous_move_count = MoveCount;
        previous_carry_count = CarryCount;
    }

    /// <summary>
    /// Writes the previous board back cell by cell and makes currentNums the same list as
    /// previousNums, so a second undo has nothing left to change; the counters return to their
    /// values before the move.
    /// </summary>
    private void revoke()
    {
        for (int i = 0; i < numItems.Length; i++)
        {
            if (numItems[i].Num != previousNums[i])
                numItems[i].Num = previousNums[i];
        }
        currentNums = previousNums;
        MoveCount = previous_move_count;
        CarryCount = previous_carry_count;

        checkAndReplaceNumMaterial();
    }

    /// <summary>
    /// Animated undo: changed cells are noted and flagged, the shared constraint object shrinks
    /// over 0.35 s, the numbers are swapped while it is shrunk, then it grows back, the flags are
    /// cleared, and the bar rebuild re-enables input after its 0.4 s delay.
    /// </summary>
    private void revoke_effects() {
        CanOperation = false;
        List<NumberItem> change = new List<NumberItem>();
        List<int> change_result = new List<int>();
        for (int i = 0; i < numItems.Length; i++)
        {
            if (numItems[i].Num != previousNums[i]) {
                numItems[i].IsConstraintScale = true;
                change.Add(numItems[i]);
                change_result.Add(previousNums[i]);
            }
                
        }
        scale_anim_constraint.transform.DOScale(0, 0.35f).OnComplete(()=> {
            for (int i = 0; i < change.Count; i++)
                 change[i].Num = change_result[i];
            scale_anim_constraint.transform.DOScale(1, 0.35f).OnComplete(()=> {
                for (int i = 0; i < change.Count; i++)
                    change[i].IsConstraintScale = false;
                currentNums = previousNums;
                MoveCount = previous_move_count;
                CarryCount = previous_carry_count;
                checkAndReplaceNumMaterial_Effects();
                
            });


        });
    }
    #endregion

    #region 刷新
    /// <summary>
    /// Fast uses the instant bar rebuild and Normal the animated one.
    /// </summary>
    public void Refresh() {
        if (game_mode == GameMode.Fast)
            refresh(checkAndReplaceNumMaterial);
        if (game_mode == GameMode.Normal)
            refresh(checkAndReplaceNumMaterial_Effects);
    }

    /// <summary>
    /// Empties every cell and places defaultValue in one random cell, then rebuilds the bars, sets
    /// both snapshots to this board so there is nothing to undo until the first move, and resets
    /// the counters. Example: with 25 cells and startIndex 7, cell 7 gets defaultValue and the
    /// other 24 are 0.
    /// </summary>
    private void refresh(checkAndReplaceNumMaterial_handler checkAndReplaceNumMaterial) {
        int startIndex = UnityEngine.Random.Range(0, numItems.Length);
        for (int i = 0; i < numItems.Length; i++)
        {
            numItems[i].Num = 0;
            if (i == startIndex)
                numItems[i].Num = defaultValue;
        }
        checkAndReplaceNumMaterial();
        previousNums = getCurrentNums();
        currentNums = getCurrentNums();
        isGameOver = false;
        MoveCount = 0;
        CarryCount = 0;
    }
    #endregion

    #region 外部调用接口
    /// <summary>
    /// Both modes restore the same saved board and counts; Normal animates it and blocks input
    /// meanwhile.
    /// </summary>
    public void Revoke() {
        if (game_mode == GameMode.Fast)
            revoke();
        if (game_mode == GameMode.Normal)
            revoke_effects();
    }

    /// <summary>
    /// True while the board after the last move differs from the board before it; after an undo
    /// both fields hold the same list.
    /// </summary>
    public bool CanRevoke()
    {
        return !ExpandMethod.EqualList(currentNums, previousNums);
    }

    public void SetDifficulty(int default_value, int min_value, int max_value) {
        setDifficulty(default_value,min_value,max_value);
    }

    /// <summary>
    /// Overwrites the spawn values in place; Awake fills the list with three entries, so these
    /// indexes exist.
    /// </summary>
    public void SetRandomNum(int first,int second,int third) {
        random_num[0] = first;
        random_num[1] = second;
        random_num[2] = third;
    }

    public void SetGameMode(GameMode gameMode) {
        setGameMode(gameMode);
    }

    public GameMode GetGameMode() {
        return game_mode;
    }

    /// <summary>
    /// Takes effect the next time OnEnable runs.
    /// </summary>
    public void SetMapsIndex(int index) {
        map_index = index;
    }

    public int GetMapsIndex() {
        return map_index;
    }
    #endregion
}
