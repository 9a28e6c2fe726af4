/***********************************************
 * 文件名称：Game
 * 功能：游戏类。
 **********************************************/
using GameFramework.Sound;
using UnityEngine;

namespace TelroDor
{
    /// <summary>
    /// Owns the running battle. It holds the current Scene, forwards per-frame updates to the timer
    /// manager and the scene, and pauses, resumes or stops timers, player and 2D physics together.
    /// Pause and Resume read _curScene without a check, so they need a scene entered through
    /// EnterBattleScene and not yet cleared by Stop.
    /// </summary>
    public class Game
    {
        public int PlayerId { get; set; }
        public int SceneId { get; set; }
        public int HardIndex { get; set; }
        /// <summary>存储当前关卡</summary>
        private Scene _curScene;

        public Scene GetScene()
        {
            return _curScene;
        }

        /// <summary>
        /// Set by Stop and cleared by Start and EnterBattleScene; while it is true, Update does
        /// nothing.
        /// </summary>
        bool IsStop;
        /// <summary>是否暂停</summary>
        public bool IsPause { get; set; }
        public void Start()
        {
            // Reports a game step to the ad manager, then opens the OpenGamePanel form in the
            // default UI group.
            MelneTec.AdManager.Instance.SendGameStep(RenredorStep.任务10009_完成关卡);
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("OpenGamePanel"),Constant.UIGroupNames.DefaultGroup );
            // Resets the stage id that the next EnterBattleScene will build.
            SceneId = 10001;

            IsStop = false;
        }

        /// <summary>
        /// 游戏刷新
        /// </summary>
        /// <param name="elapseSeconds">Game Logic update elapse seconds.</param>
        /// <param name="realElapseSeconds">Game Logic update real elapse seconds.</param>
        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            if (IsPause || IsStop)
            {
                return;
            }
            // Timers tick before the scene, so timer callbacks run ahead of scene logic within one
            // frame.
            TimerManager.Instance.Update(elapseSeconds, realElapseSeconds);

            if (_curScene != null)
            {
                _curScene.Update(elapseSeconds, realElapseSeconds);
            }
        }

        /// <summary>
        /// 游戏暂停
        /// </summary>
        public void Pause()
        {
            IsPause = true;

            TimerManager.Instance.PauseAllTimer();
            
            if (_curScene.GetPlayer() != null)
            {
                _curScene.GetPlayer().SetPause(IsPause);
            }
            // In Script mode Unity no longer steps 2D physics by itself, so bodies freeze while
            // paused; Resume switches back to FixedUpdate.
            Physics2D.simulationMode = SimulationMode2D.Script;  
        }

        /// <summary>
        /// 游戏继续
        /// </summary>
        public void Resume()
        {
            IsPause = false;

            TimerManager.Instance.RecoverAllTimer(); 
            if (_curScene.GetPlayer() != null)
            {
                _curScene.GetPlayer().SetPause(IsPause);
            }
            Physics2D.simulationMode = SimulationMode2D.FixedUpdate;
        }

        public void Stop()
        {
            IsStop = true;

            // Timers are cancelled first. The scene then gets OnLeave before CleanUp, and the
            // reference is dropped so Update and later Stop calls skip it.
            TimerManager.Instance.CancelAllTimer();
            if (_curScene != null)
            {
                _curScene.OnLeave();
                _curScene.CleanUp();
                _curScene = null;
            }
        }

        public void EnterBattleScene()
        {
            // Builds a fresh Scene from SceneId each time, replacing any previous one without
            // calling its OnLeave or CleanUp.
            _curScene = new Scene(SceneId);
            _curScene.OnEnter();
            IsStop = false;
        }
        /// <summary>
        /// Plays the TBAudio row with this id. Looping sounds are gated by the music setting and
        /// one-shots by the sound-effect setting. It returns the sound component's serial id, or -1
        /// when the matching setting is off and nothing plays.
        /// </summary>
        public static int PlaySound(string soundGroupName, int id,bool isLoop = false)
        {
            if (isLoop)
            {
                if (Global.Instance.GetMusic)
                {
                    var param = PlaySoundParams.Create();
                    param.Loop = isLoop;
                    param.FadeInSeconds = 0;
                    var musicPath = AssetUtility.GetSoundAsset(GameEntry.DataTable.GetDataTable<TBAudio>().GetDataRow(id).AudioName);
                    return GameEntry.Sound.PlaySound(musicPath, soundGroupName, param);
                }
                return -1;
            }
            else
            {
                if (Global.Instance.GetSoundEffect)
                {
                    var param = PlaySoundParams.Create();
                    param.Loop = isLoop;
                    param.FadeInSeconds = 0;
                    var musicPath = AssetUtility.GetSoundAsset(GameEntry.DataTable.GetDataTable<TBAudio>().GetDataRow(id).AudioName);
                    return GameEntry.Sound.PlaySound(musicPath, soundGroupName, param);
                }
                return -1;
            }
        }
    }
}
