/*
 * Connects a monster GameObject to its Monster logic object. Awake casts the current procedure to
 * ProcedureMain to get the Game, so it throws if another procedure is active. Init builds the
 * Monster and hands it to a VisibleCtrl on the child SpriteRenderer. FixedUpdate advances the
 * Monster only while a game and a monster exist and the game is not paused, and OnDestroy drops
 * the reference.
 */
using UnityEngine;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    public class LinkMonster : MonoBehaviour
    {
        private Game _game;
        private Monster _monster;
        private SpriteRenderer _render;

        public Monster GetMonster()
        {
            return _monster;
        }

        void Awake()
        {
            ProcedureMain procedureMain = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedureMain.GetGame();
            _render = gameObject.GetComponentInChildren<SpriteRenderer>();
        }

        public void Init(int tid,int stageInfoId,MonsterAttribute attribute,SpawnRuler ruler,Vector2 direction,int wave = 0)
        {
            _monster = new Monster(tid, stageInfoId, gameObject, attribute, ruler, direction, wave);
            if (_render!=null)
            {
                // The VisibleCtrl is attached to the renderer's own GameObject, which may be a
                // child, and is reused if it already exists.
                VisibleCtrl visible = _render.gameObject.GetOrAddComponent<VisibleCtrl>();
                visible.Owner = _monster;
            }
        }

        void FixedUpdate()
        {
            if (_game == null || _monster==null)
            {
                return;
            }

            if (_game.IsPause)
            {
                return;
            }
            // Inside FixedUpdate, Unity returns the fixed timestep from Time.deltaTime, so the
            // monster advances by a constant step per call.
            _monster.Update(Time.deltaTime);
        }

        public void OnDestroy()
        {
            _monster = null;
        }
    }
}
