/*
 * Drives the game's menu screens and in-game overlays, and passes player actions through to the
 * GameRuntime component. Each screen is a GameObject with a CanvasGroup; the two fade helpers at
 * the end swap screens by fading alpha and toggling active and interactable states, so no button
 * responds mid-transition. Update polls GameRuntime each frame while the game screen is up to
 * refresh the score and the undo button, and to show the game-over screen. The sound setting is
 * read once in Awake, toggled in memory, and written back to persistent data only on pause or
 * quit.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour
    {
        public GameObject UI_Start;
        public GameObject UI_About;
        public GameObject UI_ChooseLevels;
        public GameObject UI_GameRuntime;
        public GameObject UI_GameOver;
        public GameObject UI_Pause;

        public Image Mask;

        public Text Text_Score;

        public Button Button_Revoke;
        public Text GameOverScore; // 游戏结束页面的本局得分

        public GameObject GameOverNewBest;

        public Sprite PauseOff;
        public Sprite PauseOn;
        public GameObject RevokeTime_1; //每日限定一次悔棋,这对象被激活时表示悔棋出现
        public GameObject RevokeTime_0;

        public Image PauseButton;

        public RectTransform RevokeButton; //选择模式悔棋时转一圈

        public GameObject MusicOff; //音效关闭时的标志
        public GameRuntime GameRuntime; //该脚本所控制的核心场景脚本
        private CanvasGroup cg_start; //开始页面
        private CanvasGroup cg_about; //关于页面
        private CanvasGroup cg_chooseLevels; //选择页面
        private CanvasGroup cg_gameRuntime; //游戏界面
        private CanvasGroup cg_gameOver; //游戏结束界面
        private CanvasGroup cg_pause; //暂停页面
        private bool music_on;

        private void Awake()
        {
            // Fades the overlay Mask from its current alpha to transparent over 0.5 s to reveal
            // the scene at startup; Quit fades it back to opaque.
            Mask.DOFade(0,0.5f); //启动时把亮化出来
            //读取本地储存的音效开关选项
            music_on = Convert.ToBoolean(AssetsInitializer.PersistentData.SoundOn);
            //获取不同页面的CanvasRoup，这玩意能在透明的情况下让Canvas下的UI无法互动
            cg_start = UI_Start.GetComponent<CanvasGroup>();
            cg_about = UI_About.GetComponent<CanvasGroup>();
            cg_chooseLevels = UI_ChooseLevels.GetComponent<CanvasGroup>();
            cg_gameRuntime = UI_GameRuntime.GetComponent<CanvasGroup>();
            cg_gameOver = UI_GameOver.GetComponent<CanvasGroup>();
            cg_pause = UI_Pause.GetComponent<CanvasGroup>();
            
            // The MusicOff badge is the visible state of the sound toggle and must start in step
            // with music_on, because MusicSwitch reads the badge rather than the flag.
            if (music_on)
            {
                MusicOff.SetActive(false);
            }
            else
            {
                MusicOff.SetActive(true);
            }
        }

        private void Update()
        {
            if (UI_GameRuntime.activeSelf)
            {
                Text_Score.text = "分数:" + ShowScore();
                // Undo availability is polled from GameRuntime every frame, and the two RevokeTime
                // objects always show the opposite of each other.
                Button_Revoke.interactable = GameRuntime.CanRevoke();
                if (Button_Revoke.interactable)
                {
                    RevokeTime_1.SetActive(true);
                    RevokeTime_0.SetActive(false);
                }
                else
                {
                    RevokeTime_1.SetActive(false);
                    RevokeTime_0.SetActive(true);
                }

                // This is re-applied every frame while the pause screen is active, so any code
                // that turns operation back on must wait until the pause screen has been
                // deactivated, as BackPauseUI and Retry do in their fade callbacks.
                if (UI_Pause.activeSelf)
                {//暂停时禁止游戏操作
                    GameRuntime.CanOperation = false;
                }

                if (GameRuntime.isGameOver)
                {
                    ShowGameOverUI();
                }
            }
        }

        //给按钮用的功能较复杂的函数们

        #region Canvas切换

        /// <summary>
        /// 游戏开始界面的开始游戏选项通过这个来隐藏开始界面的canvas，启用模式选择的canvas，并且将游戏模式设置为基础模式
        /// </summary>
        public void StartNormalMode()
        {
            GameRuntime.SetGameMode(GameMode.Normal);
            switch_anim(cg_chooseLevels, cg_start);
        }

        /// <summary>
        /// 游戏开始界面的开始游戏选项通过这个来隐藏开始界面的canvas，启用模式选择的canvas，并且将游戏模式设置为竞速模式
        /// </summary>
        public void StartFastMode()
        {
            GameRuntime.SetGameMode(GameMode.Fast);
            switch_anim(cg_chooseLevels, cg_start);
        }

        /// <summary>
        /// 通过开始界面的关于来显示制作人员们的界面，隐藏开始界面的canvas
        /// </summary>
        public void ShowAbout()
        {
            switch_anim(cg_about, cg_start);
        }

        /// <summary>
        /// 通过模式选择界面的按钮禁用模式选择的canvas，并且重新启用开始界面的canvas
        /// </summary>
        public void BackAnyMode()
        {
            switch_anim(cg_start, cg_chooseLevels);
        }

        /// <summary>
        /// 通过关于界面的按钮禁用关于的canvas,并且重新启用开始界面的canvas
        /// </summary>
        public void BackAbout()
        {
            switch_anim(cg_start, cg_about);
        }

        /// <summary>
        /// 用来显示游戏结束界面，能读取分数，能查看以前的最佳分数
        /// </summary>
        public void ShowGameOverUI()
        {
            // Copies the display text, including its prefix, so the final score reads exactly as
            // it did during play.
            GameOverScore.text = Text_Score.text;
            // The persistent-data setter returns a bool, and a true result shows the new-best
            // badge for the current map index. The badge is cleared again only by QuitCurrentLevel
            // and Retry.
            if (GameRuntime.GetGameMode() == GameMode.Normal)
            {
                if (AssetsInitializer.PersistentData.
                    SetNormalModeMaxScore(GameRuntime.GetMapsIndex(), ShowScore()))
                {//如果当前分数大于历史最佳分数则将其设置为当前游戏分数
                    //并且显示新纪录的标志
                    GameOverNewBest.SetActive(true);
                }
            }

            if (GameRuntime.GetGameMode() == GameMode.Fast)
            {
                if (AssetsInitializer.PersistentData.
                    SetFastModeMaxScore(GameRuntime.GetMapsIndex(), ShowScore()))
                {//同上
                    GameOverNewBest.SetActive(true);
                }
            }
            switch_anim_single(cg_gameOver, null);
        }

        /// <summary>
        /// 暂停按钮，暂停游戏
        /// </summary>
        public void ShowPauseUI()
        {
            //显示暂停界面，然后更改按钮图标
            switch_anim_single(cg_pause, null);
            PauseButton.sprite = PauseOn;
        }

        /// <summary>
        /// 取消暂停按钮，继续游戏
        /// </summary>
        public void BackPauseUI()
        {//同理
            // CanOperation is set back to true only after the pause screen has finished fading out
            // and has been deactivated; otherwise Update would switch it off again in the next
            // frame.
            switch_anim_single(null, cg_pause, () =>
            {//这时候要开启游戏阴影的交互功能
                GameRuntime.CanOperation = true;
            });
            PauseButton.sprite = PauseOff;
        }

        /// <summary>
        /// 开始按钮
        /// </summary>
        /// <param name="index"></param>
        public void SelectLevel(int index)
        {
            //切换到游戏界面的同时禁用暂停状态
            switch_anim(cg_gameRuntime, cg_chooseLevels);
            PauseButton.sprite = PauseOff;

            // The map index is set before the runtime is enabled, so GameRuntime already has its
            // level when it starts running.
            GameRuntime.SetMapsIndex(index); //选择关卡并开启游戏
            GameRuntime.enabled = true;
        }

        /// <summary>
        /// 指定关卡并初始化关卡内的随机数
        /// </summary>
        /// <param name="index"></param>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="third"></param>
        public void StartGame(int index, int first, int second, int third)
        {
            // The random numbers are set before SelectLevel enables GameRuntime, so they are in
            // place when the level starts.
            GameRuntime.SetRandomNum(first, second, third);
            SelectLevel(index);
        }

        /// <summary>
        /// game界面强制关闭，回到开始界面
        /// </summary>
        public void QuitCurrentLevel()
        {
            // Disabling the component stops GameRuntime's Update, so input and game logic halt
            // while the screens fade.
            GameRuntime.enabled = false;
            switch_anim(cg_start, cg_gameRuntime); //切换到开始界面的时候自动隐藏游戏界面

            // The overlays fade out at the same time as the game screen, because
            // switch_anim_single does not wait for switch_anim.
            if (UI_GameOver.activeSelf)
            {//如果没显示游戏结束界面就可以不用考虑这句
                switch_anim_single(null, cg_gameOver, () =>
                {//退出游戏的时候把新纪录标志位取消
                    GameOverNewBest.SetActive(false);
                });
            }

            if (UI_Pause.activeSelf)
            {
                switch_anim_single(null, cg_pause);
            }
        }

        /// <summary>
        /// 结束游戏界面的重试按钮
        /// </summary>
        public void Retry()
        {
            if (UI_GameOver.activeSelf)
            {
                switch_anim_single(null, cg_gameOver, () =>
                {
                    GameOverNewBest.SetActive(false);
                });
            }

            if (UI_Pause.activeSelf)
            {
                switch_anim_single(null, cg_pause, () =>
                {
                    GameRuntime.CanOperation = true;
                });
            }

            PauseButton.sprite = PauseOff;
            // Refresh runs at once, while the overlays are still fading, so the board resets
            // behind them.
            GameRuntime.Refresh();
        }

        // 悔棋
        public void Revoke()
        {
            GameRuntime.Revoke();
            // Spins the button through a full turn in 0.85 s, then resets its angles to zero so
            // repeated spins do not build up rotation.
            RevokeButton.DOLocalRotate(new Vector3(0, 0, -360), 0.85f, RotateMode.FastBeyond360)
                .SetEase(Ease.OutExpo)
                .OnComplete(() =>
                {
                    RevokeButton.eulerAngles = Vector3.zero;
                });
        }

        #endregion
        // 用core脚本下的实现，这个相当于是提供了一个便于UIButton调用的接口
        public int ShowScore()
        {
            // The score is the sum of the two runtime counters; for example, 12 moves and 3
            // carries give 15.
            return (GameRuntime.MoveCount+GameRuntime.CarryCount);
        }

        /// <summary>
        /// Toggles the badge and the flag together. The new value is saved only by Quit or
        /// OnApplicationPause, not here.
        /// </summary>
        public void MusicSwitch()
        {
            if (MusicOff.activeSelf)
            {
                MusicOff.SetActive(false);
                music_on = true;
            }
            else
            {
                MusicOff.SetActive(true);
                music_on = false;
            }
            
        }

        public void Quit()
        {
            // The setting is saved and the app closes only after the 0.5 s fade to opaque has
            // finished.
            Mask.DOFade(1, 0.5f).OnComplete(() =>
            {
                AssetsInitializer.PersistentData.SetSoundOn(music_on);
                Application.Quit();
            });
        }

        /// <summary>
        /// Saves the sound setting whenever Unity reports an application pause, which covers apps
        /// that are backgrounded rather than closed through Quit.
        /// </summary>
        private void OnApplicationPause()
        {
            AssetsInitializer.PersistentData.SetSoundOn(music_on);
        }

        //动画函数

        /// <summary>
        /// 切换动画
        /// </summary>
        /// <param name="show"></param>
        /// <param name="hide"></param>
        /// <param name="speed"></param>
        private void switch_anim(CanvasGroup show, CanvasGroup hide, float speed = 0.2f)
        {
            // The outgoing screen is made non-interactive at once. The incoming screen is
            // activated only after the fade-out ends and becomes interactive only after its
            // fade-in, so one swap takes about 2 × speed (0.4 s by default).
            hide.interactable = false;
            hide.DOFade(0, speed).OnComplete(() =>
            {
                hide.gameObject.SetActive(false);
                show.gameObject.SetActive(true);
                show.DOFade(1, speed).OnComplete(() => { show.interactable = true; });
            });
        }

        /// <summary>
        /// 单独显示时的动画,或者不显示位置传null会自动填补用不到位置的动画
        /// </summary>
        /// <param name="show"></param>
        /// <param name="hide"></param>
        /// <param name="action">后动画的回调函数</param>
        /// <param name="speed"></param>
        private void switch_anim_single(CanvasGroup show, CanvasGroup hide, TweenCallback action = null,
            float speed = 0.2f)
        {
            // Unlike switch_anim, the hide and show fades run at the same time. The callback runs
            // after each tween that finishes, so passing both a show and a hide screen would run
            // it twice; every caller here passes one of them as null.
            if (hide != null)
            {
                hide.interactable = false;
                hide.DOFade(0, speed).OnComplete(() =>
                {
                    hide.gameObject.SetActive(false);
                    if (action != null)
                        action();
                });
            }

            if (show != null)
            {
                // The screen is activated before the fade so that it is visible while its alpha
                // rises, and it accepts input only once the fade is complete.
                show.gameObject.SetActive(true);
                show.DOFade(1, speed).OnComplete(() =>
                {
                    show.interactable = true;
                    if (action != null)
                        action();
                });
            }
        }
    }
