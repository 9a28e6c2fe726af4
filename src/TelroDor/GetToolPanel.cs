/*
 * Offers a mid-run equipment reward for watching a rewarded ad. While the panel is open it
 * subscribes to AddPlayerEvent and pauses the player each time that event fires. OnClose removes
 * that subscription and resumes the game. On ad success it grants one equipment item, announces it
 * through GetWeaponAndEquipEventArgs and closes; the other ad statuses are only reported. A
 * separate image path picks a random tool id, then either reuses a sprite from Global.LoadedImage
 * or loads the asset asynchronously. A LoadContent object carries the target back to
 * OnLoadSuccess, which applies the sprite and caches it by name.
 */
using GameFramework.Event;
using MelneTec;
using GameFramework.Resource;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TelroDor
{
    /// <summary>
    /// 中途获取工具栏
    /// </summary>
    public class GetToolPanel : UGuiForm
    {
        public Button VideoBtn;
        public Button NoVideoBtn;
        public Image ToolImage;
        /// <summary>
        /// Created once and shared by every LoadAsset call; the per-request target travels in
        /// userData as a LoadContent.
        /// </summary>
        private LoadAssetCallbacks _loadAssetCallbacks;
        private Game _game;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
                VideoBtn.onClick.AddListener(Video);
            NoVideoBtn.onClick.AddListener(GiveUp);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // This must stay paired with the Unsubscribe in OnClose; otherwise AddPlayerOk would
            // keep pausing the player after close, or be registered twice on the next open.
            GameEntry.Event.Subscribe(AddPlayerEvent.EventId,AddPlayerOk);
            ProcedureMain procedureMain = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedureMain.GetGame();

        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }
        
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Unsubscribe(AddPlayerEvent.EventId,AddPlayerOk);
            _game.Resume();
        }

        #region 加载图片
        /// <summary>
        /// 加载成功
        /// </summary>
        /// <param name="assetName">资源路径</param>
        /// <param name="asset">获取资源</param>
        /// <param name="duration">资源加载后存在的时间</param>
        /// <param name="userData">上下文形参</param>
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            // This is the LoadContent that LoadImage passed as userData. A null userData casts to
            // null and is caught just below.
            LoadContent current = (LoadContent)userData;
            if (current == null)
            {
                Debug.LogError("GetToolPanel LoadContent is null ");
                return;
            }

            if (current.Node == null)
            {
                Debug.LogError("GetToolPanel LoadContent Node is null");
                return;
            }
            //临时存一下图片的sprite形式
            Sprite tempSprite = null;
            //资源的类型为图集
            if (asset as Texture2D)
            {
                Texture2D texture2D = (Texture2D)asset;
                // The sprite spans the whole texture with its pivot at the centre. For example, a
                // 128x64 texture gives the rect (0,0,128,64) and a pivot at pixel (64,32).
                tempSprite = Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
                tempSprite.name = texture2D.name;
            }
            else if (asset as Sprite)
            {
                tempSprite = (Sprite)asset;
            }

            if (tempSprite != null)
            {
                current.Node.sprite = tempSprite;
                current.Node.SetNativeSize();
                // SetNativeSize resets the size first, then Scale scales it; the default (1,1,1)
                // leaves it at native size.
                current.Node.transform.localScale = current.Scale;
                

                // Only the first sprite stored under a name is cached. A later load of the same
                // name still updates the Image but leaves the cache entry unchanged.
                if (!Global.Instance.LoadedImage.ContainsKey(current.Name))
                {
                    Global.Instance.LoadedImage.Add(current.Name, tempSprite);
                }

            }
            else
            {
                Debug.LogError("GetToolPanel tempSprite is null");
            }
        }

        private void OnLoadFailed(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            // Only logs the failure; the Image keeps whatever sprite it had.
            Debug.Log("加载失败+" + assetName
                );
        }

        #endregion
        
        /// <summary>
        /// 看广告
        /// </summary>
        private void Video()
        {
            Game.PlaySound("UI", 5);
            AdManager.Instance.ShowRewardedAd("10011",ADType.Enhance, ( s =>
            {
                Reward(s);
            }));
        }

        private void Reward(string result)
        {
            switch (result)
            {
                case "AdShow":
                    AdManager.Instance.SendRewardAdShowEvent(ADType.Enhance);
                    break;
                case "AdClick":
                    AdManager.Instance.SendRewardAdClickEvent(ADType.Enhance);
                    break;
                case "AdSuccess":
                    // The item is added to the run data before the event fires, so listeners
                    // already see it in the player's equipment.
                    NowGameData.Instance.AddPlayerEquip(50009, 1);
                    List<ToolSendMessage> messages = new List<ToolSendMessage>();
                    ToolSendMessage message = new ToolSendMessage();
                    message.Tid = 50009;
                    message.ToolClass = 2;
                    messages.Add(message);
                    GameEntry.Event.Fire(this,GetWeaponAndEquipEventArgs.Create(messages,true));
                    AdManager.Instance.SendRewardAdSuccessEvent(ADType.Enhance);
                    // The panel closes only on success; after show, click or fail it stays open,
                    // so the player can try again or give up.
                    Close(true);
                    break;
                case "AdFail":
                    AdManager.Instance.SendRewardAdFailEvent(ADType.Enhance);
                    break;
            }
        }

        private void GiveUp()
        {
            Game.PlaySound("UI", 5);
            Close(true);
        }

        
        private void RollLoad(string[] tools)
        {
            int len = tools.Length;
            // Random.Range with ints never includes the upper bound, so index runs from 0 to len-1;
            // an empty array still throws on indexing.
            int index = UnityEngine.Random.Range(0, len);
            string id = tools[index];
            string loadPath = "Public/" + id;

            // With three ids and index 1, the second id is loaded from "Public/" plus that id, and
            // the bare id becomes the cache key.
            LoadImage(ToolImage, loadPath, id);
        }

        private void LoadImage(Image node, string loadPath, string resourceName)
        {
            Dictionary<string, Sprite> loadedImage = Global.Instance.LoadedImage;
            Sprite tempSprite;
            //资源已经加载过，直接赋值sprite
            if (loadedImage.ContainsKey(resourceName))
            {
                // A cache hit sets only the sprite and skips the SetNativeSize and scale steps
                // that a fresh load applies.
                loadedImage.TryGetValue(resourceName, out tempSprite);
                node.sprite = tempSprite;
                return;
            }
            else
            {
                LoadContent content = new LoadContent();
                content.Node = node;
                content.Name = resourceName;
                // Scale is left at its (1,1,1) default, so OnLoadSuccess leaves the image at its
                // native size.
                GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, content);
                return;
            }
        }

        private void AddPlayerOk(object sender, GameEventArgs e)
        {
            // Pauses the player each time AddPlayerEvent fires while this panel is subscribed.
            _game.GetScene().GetPlayer().SetPause(true);
        }
    }
}
