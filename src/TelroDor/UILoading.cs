/*
 * Loading screen that waits 0.1 s, then subscribes to the start-game-loaded event, reports step
 * 10007 and tweens its slider to full over one second. It hides itself when that event arrives.
 */
using DG.Tweening;
using MelneTec;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TelroDor
{
    public class UILoading : MonoBehaviour
    {
        public Slider TheSlider;
        public Text TheText;

        Tweener _tweener;
        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(DelayAction(0.1f, () =>
            {
                Init();
            }));
        }

        void Init()
        {
            GameEntry.Event.Subscribe(LoadStartGameOkEventArgs.EventId, OnMainUIOpened);
            MelneTec.AdManager.Instance.SendGameStep(10007);
            _tweener = TheSlider.DOValue(1f, 1f).SetEase(Ease.OutSine);
        }


        /// <summary>
        /// Waits the given seconds in scaled time, then runs the action; Start uses it to put off
        /// Init.
        /// </summary>
        public IEnumerator DelayAction(float duration, Action action)
        {
            yield return new WaitForSeconds(duration);
            action.Invoke();
        }
        // Update is called once per frame
        void Update()
        {
        }
        public void OnMainUIOpened(object sender, GameFramework.Event.GameEventArgs e)
        {
            this.gameObject.SetActive(false);
        }
    }
}
